namespace MinoDor.Model.Pricing.Remote.Models
{
    /// <summary>
    /// The pricing server's answer to `price`.
    /// </summary>
    public class PriceInformationResponse
    {
        public LicenseTypePriceInfo LicenseTypePriceInfo { get; set; }
    }

    /// <summary>
    /// The pricing server's answer to `offer`: the lowered prices, the discount in percent and the
    /// offer's page.
    /// </summary>
    public class OfferPriceInformationResponse : PriceInformationResponse
    {
        public int Discount { get; set; }
        public string Url { get; set; }
    }

    public class LicenseTypePriceInfo
    {
        public Price CurrentVersion { get; set; }
        public Price SubscriptionYearly { get; set; }
        public Price Lifetime { get; set; }
    }

    public class Price
    {
        public double EUR { get; set; }
    }
}
