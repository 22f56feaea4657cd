using AlbeLix.Models;

using LordaNia;

using MinoDor.Model.Interfaces;

namespace MinoDor.Model.TipScreen
{
    /// <summary>
    /// Parameters of the tip screens. A positive OverridePrice skips the pricing server, and a
    /// non-empty OverrideWebsiteLink is opened by Buy instead of the offer page.
    /// </summary>
    public class TipScreenParameter : IPriceInformation
    {
        public AppInformation AppInformation { get; set; }
        public Language Language { get; set; }

        public string Feature1Key { get; set; }
        public string Feature2Key { get; set; }
        public string Feature3Key { get; set; }

        public string OverrideWebsiteLink { get; set; }
        public double OverridePrice { get; set; }
        public bool ShowTestimonial { get; set; }
        public string FunctionLimitationTelemetryKey { get; set; }
    }
}
