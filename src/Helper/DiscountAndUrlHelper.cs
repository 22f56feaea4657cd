using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

using AlbeLix.Models;

using MinoDor.Model.Pricing.Remote.Enums;
using MinoDor.Model.Pricing.Remote.Models;

using Newtonsoft.Json;

namespace MinoDor.Helper
{
    /// <summary>
    /// Asks the pricing server for prices and offers. Its base address is the appSettings entry
    /// "PricingServerUrl" of the host program's config file, for example "http://127.0.0.1:8765/".
    /// </summary>
    public static class DiscountAndUrlHelper
    {
        private static readonly HttpClient _client = new HttpClient();
        // The offer pages the server gave, per application and dialog, for GetOfferUrl.
        private static readonly ConcurrentDictionary<string, string> _offerUrls = new ConcurrentDictionary<string, string>();

        public static Task<PriceInformationResponse> GetPriceInformationAsync(AppInformation app)
        {
            return GetAsync<PriceInformationResponse>("price?app=" + Uri.EscapeDataString(app.Title), false);
        }

        /// <summary>
        /// Gives null when the server has no offer for that dialog.
        /// </summary>
        public static async Task<OfferPriceInformationResponse> GetOfferPriceInformationAsync(AppInformation app, Dialog dialog)
        {
            string key = OfferKey(app, dialog);
            _offerUrls.TryRemove(key, out _);
            OfferPriceInformationResponse offer = await GetAsync<OfferPriceInformationResponse>("offer?app=" + Uri.EscapeDataString(app.Title) + "&dialog=" + dialog, true);
            if (!string.IsNullOrEmpty(offer?.Url))
            {
                _offerUrls[key] = offer.Url;
            }
            return offer;
        }

        /// <summary>
        /// The page of the offer the server gave for that application and dialog, else the
        /// application's website, else null.
        /// </summary>
        public static string GetOfferUrl(AppInformation app, Dialog dialog)
        {
            return _offerUrls.TryGetValue(OfferKey(app, dialog), out string url) ? url : app.Website;
        }

        private static string OfferKey(AppInformation app, Dialog dialog)
        {
            return app.Title + "/" + dialog;
        }

        private static async Task<T> GetAsync<T>(string query, bool notFoundIsNull) where T : class
        {
            using (HttpResponseMessage response = await _client.GetAsync(ConfigurationManager.AppSettings["PricingServerUrl"] + query))
            {
                if (notFoundIsNull && response.StatusCode == HttpStatusCode.NotFound)
                {
                    return null;
                }
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
            }
        }
    }
}
