/*
 * View model for the tip screen shown when a function is locked. It exposes feature keys and
 * localized texts built from the app title and the yearly price, and it opens a purchase link on
 * Buy. Construction starts a background price fetch for the DonationFunctionUpgrade dialog. When
 * that fetch finishes, the price setters and explicit notifications refresh the price-dependent
 * texts, which return null until then.
 */
using System;
using System.Threading.Tasks;

using AlbeLix.Helper;
using MinoDor.Helper;
using MinoDor.Model.TipScreen;
using DrabeRex;

using CytaLin.Commons.Interfaces;

using MinoDor.Model.Pricing.Remote.Enums;

namespace MinoDor.ViewModel.ViewModels
{
    public class TipFunctionLimitationScreenViewModel : PriceInformationBaseViewModel
    {
        /// <summary>
        /// Holds the same object as the base _parameter, typed as TipScreenParameter so the feature
        /// keys, override price and override link can be reached.
        /// </summary>
        private readonly TipScreenParameter _parameter;

        public string Feature1 => this._parameter.Feature1Key;

        public string Feature2 => this._parameter.Feature2Key;

        public string Feature3 => this._parameter.Feature3Key;

        public string DescriptionText
        {
            get
            {
                string result = Language.GetTranslation("MinoDor.TipFunctionLimitationScreen.FunctionLocked");
                // Needs both a translation and a non-empty title, otherwise it returns null. The
                // year is appended to the title only when Year is positive, and the result fills
                // the {0} slot of the translation.
                if (!string.IsNullOrEmpty(result) && !string.IsNullOrEmpty(_parameter?.AppInformation?.Title))
                {
                    string title = this._parameter.AppInformation.Title;
                    if(this._parameter.AppInformation.Year > 0)
                    {
                        title += " " + this._parameter.AppInformation.Year;
                    }
                    return string.Format(result, title);
                }
                return null;
            }
        }

        public string DonationText
        {
            get
            {
                string result = Language.GetTranslation("MinoDor.TipFunctionLimitationScreen.Donation");
                // Returns null until the background fetch sets a positive CurrentPrice, so no
                // donation text shows while prices load or after both requests fail.
                if (!string.IsNullOrEmpty(result) && CurrentPrice > 0)
                {
                    result = string.Format(result, CurrentPrice.ToString("C", this._cultureInfo));
                    return result;
                }
                return null;
            }
        }

        public string FunctionLimitationTelemetryKey => this._parameter.FunctionLimitationTelemetryKey;

        public TipFunctionLimitationScreenViewModel(TipScreenParameter parameter, ICytaLin log = null) : base(log, parameter)
        {
            this._parameter = parameter;
            RetrievePriceInformation();
        }

        protected override void Buy(object obj)
        {
            DrabeRexFacade.AddLocalEventTelemetry("limitation_screens", "tiptrial_functionlimitation_clicked", FunctionLimitationTelemetryKey);

            // 1. priority OverrideWebsiteLink
            // 2. priority specific offer from server
            // 3. fallback website depending on application
            // 4. do not open any website if all no valid website exists
            if(!string.IsNullOrEmpty(this._parameter.OverrideWebsiteLink))
            {
                InternetHelper.OpenUrl(this._parameter.OverrideWebsiteLink);
            }
            else
            {
                string url = DiscountAndUrlHelper.GetOfferUrl(this._parameter.AppInformation, Dialog.DonationFunctionUpgrade);
                if (!string.IsNullOrEmpty(url))
                {
                    InternetHelper.OpenUrl(url);
                }
            }
            // The screen closes even when no URL was opened.
            Close();
        }

        protected override void LanguageChanged(LordaNia.Model.LanguageMeta newLanguage)
        {
            InvokePropertyChanged(nameof(DescriptionText));
            InvokePropertyChanged(nameof(DonationText));
        }
        protected override void RetrievePriceInformation()
        {
            // A positive override skips the network entirely. DefaultPrice then stays 0, so
            // IsPriceOffer is false.
            if(this._parameter.OverridePrice > 0)
            {
                CurrentPrice = this._parameter.OverridePrice;
                return;
            }

            // This task is not awaited: the constructor returns at once and the results arrive
            // later through property notifications. Each request has its own try block, so a
            // failed offer fetch still lets the default price load. A failure is logged only when
            // a logger was given, and it leaves that response field null.
            Task.Run(async () =>
            {
                try
                {
                    this._offerPriceInformationResponse = await DiscountAndUrlHelper.GetOfferPriceInformationAsync(this._parameter.AppInformation, Dialog.DonationFunctionUpgrade);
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
                    // With no offer, the default price is shown; for example, a default of 29.99
                    // gives CurrentPrice 29.99 and IsPriceOffer false. If both fetches failed,
                    // both prices are 0.
                    CurrentPrice = DefaultPrice;
                }
                InvokePropertyChanged(nameof(IsPriceOffer));
                InvokePropertyChanged(nameof(DescriptionText));
                InvokePropertyChanged(nameof(DonationText));
            });
        }
    }
}
