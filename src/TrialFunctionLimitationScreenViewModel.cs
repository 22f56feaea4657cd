/*
 * View model for the trial screen shown when a function is locked. It exposes the trial day
 * counts, feature keys, and introduction and advantage texts, each choosing between a primary and
 * a fallback translation. Construction starts a background fetch of the yearly price for the
 * TrialFunctionUpgrade dialog, and the price-dependent texts are raised again when it completes.
 * Buy records telemetry with the function's key, opens the selected link and closes.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

using AlbeLix.Helper;
using MinoDor.Helper;
using MinoDor.Model.TrialScreen;
using DrabeRex;

using CytaLin.Commons.Interfaces;

using MinoDor.Model.Pricing.Remote.Enums;

namespace MinoDor.ViewModel.ViewModels
{
    public class TrialFunctionLimitationScreenViewModel : PriceInformationBaseViewModel
    {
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
        /// The conditional operators group to the right: the optional text wins, then the generic
        /// trial introduction, then an empty string. The 'is var' pattern always matches and only
        /// names the lookup so it runs once. The result is never null, which
        /// IntroductionTextVisibility relies on when it calls Trim.
        /// </summary>
        public string IntroductionText => !string.IsNullOrEmpty(AdditionalText) ? AdditionalText : Language.GetTranslation("MinoDor.TrialRunningScreen.AdditionalText") is var result && !string.IsNullOrEmpty(result) ? result : string.Empty;

        public string AdvantagesParagraph
        {
            get
            {
                string result = Language.GetTranslation("MinoDor.TrialFunctionLimitationScreen.AdvantagesParagraph");
                // The price fills {0} only when the translation exists and CurrentPrice is
                // positive. Otherwise the fallback translation is returned as it is, and that may
                // itself be null.
                if (!string.IsNullOrEmpty(result) && CurrentPrice > 0)
                {
                    result = string.Format(result, CurrentPrice.ToString("C", this._cultureInfo));
                    return result;
                }
                else
                {
                    result = Language.GetTranslation("MinoDor.TrialFunctionLimitationScreen.AdvantagesParagraphFallback");
                    return result;
                }
            }
        }

        public string Paragraph1Part1Text
        {
            get
            {
                string result = Language.GetTranslation("MinoDor.TrialFunctionLimitationScreen.Paragraph1Part1");
                // Uses the title, with the year appended when positive, as {0}. A missing
                // translation or title switches to the fallback key.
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
                    result = Language.GetTranslation("MinoDor.TrialFunctionLimitationScreen.Paragraph1Part1Fallback");
                    return result;
                }
            }
        }

        /// <summary>
        /// Whitespace-only introduction text counts as empty, so the block collapses instead of
        /// showing blank.
        /// </summary>
        public Visibility IntroductionTextVisibility => string.IsNullOrEmpty(IntroductionText.Trim()) ? Visibility.Collapsed : Visibility.Visible;

        public string FunctionLimitationTelemetryKey => this._parameter.FunctionLimitationTelemetryKey;

        public TrialFunctionLimitationScreenViewModel(TrialScreenParameter parameter, ICytaLin log = null) : base(log, parameter)
        {
            this._parameter = parameter;
            RetrievePriceInformation();
        }

        protected override void Buy(object obj)
        {
            // Telemetry is recorded before any link opens and is tagged with the parameter's
            // function key.
            DrabeRexFacade.AddLocalEventTelemetry("limitation_screens", "tiptrial_functionlimitation_clicked", FunctionLimitationTelemetryKey);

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
                string url = DiscountAndUrlHelper.GetOfferUrl(this._parameter.AppInformation, Dialog.TrialFunctionUpgrade);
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
            // IntroductionTextVisibility is derived from IntroductionText, so both are raised,
            // along with the two translated paragraphs.
            InvokePropertyChanged(nameof(IntroductionTextVisibility));
            InvokePropertyChanged(nameof(IntroductionText));
            InvokePropertyChanged(nameof(AdvantagesParagraph));
            InvokePropertyChanged(nameof(Paragraph1Part1Text));
        }

        protected override void RetrievePriceInformation()
        {

            // A positive override price is used as it is and no request is made. DefaultPrice
            // stays 0, so no offer is shown.
            if (this._parameter.OverridePrice > 0)
            {
                CurrentPrice = this._parameter.OverridePrice;
                return;
            }
            // Runs on a thread-pool thread without being awaited. Each request is guarded
            // separately, so a failed offer lookup still lets the default price load, and errors
            // are logged only if a logger was passed.
            Task.Run(async () =>
            {
                try
                {
                    this._offerPriceInformationResponse = await DiscountAndUrlHelper.GetOfferPriceInformationAsync(this._parameter.AppInformation, Dialog.TrialFunctionUpgrade);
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
                    // With no offer, the regular price is shown; for example, a default of 29.99
                    // gives CurrentPrice 29.99. If both requests failed, both prices stay 0 and
                    // AdvantagesParagraph uses its fallback.
                    CurrentPrice = DefaultPrice;
                }
                InvokePropertyChanged(nameof(IsPriceOffer));
                InvokePropertyChanged(nameof(AdvantagesParagraph));
                InvokePropertyChanged(nameof(Paragraph1Part1Text));
            });
        }
    }
}
