/*
 * Each test starts the HttpListener-based pricing server on the configured address and disposes it
 * at the end, which closes the listener and frees the port for the next test. The assembly runs
 * its tests one after another. Prices are checked through the server's rounding, which gives
 * round(price × (100 − discount) / 100, 2) euros.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Threading;

using CytaLin.Commons.Interfaces;

using MinoDor.ViewModel.ViewModels;

using Stubs;

using Xunit;

namespace MinoDor.ViewModel.Tests
{
    /// <summary>
    /// The screens' prices through the stand-in pricing server on the tests' configured address;
    /// prices.json gives SampleApp a yearly price of 19,99 € and offers for some dialogs.
    /// </summary>
    public class PricingTests
    {
        /// <summary>
        /// The server starts listening in its constructor, so screens created after this returns
        /// can already reach it.
        /// </summary>
        private static PricingServer StartServer()
        {
            return new PricingServer(ConfigurationManager.AppSettings["PricingServerUrl"], Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "prices.json"));
        }

        // Waits for the property that a screen's background fetch raises last.
        private static void WaitFor(INotifyPropertyChanged screen, string property)
        {
            // The assertion fails after 20 seconds, and its message names the missing property.
            var raised = new ManualResetEventSlim();
            screen.PropertyChanged += (sender, e) => { if (e.PropertyName == property) raised.Set(); };
            Assert.True(raised.Wait(TimeSpan.FromSeconds(20)), property + " was not raised");
        }

        private class Log : ICytaLin
        {
            /// <summary>
            /// Errors is locked because Error may be called concurrently; the list is read only
            /// after WaitFor returns.
            /// </summary>
            public readonly List<string> Errors = new List<string>();

            public void Error(string message, Exception exception)
            {
                lock (Errors)
                {
                    Errors.Add(message);
                }
            }
        }

        [Fact]
        public void OfferPriceIsShownWhereTheDialogHasAnOfferElseTheRegularPrice()
        {
            using (StartServer())
            {
                var tip = new TipScreenViewModel(ScreenTests.Parameter("SampleApp"));
                WaitFor(tip, nameof(tip.BuyDescription));
                // 13,99 € is the tip screen's offer price: 19,99 × (100 − d) / 100 rounds to 13,99
                // only for d = 30. DefaultPrice keeps the regular 19,99.
                Assert.Equal("Support SampleApp 2024 with a tip of 13,99 € on our website.", tip.BuyDescription);
                Assert.Equal(19.99, tip.DefaultPrice);
                Assert.True(tip.IsPriceOffer);

                // The running screen's dialog has no offer in the table, so CurrentPrice equals
                // the regular price and IsPriceOffer is false.
                var running = new TrialRunningScreenViewModel(ScreenTests.Parameter("SampleApp"));
                WaitFor(running, nameof(running.AdditionalText));
                Assert.Equal(19.99, running.CurrentPrice);
                Assert.False(running.IsPriceOffer);
            }
        }

        /// <summary>
        /// Regular and first-time dialogs give 19,99 × 0,80 = 15,992, which rounds to 15,99, and
        /// 19,99 × 0,60 = 11,994, which rounds to 11,99.
        /// </summary>
        [Theory]
        [InlineData(false, 20, "Buy for 15,99 €", "https://www.example.com/sampleapp/regular-offer")]
        [InlineData(true, 40, "Buy for 11,99 €", "https://www.example.com/sampleapp/first-time-offer")]
        public void TrialOverScreenAsksForItsOwnDialog(bool firstTime, int discount, string buyText, string offerUrl)
        {
            using (StartServer())
            {
                var screen = new TrialOverScreenViewModel(ScreenTests.Parameter("SampleApp"), firstTimeDiscount: firstTime);
                WaitFor(screen, nameof(screen.Discount));
                Assert.Equal(discount, screen.Discount);
                Assert.Equal("Buy now and save " + discount + " %.", screen.Paragraph1Part2Text);
                Assert.Equal(buyText, screen.BuyButtonWithoutDiscountText);
                // Contains, not Equal, because the buy also prints a telemetry line before
                // OpenUrl.
                Assert.Contains("OpenUrl: " + offerUrl, ScreenTests.ConsoleLines(() => screen.BuyCommand.Execute(null)));
            }
        }

        [Fact]
        public void WithNoServerTheErrorsAreLoggedAndTheTextsFallBack()
        {
            // No server is started, so both requests to the configured address fail.
            var log = new Log();
            var screen = new TrialFunctionLimitationScreenViewModel(ScreenTests.Parameter("SampleApp"), log);
            WaitFor(screen, nameof(screen.Paragraph1Part1Text));
            // Assert.Equal on the sequence also checks the order: the current price is fetched,
            // and fails, before the default price.
            Assert.Equal(new[] { "Error while retrieving current price", "Error while retrieving default price" }, log.Errors);
            // Without any price, the advantages paragraph uses its text without an amount.
            Assert.Equal("Get every function with a subscription.", screen.AdvantagesParagraph);
        }
    }
}
