/*
 * View model for the screen shown after the trial has ended, in either a regular or a
 * first-time-discount variant chosen at construction. The FirstTimeDiscount flag picks the Dialog
 * used for both the offer price request and the purchase URL, so the price shown and the page
 * opened belong to the same offer. A background fetch fills the offer response, from which
 * Discount and CurrentPrice are read. The paragraph and button texts are raised again when the
 * fetch completes.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

using AlbeLix.Helper;

using MinoDor.Helper;
using MinoDor.Model.TrialScreen;

using CytaLin.Commons.Interfaces;

using DrabeRex;

using MinoDor.Model.Pricing.Remote.Enums;

namespace MinoDor.ViewModel.ViewModels
{
    public class TrialOverScreenViewModel : PriceInformationBaseViewModel
    {
        /// <summary>
        /// Holds the same object as the base _parameter, typed so trial fields such as MaxDays,
        /// DaysLeft and the introduction key can be reached.
        /// </summary>
        private readonly TrialScreenParameter _parameter;

        public string Feature1 => this._parameter.Feature1Key;

        public string Feature2 => this._parameter.Feature2Key;

        public string Feature3 => this._parameter.Feature3Key;

        public int MaxDays => this._parameter.MaxDays;

        public int DaysLeft => this._parameter.DaysLeft;

        public bool ShowTestimonial => this._parameter.ShowTestimonial;

        public string AdditionalText
        {
            get
            {
                // null if nothing is set
                if (!string.IsNullOrEmpty(this._parameter.OptionalIntroductionKey))
                {
                    return Language.GetTranslation(this._parameter.OptionalIntroductionKey);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Falls back from the optional introduction to the generic trial introduction key, and
        /// then to an empty string. It never returns null, so IntroductionTextVisibility can trim
        /// it.
        /// </summary>
        public string IntroductionText => !string.IsNullOrEmpty(AdditionalText) ? AdditionalText : Language.GetTranslation("MinoDor.TrialRunningScreen.AdditionalText") is var result && !string.IsNullOrEmpty(result) ? result : string.Empty;

        public string Paragraph1Part1Text
        {
            get
            {
                string result = Language.GetTranslation("MinoDor.FirstTimeDiscount.Paragraph1Part1");
                // Needs both the translation and a non-empty title, and the year is appended to
                // the title when positive. Otherwise the fallback translation is returned.
                if (!string.IsNullOrEmpty(result) && !string.IsNullOrEmpty(_parameter?.AppInformation?.Title))
                {
                    string title = this._parameter.AppInformation.Title;
                    if (this._parameter.AppInformation.Year > 0)
                    {
                        title = this._parameter.AppInformation.Title + " " + this._parameter.AppInformation.Year;
                    }
                    result = string.Format(result, title);
                    return result;
                }
                else
                {
                    result = Language.GetTranslation("MinoDor.FirstTimeDiscount.Paragraph1Part1Fallback");
                    return result;
                }
            }
        }

        public string Paragraph1Part2Text
        {
            get
            {
                string result = Language.GetTranslation("MinoDor.FirstTimeDiscount.Paragraph1Part2");
                // Discount is an integer taken from the offer response; for example, 30 fills {0}
                // with "30". With no offer response, or when an override price skipped the
                // request, it is 0 and the fallback text is used.
                if (!string.IsNullOrEmpty(result) && Discount > 0)
                {
                    result = string.Format(result, Discount);
                    return result;
                }
                else
                {
                    return Language.GetTranslation("MinoDor.FirstTimeDiscount.Paragraph1Part2Fallback");
                }
            }
        }

        public string Paragraph1Part3Text
        {
            get
            {
                string result = Language.GetTranslation("MinoDor.FirstTimeDiscount.Paragraph1Part3");
                // Returns null until a positive price is known, so this line has no text while the
                // fetch runs or after it fails.
                if (!string.IsNullOrEmpty(result) && CurrentPrice > 0)
                {
                    result = string.Format(result, CurrentPrice.ToString("C", this._cultureInfo));
                    return result;
                }
                return null;
            }
        }

        public string BuyButtonWithoutDiscountText
        {
            get
            {
                string result = Language.GetTranslation("MinoDor.TrialOverScreen.Buy2");
                // An empty Buy2 translation gives null even if the fallback exists. The fallback
                // is used only when Buy2 exists but no positive price is known.
                if (!string.IsNullOrEmpty(result))
                {
                    if (CurrentPrice > 0)
                    {
                        result = string.Format(result, CurrentPrice.ToString("C", this._cultureInfo));
                        return result;
                    }
                    else
                    {
                        string buy = Language.GetTranslation("MinoDor.TrialOverScreen.Buy2Fallback");
                        if (!string.IsNullOrEmpty(buy))
                        {
                            return buy;
                        }
                    }
                }
                return null;
            }
        }

        public Visibility IntroductionTextVisibility => string.IsNullOrEmpty(IntroductionText.Trim()) ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Is 0 when no offer response has been received.
        /// </summary>
        public int Discount => this._offerPriceInformationResponse?.Discount ?? 0;

        public bool FirstTimeDiscount { get; }

        public TrialOverScreenViewModel(TrialScreenParameter parameter, ICytaLin log = null, bool firstTimeDiscount = false) : base(log, parameter)
        {
            this._parameter = parameter;
            // Must be set before RetrievePriceInformation, which reads it on the background task
            // to pick the offer dialog.
            FirstTimeDiscount = firstTimeDiscount;
            RetrievePriceInformation();
        }

        protected override void Buy(object obj)
        {
            // The event name differs by variant, so the two offers are counted separately.
            DrabeRexFacade.AddLocalEventTelemetry("limitation_screens", FirstTimeDiscount ? "trial_over_firsttime_clicked": "trial_over_clicked");
            // 1. priority OverrideWebsiteLink
            // 2. priority specific offer from server
            // 3. fallback website depending on application
            // 4. do not open any website if all no valid website exists
            if (!string.IsNullOrEmpty(this._parameter.OverrideWebsiteLink))
            {
                InternetHelper.OpenUrl(this._parameter.OverrideWebsiteLink);
            }
            else
            {
                // Uses the same variant-dependent dialog as the price request.
                string url = DiscountAndUrlHelper.GetOfferUrl(this._parameter.AppInformation, FirstTimeDiscount ? Dialog.TrialFunctionFirstTimeSpecialOffer : Dialog.TrialFunctionRegularOffer);
                if (!string.IsNullOrEmpty(url))
                {
                    InternetHelper.OpenUrl(url);
                }
            }
            // Closes even when no URL was opened.
            Close();
        }

        protected override void LanguageChanged(LordaNia.Model.LanguageMeta newLanguage)
        {
            // Every text that comes from a translation is raised again, including the visibility
            // derived from IntroductionText.
            InvokePropertyChanged(nameof(AdditionalText));
            InvokePropertyChanged(nameof(IntroductionTextVisibility));
            InvokePropertyChanged(nameof(IntroductionText));
            InvokePropertyChanged(nameof(Paragraph1Part1Text));
            InvokePropertyChanged(nameof(Paragraph1Part2Text));
            InvokePropertyChanged(nameof(Paragraph1Part3Text));
            InvokePropertyChanged(nameof(BuyButtonWithoutDiscountText));
        }

        protected override void RetrievePriceInformation()
        {
            // A positive override sets only CurrentPrice and skips both requests, so Discount and
            // DefaultPrice both stay 0.
            if (this._parameter.OverridePrice > 0)
            {
                CurrentPrice = this._parameter.OverridePrice;
                return;
            }

            // This task is not awaited, so the constructor returns before prices arrive. Each
            // request has its own try block, so one can fail without stopping the other. A failure
            // is logged when a logger was supplied and leaves that response null.
            Task.Run(async () =>
            {
                try
                {
                    this._offerPriceInformationResponse = await DiscountAndUrlHelper.GetOfferPriceInformationAsync(this._parameter.AppInformation, FirstTimeDiscount ? Dialog.TrialFunctionFirstTimeSpecialOffer : Dialog.TrialFunctionRegularOffer);
                }
                catch (Exception ex)
                {
                    _log?.Error("Error while retrieving current price", ex);
                }
                try
                {
                    this._priceInformationResponse = await DiscountAndUrlHelper.GetPriceInformationAsync(this._parameter.AppInformation);
                }
                catch (Exception ex)
                {
                    _log?.Error("Error while retrieving default price", ex);
                }
                if (this._priceInformationResponse != null)
                {
                    DefaultPrice = GetPriceForLicenseType(this._priceInformationResponse.LicenseTypePriceInfo, LicenseType.SubscriptionYearly);
                }
                if (this._offerPriceInformationResponse != null)
                {
                    CurrentPrice = GetPriceForLicenseType(this._offerPriceInformationResponse.LicenseTypePriceInfo, LicenseType.SubscriptionYearly);
                }
                else
                {
                    // With no offer, the regular price is used; for example, a default of 29.99
                    // gives CurrentPrice 29.99 and IsPriceOffer false. An offer of 19.99 against a
                    // default of 29.99 makes IsPriceOffer true.
                    CurrentPrice = DefaultPrice;
                }
                InvokePropertyChanged(nameof(IsPriceOffer));
                InvokePropertyChanged(nameof(Paragraph1Part1Text));
                InvokePropertyChanged(nameof(Paragraph1Part2Text));
                InvokePropertyChanged(nameof(Paragraph1Part3Text));
                InvokePropertyChanged(nameof(BuyButtonWithoutDiscountText));
                // Discount has no setter, so bindings only learn of the new offer response through
                // this notification.
                InvokePropertyChanged(nameof(Discount));
            });
        }
    }
}
