// Stand-in for AlbeLix's InternetHelper: instead of opening the browser it prints the URL.
using System;

namespace AlbeLix.Helper
{
    public static class InternetHelper
    {
        public static void OpenUrl(string url)
        {
            Console.WriteLine("OpenUrl: " + url);
        }
    }
}
