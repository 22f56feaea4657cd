// Stand-in for AlbeLix's Guard: argument checks.
using System;

namespace AlbeLix.Helper
{
    public static class Guard
    {
        public static void ThrowIfNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
