/*
 * View model for the general tip screen. It shows the app title, feature keys, an optional
 * testimonial and a buy description that includes the yearly price once one is known. Construction
 * starts a background fetch for the Donation dialog, which sets DefaultPrice and CurrentPrice and
 * then refreshes BuyDescription. Buy records a telemetry event, opens the chosen link and closes
 * the screen.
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
    public class TipScreenViewModel : PriceInformationBaseViewModel
    {
        /// <summary>
        /// Holds the same object as the base _parameter, typed so the tip-screen fields can be
        /// reached.
        /// </summary>
        private readonly TipScreenParameter _parameter;

        public string BuyDescription
        {
            get
            {
                // With a positive price, the BuyWebsite translation gets the title as {0} and the
                // currency-formatted price as {1}. Otherwise the fallback translation gets only
                // the title. An empty translation in either branch gives null.
                if (CurrentPrice > 0)
                {
                    string result = Language.GetTranslation("MinoDor.TipScreen.BuyWebsite");
                    if (!string.IsNullOrEmpty(result))
                    {
                        // AppInformation is non-null here because the base constructor guards it;
                        // the year is appended only when it is positive.
                        string title = this._parameter.AppInformation.Title;
                        if (this._parameter.AppInformation.Year > 0)
                        {
                            title += " " + this._parameter.AppInformation.Year;
                        }
                        result = string.Format(result, title, CurrentPrice.ToString("C", this._cultureInfo));
                        return result;
                    }
                }
                else
                {
                    string result = Language.GetTranslation("MinoDor.TipScreen.BuyWebsiteFallback");
                    if (!string.IsNullOrEmpty(result))
                    {
                        string title = this._parameter.AppInformation.Title;
                        if (this._parameter.AppInformation.Year > 0)
                        {
                            title += " " + this._parameter.AppInformation.Year;
                        }
                        result = string.Format(result, title);
                        return result;
                    }
                }
                return null;
            }
        }

        public string Title => this._parameter.AppInformation.Title;

        public string Feature1 => this._parameter.Feature1Key;

        public string Feature2 => this._parameter.Feature2Key;

        public string Feature3 => this._parameter.Feature3Key;

        public bool ShowTestimonial => this._parameter.ShowTestimonial;

        public TipScreenViewModel(TipScreenParameter parameter, ICytaLin log = null) : base(log, parameter)
        {
            this._parameter = parameter;
            // Called after _parameter is assigned, because the override reads it. With an override
            // price, CurrentPrice is set before the constructor returns.
            RetrievePriceInformation();
        }

        protected override void Buy(object obj)
        {
            DrabeRexFacade.AddLocalEventTelemetry("limitation_screens", "tip_clicked");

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
                string url = DiscountAndUrlHelper.GetOfferUrl(this._parameter.AppInformation, Dialog.Donation);
                if (!string.IsNullOrEmpty(url))
                {
                    InternetHelper.OpenUrl(url);
                }
            }
            // Runs even when no URL was opened.
            Close();
        }

        protected override void LanguageChanged(LordaNia.Model.LanguageMeta newLanguage)
        {
            InvokePropertyChanged(nameof(BuyDescription));
        }

        protected override void RetrievePriceInformation()
        {
            // A positive override price replaces any server price and no request is made, so
            // DefaultPrice stays 0.
            if (this._parameter.OverridePrice > 0)
            {
                CurrentPrice = this._parameter.OverridePrice;
                return;
            }
            // Fire-and-forget: the offer request and the default-price request run one after the
            // other in separate try blocks, so either can fail on its own. A failure is logged
            // when a logger exists and leaves that response null.
            Task.Run(async () =>
            {
                try
                {
                    this._offerPriceInformationResponse = await DiscountAndUrlHelper.GetOfferPriceInformationAsync(this._parameter.AppInformation, Dialog.Donation);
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
                // The offer price wins. For example, an offer of 19.99 against a default of 29.99
                // shows 19.99 as an offer, while a missing offer shows 29.99 with IsPriceOffer
                // false.
                if (this._offerPriceInformationResponse != null)
                {
                    CurrentPrice = GetPriceForLicenseType(this._offerPriceInformationResponse.LicenseTypePriceInfo, LicenseType.SubscriptionYearly);
                }
                else
                {
                    CurrentPrice = DefaultPrice;
                }
                InvokePropertyChanged(nameof(IsPriceOffer));
                // BuyDescription depends on CurrentPrice, but the price setter does not notify it,
                // so it is raised here.
                InvokePropertyChanged(nameof(BuyDescription));
            });
        }
    }
}
