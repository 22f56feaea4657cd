/*
 * Reads the screen kind, title, year and optional days left from the command line, then builds one
 * TrialScreenParameter whose Language object is held by both this method and the screen. Main
 * waits for the screen's CurrentPrice notification, prints the screen, switches that shared
 * Language to German and prints again. It then attaches an OnClose handler and runs BuyCommand.
 * Bad input gives exit code 1, and any run that reaches the end gives 0.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;

using AlbeLix.Models;

using CytaLin.Commons.Interfaces;

using LordaNia;

using MinoDor.Model.TrialScreen;
using MinoDor.ViewModel.ViewModels;

namespace Example
{
    /// <summary>
    /// Does the host program's part for one screen: loads the translations, creates the screen,
    /// waits for its price, prints its texts in English and German, then buys.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The logger handed to every screen; it prints only the exception's message, not its stack
        /// trace.
        /// </summary>
        private class ConsoleLog : ICytaLin
        {
            public void Error(string message, Exception exception)
            {
                Console.WriteLine("Error: " + message + ": " + exception.Message);
            }
        }

        public static int Main(string[] args)
        {
            // daysLeft stays 0 when no fourth argument is given, so the screen then gets DaysLeft
            // 0.
            int year = 0, daysLeft = 0;
            // For example, "TrialOver Demo 2024 x" fails the fourth TryParse and shows the usage.
            // Arguments after the fourth are ignored.
            if (args.Length < 3 || !int.TryParse(args[2], out year) || (args.Length > 3 && !int.TryParse(args[3], out daysLeft)))
            {
                return Usage();
            }
            // OverridePrice and OverrideWebsiteLink are left unset, so the price and the page come
            // from the screen's own lookup.
            var parameter = new TrialScreenParameter
            {
                AppInformation = new AppInformation { Title = args[1], Year = year, Website = "https://www.example.com/" },
                Language = new Language(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Translations"), "en"),
                MaxDays = 14,
                DaysLeft = daysLeft,
                FunctionLimitationTelemetryKey = "example"
            };
            var log = new ConsoleLog();
            PriceInformationBaseViewModel screen;
            // args[0] is matched case-sensitively. An unknown name exits before anything waits.
            switch (args[0])
            {
                case "TipScreen": screen = new TipScreenViewModel(parameter, log); break;
                case "TipFunctionLimitation": screen = new TipFunctionLimitationScreenViewModel(parameter, log); break;
                case "TrialFunctionLimitation": screen = new TrialFunctionLimitationScreenViewModel(parameter, log); break;
                case "TrialOver": screen = new TrialOverScreenViewModel(parameter, log); break;
                // The third constructor argument picks the first-time variant of the same screen;
                // the tests call it firstTimeDiscount.
                case "TrialOverFirstTime": screen = new TrialOverScreenViewModel(parameter, log, true); break;
                case "TrialRunning": screen = new TrialRunningScreenViewModel(parameter, log); break;
                default: return Usage();
            }

            // The event stays set once Set runs, so a notification raised on another thread before
            // Wait starts still ends the wait.
            var priceLoaded = new ManualResetEventSlim();
            // Only the CurrentPrice notification ends the wait; other property changes are
            // ignored.
            screen.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(screen.CurrentPrice)) priceLoaded.Set(); };
            // Wait returns false after 10 seconds without a signal. The program still prints and
            // buys, only noting that no price arrived.
            if (!priceLoaded.Wait(TimeSpan.FromSeconds(10)))
            {
                Console.WriteLine("No price arrived.");
            }
            Print(screen);
            // The screen holds this same Language object, so the second Print shows the
            // re-translated texts of the same screen.
            parameter.Language.ChangeLanguage("de");
            Print(screen);

            // The handler is attached before the buy so that a close raised by BuyCommand is
            // printed.
            screen.OnClose += (sender, e) => Console.WriteLine("OnClose raised");
            screen.BuyCommand.Execute(null);
            // Returns 0 even when no price arrived.
            return 0;
        }

        // Prints the text and price properties. The Visibility ones are left out by name before
        // their type is read: WPF is not part of Mono.
        private static void Print(object screen)
        {
            Console.WriteLine();
            // GetProperties gives the public properties, so the screen's whole public text surface
            // is printed.
            foreach (PropertyInfo property in screen.GetType().GetProperties())
            {
                // Only string and primitive types such as int, double and bool pass; enums,
                // decimal and object-typed properties are skipped.
                if (!property.Name.EndsWith("Visibility") && (property.PropertyType == typeof(string) || property.PropertyType.IsPrimitive))
                {
                    // A null value prints as nothing after the colon, because concatenating null
                    // gives an empty string.
                    Console.WriteLine(property.Name + ": " + property.GetValue(screen));
                }
            }
        }

        private static int Usage()
        {
            Console.WriteLine("usage: Example.exe TipScreen|TipFunctionLimitation|TrialFunctionLimitation|TrialOver|TrialOverFirstTime|TrialRunning <title> <year> [<days left>]");
            // The 1 becomes the process exit code, because Main returns this result directly.
            return 1;
        }
    }
}
