// Stand-in for the pricing server: a small HTTP server on the address given as its first
// argument that answers `price` and `offer` (the protocol in DESIGN.md) from a price table file
// (second argument, prices.json beside it by default).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Stubs
{
    public class PricingServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, AppPrices> _table;

        public PricingServer(string prefix, string tableFile)
        {
            _table = JsonConvert.DeserializeObject<Dictionary<string, AppPrices>>(File.ReadAllText(tableFile));
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            Task.Run(Serve);
        }

        public static void Main(string[] args)
        {
            using (new PricingServer(args[0], args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "prices.json")))
            {
                Console.WriteLine("Pricing server listening on " + args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // the listener was closed
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            string path = context.Request.Url.AbsolutePath;
            object answer = null;
            if (_table.TryGetValue(query["app"] ?? "", out AppPrices app))
            {
                if (path.EndsWith("/price"))
                {
                    answer = new { LicenseTypePriceInfo = app.PriceInfo(0) };
                }
                else if (path.EndsWith("/offer") && app.Offers.TryGetValue(query["dialog"] ?? "", out Offer offer))
                {
                    answer = new { LicenseTypePriceInfo = app.PriceInfo(offer.Discount), offer.Discount, offer.Url };
                }
            }
            context.Response.StatusCode = answer == null ? 404 : 200;
            if (answer != null)
            {
                byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            context.Response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    public class AppPrices
    {
        public double CurrentVersion { get; set; }
        public double SubscriptionYearly { get; set; }
        public double Lifetime { get; set; }
        public Dictionary<string, Offer> Offers { get; set; } = new Dictionary<string, Offer>();

        public object PriceInfo(int discount)
        {
            return new { CurrentVersion = Eur(CurrentVersion, discount), SubscriptionYearly = Eur(SubscriptionYearly, discount), Lifetime = Eur(Lifetime, discount) };
        }

        private static object Eur(double price, int discount)
        {
            return new { EUR = Math.Round(price * (100 - discount) / 100, 2) };
        }
    }

    public class Offer
    {
        public int Discount { get; set; }
        public string Url { get; set; }
    }
}
