namespace MinoDor.Model.Pricing.Remote.Enums
{
    public enum LicenseType
    {
        CurrentVersion,
        SubscriptionYearly,
        Lifetime
    }

    /// <summary>
    /// The screen asking for a price or an offer; the pricing server keeps its offers per dialog.
    /// </summary>
    public enum Dialog
    {
        Donation,
        DonationFunctionUpgrade,
        TrialFunctionUpgrade,
        TrialWithin,
        TrialFunctionRegularOffer,
        TrialFunctionFirstTimeSpecialOffer
    }
}
