// Stand-in for AlbeLix's AppInformation: the host application's title, year and website.
namespace AlbeLix.Models
{
    public class AppInformation
    {
        public string Title { get; set; }
        public int Year { get; set; }
        public string Website { get; set; }
    }
}
