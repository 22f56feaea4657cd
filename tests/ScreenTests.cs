/*
 * Checks the screens' texts, prices and commands with the application "OfflineApp", for which no
 * pricing server runs. Prices come from OverridePrice instead. Effects of commands are seen
 * through console output: ConsoleLines swaps Console.Out around an action and returns the printed
 * lines. Parameter and ConsoleLines are internal, so PricingTests uses them as well. Test
 * parallelization is disabled for the assembly because Console.SetOut is process-wide, and because
 * all tests share one port and one static offer-page cache.
 */
using System;
using System.Collections.Generic;
using System.IO;

using AlbeLix.Models;

using LordaNia;

using MinoDor.Model.TrialScreen;
using MinoDor.ViewModel.ViewModels;

using Xunit;

// Tests share the console, the pricing server's port and the helper's offer pages.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MinoDor.ViewModel.Tests
{
    /// <summary>
    /// Groups the tests that need no pricing server.
    /// </summary>
    public class ScreenTests
    {
        // "OfflineApp" is unknown to the pricing server, so only an override price shows here.
        internal static TrialScreenParameter Parameter(string title = "OfflineApp", double price = 0, string link = null, string introductionKey = null)
        {
            // Each call builds a fresh Language, so a ChangeLanguage in one test cannot leak into
            // another. The Website ends in the title, so the Buy tests can tell which site was
            // opened. DaysLeft 5 and MaxDays 14 are the values the running-screen test asserts,
            // and "export" is the telemetry value the Buy test expects.
            return new TrialScreenParameter
            {
                AppInformation = new AppInformation { Title = title, Year = 2024, Website = "https://www.example.com/" + title },
                Language = new Language(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Translations"), "en"),
                OverridePrice = price,
                OverrideWebsiteLink = link,
                MaxDays = 14,
                DaysLeft = 5,
                OptionalIntroductionKey = introductionKey,
                FunctionLimitationTelemetryKey = "export"
            };
        }

        internal static string[] ConsoleLines(Action action)
        {
            // The previous writer is kept so that the finally block restores it even when the
            // action throws; otherwise later tests would write into this StringWriter.
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            // RemoveEmptyEntries drops the empty piece after the last WriteLine's newline; for
            // example, "A" + NewLine + "B" + NewLine gives ["A", "B"].
            return output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void TipScreenDescriptionHasTitleYearAndPriceOrFallsBack()
        {
            // OverridePrice 12.5 is shown as "12,50 €".
            Assert.Equal("Support OfflineApp 2024 with a tip of 12,50 € on our website.", new TipScreenViewModel(Parameter(price: 12.5)).BuyDescription);
            TrialScreenParameter withoutYear = Parameter();
            withoutYear.AppInformation.Year = 0;
            // With Year 0 and no price, the sentence leaves out both the year and the amount.
            Assert.Equal("Support OfflineApp with a tip on our website.", new TipScreenViewModel(withoutYear).BuyDescription);
        }

        [Fact]
        public void TipFunctionLimitationScreenShowsDonationOnlyWithPrice()
        {
            var screen = new TipFunctionLimitationScreenViewModel(Parameter(price: 12.5));
            Assert.Equal("This function of OfflineApp 2024 is unlocked by a tip.", screen.DescriptionText);
            Assert.Equal("Unlock it with a tip of 12,50 € a year.", screen.DonationText);
            // With no price, DonationText is null rather than a sentence without an amount.
            Assert.Null(new TipFunctionLimitationScreenViewModel(Parameter()).DonationText);
        }

        [Fact]
        public void TrialFunctionLimitationScreenTexts()
        {
            // The introduction key can be any translation key; here the trial-over screen's
            // fallback buy text is borrowed and shows "Buy now".
            var screen = new TrialFunctionLimitationScreenViewModel(Parameter(price: 12.5, introductionKey: "MinoDor.TrialOverScreen.Buy2Fallback"));
            Assert.Equal("Buy now", screen.IntroductionText);
            Assert.Equal("Get every function for 12,50 € a year.", screen.AdvantagesParagraph);
            Assert.Equal("This function is not part of the trial of OfflineApp 2024.", screen.Paragraph1Part1Text);

            // An unknown introduction key falls back to the shared running-screen text.
            screen = new TrialFunctionLimitationScreenViewModel(Parameter(introductionKey: "Unknown.Key"));
            // An unknown key also leaves AdditionalText null.
            Assert.Null(screen.AdditionalText);
            Assert.Equal("Try every function while your trial runs.", screen.IntroductionText);
            // Without a price, the advantages paragraph drops the amount.
            Assert.Equal("Get every function with a subscription.", screen.AdvantagesParagraph);
        }

        [Fact]
        public void TrialOverScreenTextsWithPriceAndWithout()
        {
            // With a price, the trial-over screen fills all three paragraph parts and puts the
            // amount on the button.
            var screen = new TrialOverScreenViewModel(Parameter(price: 12.5));
            Assert.Equal("Your trial of OfflineApp 2024 is over.", screen.Paragraph1Part1Text);
            Assert.Equal("Buy now and keep every function.", screen.Paragraph1Part2Text);
            Assert.Equal("Your price: 12,50 € a year.", screen.Paragraph1Part3Text);
            Assert.Equal("Buy for 12,50 €", screen.BuyButtonWithoutDiscountText);

            // A first-time screen without any price has no Part3 text, and its button shows no
            // amount.
            screen = new TrialOverScreenViewModel(Parameter(), firstTimeDiscount: true);
            Assert.Null(screen.Paragraph1Part3Text);
            Assert.Equal("Buy now", screen.BuyButtonWithoutDiscountText);
        }

        [Fact]
        public void TrialRunningScreenShowsDaysAndNoOfferOnOverridePrice()
        {
            var screen = new TrialRunningScreenViewModel(Parameter(price: 12.5));
            Assert.Equal(5, screen.DaysLeft);
            Assert.Equal(14, screen.MaxDays);
            Assert.Equal("Try every function while your trial runs.", screen.IntroductionText);
            // An override price is never treated as an offer.
            Assert.False(screen.IsPriceOffer);
        }

        [Fact]
        public void BuyCountsTheClickOpensTheOverrideLinkAndCloses()
        {
            // A non-empty override link replaces the offer page on Buy.
            var screen = new TipFunctionLimitationScreenViewModel(Parameter(price: 12.5, link: "https://www.example.com/override"));
            bool closed = false;
            screen.OnClose += (sender, e) => closed = true;
            // Equal on the whole array checks that exactly these two lines are printed, telemetry
            // before OpenUrl; the last part of the telemetry line is the parameter's
            // FunctionLimitationTelemetryKey.
            Assert.Equal(new[] { "Telemetry: limitation_screens tiptrial_functionlimitation_clicked export", "OpenUrl: https://www.example.com/override" },
                ConsoleLines(() => screen.BuyCommand.Execute(null)));
            // Buy also raises OnClose after opening the page.
            Assert.True(closed);
        }

        [Fact]
        public void BuyWithoutLinkOrOfferOpensTheWebsite()
        {
            // With no override link and no offer page, Buy opens AppInformation.Website. This
            // screen's telemetry line carries no value after the event name.
            var screen = new TrialRunningScreenViewModel(Parameter(price: 12.5));
            Assert.Equal(new[] { "Telemetry: limitation_screens trial_running_clicked", "OpenUrl: https://www.example.com/OfflineApp" },
                ConsoleLines(() => screen.BuyCommand.Execute(null)));
        }

        [Fact]
        public void CloseCommandRaisesOnClose()
        {
            var screen = new TipScreenViewModel(Parameter(price: 12.5));
            bool closed = false;
            screen.OnClose += (sender, e) => closed = true;
            // Close raises OnClose without any telemetry or page.
            screen.CloseCommand.Execute(null);
            Assert.True(closed);
        }

        [Fact]
        public void LanguageSwitchRetranslatesAndRaisesPropertyChanged()
        {
            // The parameter is kept so that its Language object, which the screen also holds, can
            // be switched.
            TrialScreenParameter parameter = Parameter(price: 12.5);
            var screen = new TrialOverScreenViewModel(parameter);
            var raised = new List<string>();
            // Subscribed before the switch, so every notification raised by re-translation is
            // recorded.
            screen.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);
            parameter.Language.ChangeLanguage("de");
            // The German button text keeps the same formatted amount, "12,50 €".
            Assert.Equal("Kaufen für 12,50 €", screen.BuyButtonWithoutDiscountText);
            Assert.Contains(nameof(screen.BuyButtonWithoutDiscountText), raised);
            Assert.Contains(nameof(screen.Paragraph1Part3Text), raised);
        }

        [Fact]
        public void MissingLanguageIsRefused()
        {
            // A null Language makes the constructor throw ArgumentNullException rather than
            // failing later when a text is read.
            TrialScreenParameter parameter = Parameter();
            parameter.Language = null;
            Assert.Throws<ArgumentNullException>(() => new TipScreenViewModel(parameter));
        }
    }
}
