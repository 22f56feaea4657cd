/*
 * View model for the screen shown while the trial is still running. It exposes the trial day
 * counts, feature keys, a testimonial flag and an introduction text that falls back from an
 * optional key to a generic one. It also fetches the yearly price for the TrialWithin dialog in
 * the background, though none of this class's own texts use that price. Buy records telemetry,
 * opens the chosen link and closes.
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
    public class TrialRunningScreenViewModel : PriceInformationBaseViewModel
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
                    // The key is looked up in the current language, so the result changes after
                    // Language raises its change event.
                    return Language.GetTranslation(this._parameter.OptionalIntroductionKey);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Chooses the optional text, then the generic trial introduction, then an empty string.
        /// The 'is var' pattern always matches and only names the lookup so it runs once.
        /// </summary>
        public string IntroductionText => !string.IsNullOrEmpty(AdditionalText) ? AdditionalText : Language.GetTranslation("MinoDor.TrialRunningScreen.AdditionalText") is var result && !string.IsNullOrEmpty(result) ? result : string.Empty;

        /// <summary>
        /// Whitespace-only text collapses the block, which is why IntroductionText must not be null
        /// here.
        /// </summary>
        public Visibility IntroductionTextVisibility => string.IsNullOrEmpty(IntroductionText.Trim()) ? Visibility.Collapsed : Visibility.Visible;

        public TrialRunningScreenViewModel(TrialScreenParameter parameter, ICytaLin log = null) : base(log, parameter)
        {
            this._parameter = parameter;
            // Runs after _parameter is set, because the override reads the override price and app
            // information from it.
            RetrievePriceInformation();
        }

        protected override void Buy(object obj)
        {
            DrabeRexFacade.AddLocalEventTelemetry("limitation_screens", "trial_running_clicked");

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
                string url = DiscountAndUrlHelper.GetOfferUrl(this._parameter.AppInformation, Dialog.TrialWithin);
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
            InvokePropertyChanged(nameof(IntroductionTextVisibility));
            InvokePropertyChanged(nameof(IntroductionText));
            InvokePropertyChanged(nameof(AdditionalText));
        }

        protected override void RetrievePriceInformation()
        {
            // A positive override price sets CurrentPrice directly and no request is made.
            if (this._parameter.OverridePrice > 0)
            {
                CurrentPrice = this._parameter.OverridePrice;
                return;
            }

            // Fire-and-forget background work. Each request is wrapped separately, so a failed
            // offer lookup still lets the default price load, and failures are logged only when a
            // logger exists.
            Task.Run(async () =>
            {
                try
                {
                    this._offerPriceInformationResponse = await DiscountAndUrlHelper.GetOfferPriceInformationAsync(this._parameter.AppInformation, Dialog.TrialWithin);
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
                    // With no offer, the regular price is shown, so IsPriceOffer is false. When
                    // both requests fail, both prices stay 0.
                    CurrentPrice = DefaultPrice;
                }
                InvokePropertyChanged(nameof(IsPriceOffer));
                InvokePropertyChanged(nameof(AdditionalText));
            });
        }
    }
}
