/*
 * Shared base for the purchase-prompt view models. It checks the parameter, tracks a Language
 * object and forwards its change event to the abstract LanguageChanged, and holds the default and
 * current yearly prices. It also exposes Buy and Close commands. Derived classes fill the two
 * response fields in their RetrievePriceInformation override and then set DefaultPrice and
 * CurrentPrice, whose setters also refresh IsPriceOffer. Closing only raises OnClose.
 */
using System;
using System.Globalization;
using System.Windows.Input;

using AlbeLix.Commands;
using AlbeLix.Helper;
using AlbeLix.Models;
using AlbeLix.ViewModels;

using MinoDor.Helper;
using MinoDor.Model.Interfaces;
using MinoDor.Model.Pricing.Remote.Enums;
using MinoDor.Model.Pricing.Remote.Models;

using LordaNia;
using LordaNia.Model;

using CytaLin.Commons.Interfaces;

// ReSharper disable CSharpWarnings::CS4014

namespace MinoDor.ViewModel.ViewModels
{
    public abstract class PriceInformationBaseViewModel : BaseViewModel
    {
        protected readonly ICytaLin _log;
        protected readonly IPriceInformation _parameter;

        protected PriceInformationResponse _priceInformationResponse;
        protected OfferPriceInformationResponse _offerPriceInformationResponse;
        /// <summary>
        /// Fixed culture that derived classes use to format prices with the "C" specifier, so 9.99
        /// renders as "9,99 €" whatever the user's system culture is.
        /// </summary>
        protected CultureInfo _cultureInfo = new CultureInfo("de-DE");

        private Language _language;
        public Language Language
        {
            get { return _language; }
            // The handler is removed from the old Language before it is added to the new one, so
            // reassigning the property never leaves two subscriptions. Null is allowed and just
            // unsubscribes.
            set
            {
                if (_language != null)
                {
                    _language.LanguageChanged -= LanguageChanged;
                }
                _language = value;
                if (_language != null)
                {
                    _language.LanguageChanged += LanguageChanged;
                }
            }
        }

        private double _currentPrice = 0;
        public double CurrentPrice
        {
            get { return _currentPrice; }
            set
            {
                SetProperty(ref _currentPrice, value);
                InvokePropertyChanged(nameof(IsPriceOffer));
            }
        }

        private double _defaultPrice = 0;
        public double DefaultPrice
        {
            get { return _defaultPrice; }
            set
            {
                SetProperty(ref _defaultPrice, value);
                InvokePropertyChanged(nameof(IsPriceOffer));
            }
        }

        /// <summary>
        /// True only when both prices are non-zero and differ, e.g. current 19.99 against default
        /// 29.99. A failed fetch leaves a price at 0, and then this is false.
        /// </summary>
        public bool IsPriceOffer => CurrentPrice != 0 && DefaultPrice != 0 && CurrentPrice != DefaultPrice;

        public ICommand BuyCommand { get; }
        public ICommand CloseCommand { get; }

        /// <summary>
        /// The guards make AppInformation and Language non-null for all derived code. Derived
        /// constructors must assign their own _parameter before calling RetrievePriceInformation,
        /// because this constructor runs first.
        /// </summary>
        public PriceInformationBaseViewModel(ICytaLin log, IPriceInformation parameter)
        {
            Guard.ThrowIfNull(parameter, nameof(parameter));
            Guard.ThrowIfNull(parameter.AppInformation, nameof(parameter.AppInformation));
            Guard.ThrowIfNull(parameter.Language, nameof(parameter.Language));

            _log = log;
            this._parameter = parameter;
            Language = this._parameter.Language;

            InitCultureInfo();

            BuyCommand = new RelayCommand(Buy);
            CloseCommand = new RelayCommand(Close);
        }

        protected abstract void Buy(object obj);
        protected abstract void LanguageChanged(LanguageMeta newLanguage);
        protected abstract void RetrievePriceInformation();

        /// <summary>
        /// Returns the EUR price of the matching license tier; any other LicenseType value throws
        /// NotSupportedException.
        /// </summary>
        protected static double GetPriceForLicenseType(LicenseTypePriceInfo info, LicenseType licenseType)
        {
            switch (licenseType)
            {
                case LicenseType.CurrentVersion:
                    return info.CurrentVersion.EUR;
                case LicenseType.SubscriptionYearly:
                    return info.SubscriptionYearly.EUR;
                case LicenseType.Lifetime:
                    return info.Lifetime.EUR;
                default:
                    throw new NotSupportedException("Unknown pricing license type provided");
            }
        }

        public event EventHandler OnClose;

        protected void Close(object obj)
        {
            Close();
        }
        protected void Close()
        {
            OnClose?.Invoke(this, EventArgs.Empty);
        }

        private void InitCultureInfo()
        {
        }
    }
}
