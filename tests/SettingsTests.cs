/*
 * Checks the settings pages and what they keep. OpenSettings reaches the settings page from the
 * main page; tests then set values through AppSettingsViewModel and TextSettingsViewModel and read
 * them back from the shared IAppSettings in IoC. Two tests build AppSettings directly, writing
 * through one instance and reading back through a fresh one, which is how the next run would read
 * storage. Tests that change the language save the thread cultures first and restore them in
 * finally, so later tests in the Phone collection start in the old language.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using Caliburn.Micro;
using Microsoft.Phone.Shell;
using RaccoonCore.Settings;
using RaccoonReader.Screens;
using RaccoonReader.Settings;
using Xunit;

namespace RaccoonReader.Tests
{
    /// <summary>
    /// Jobs 19 and 20: the app and text settings pages, and what they keep for the next run.
    /// </summary>
    [Collection("Phone")]
    public class SettingsTests
    {
        /// <summary>
        /// Starts the app on a new phone and opens the settings page from the main page's app bar.
        /// </summary>
        private static SettingsViewModel OpenSettings(PhoneApp phone, out MainPageViewModel main)
        {
            var page = phone.Screen<MainPageViewModel>();
            // The main page is ready once its four pivot items exist, and the settings page once
            // it holds its two pages, app settings and text settings.
            phone.Until(() => page.Items.Count == 4);
            page.GoToSettings();
            var settings = phone.Screen<SettingsViewModel>();
            phone.Until(() => settings.Items.Count == 2);
            main = page;
            return settings;
        }

        [Fact]
        public void LanguageRelabelsOpenScreensAndAppBarAndIsKept()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            TestBooks.Install();
            var phone = PhoneApp.Start();
            try
            {
                MainPageViewModel main;
                var settings = OpenSettings(phone, out main);
                var appSettings = settings.Items.OfType<AppSettingsViewModel>().Single();

                // Switches the language; the open settings page and, after going back, the main
                // page's app bar and pivot headers must all show German labels.
                appSettings.German();
                phone.Settle();

                Assert.Equal("einstellungen", appSettings.DisplayName);
                // The chosen language's button gets a 5-pixel border.
                Assert.Equal(new Thickness(5), appSettings.GermanBorder);
                phone.Frame.GoBack();
                phone.Until(() => phone.Page is MainPage);
                phone.Settle();
                var buttons = ((MainPage)phone.Page).ApplicationBar.Buttons.Cast<IApplicationBarIconButton>().Select(b => b.Text);
                Assert.Equal(new[] { "einstellungen", "info" }, buttons);
                Assert.Equal(new[] { "zuletzt", "alle bücher", "autoren", "speicher" }, main.Items.Select(i => i.DisplayName));
                // A fresh AppSettings reads de-DE back, so the choice is kept for the next run.
                Assert.Equal("de-DE", new AppSettings().UsedCulture.Name);
            }
            finally
            {
                // Puts the shared settings back to en-US, so the next test does not start in
                // German.
                IoC.Get<IAppSettings>().UsedCulture = new CultureInfo("en-US");
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }

        [Fact]
        public void AppSettingsPageKeepsThemeOrientationPageTurnAndBackground()
        {
            TestBooks.Install();
            var phone = PhoneApp.Start();
            MainPageViewModel main;
            var appSettings = OpenSettings(phone, out main).Items.OfType<AppSettingsViewModel>().Single();

            // Each value is picked by index; the asserts show that index 1 of the orientations is
            // Landscape, of the page changes Slide, and of the skins the one without the raccoon
            // background.
            appSettings.Theme3();
            appSettings.SelectedOrientation = appSettings.Orientations[1];
            appSettings.SelectedPageChange = appSettings.PageChanges[1];
            appSettings.SelectedSkin = appSettings.Skins[1];

            // The reader reads the app's one settings object.
            var kept = IoC.Get<IAppSettings>();
            Assert.Equal(3, kept.CurrentThemeIndex);
            Assert.Equal(ReadPageOrientation.Landscape, kept.ReadPageOrientation);
            Assert.Equal(ReadPageTransition.Slide, kept.ReadPageTransition);
            Assert.False(kept.IsRaccoonBackground);
        }

        [Fact]
        public void TextSettingsPageKeepsFontSizeAndAlignment()
        {
            TestBooks.Install();
            var phone = PhoneApp.Start();
            MainPageViewModel main;
            var textSettings = OpenSettings(phone, out main).Items.OfType<TextSettingsViewModel>().Single();

            textSettings.SelectedFont = textSettings.AllFonts[1];
            textSettings.SelectedFontSize = textSettings.AllFontSizes[0];
            // Index 1 font and index 0 size, the smallest in the list, with left alignment.
            textSettings.AlignLeft();

            var kept = IoC.Get<IAppSettings>();
            Assert.Equal(1, kept.CurrentFontIndex);
            Assert.Equal(0, kept.CurrentFontSizeIndex);
            Assert.Equal(HorizontalAlignment.Left, kept.TextAlignment);
        }

        /// <summary>
        /// The rule under jobs 19 and 20: what one run sets, the settings of the next run read back
        /// from the stored application settings.
        /// </summary>
        [Fact]
        public void EachSettingRoundTripsThroughStorage()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            TestBooks.Install();
            try
            {
                // Every property is set on one instance; a second instance made afterwards must
                // read each value back, which holds only if each setter stores its value.
                var first = new AppSettings
                {
                    UsedCulture = new CultureInfo("fr-FR"),
                    CurrentThemeIndex = 4,
                    ReadPageOrientation = ReadPageOrientation.Portrait,
                    ReadPageTransition = ReadPageTransition.InstantSlide,
                    IsRaccoonBackground = false,
                    CurrentFontIndex = 2,
                    CurrentFontSizeIndex = 7,
                    TextAlignment = HorizontalAlignment.Left
                };

                var next = new AppSettings();

                Assert.Equal(first.UsedCulture, next.UsedCulture);
                Assert.Equal(4, next.CurrentThemeIndex);
                Assert.Equal(ReadPageOrientation.Portrait, next.ReadPageOrientation);
                Assert.Equal(ReadPageTransition.InstantSlide, next.ReadPageTransition);
                Assert.False(next.IsRaccoonBackground);
                Assert.Equal(2, next.CurrentFontIndex);
                Assert.Equal(7, next.CurrentFontSizeIndex);
                Assert.Equal(HorizontalAlignment.Left, next.TextAlignment);
            }
            finally
            {
                TestBooks.Install();
                RaccoonReader.Properties.AppResources.Culture = null;
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }

        /// <summary>
        /// The brightness set while French was the language is read back after English was chosen.
        /// </summary>
        [Fact]
        public void PageOpacityIsKeptAcrossALanguageChange()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            TestBooks.Install();
            try
            {
                // The opacity is set while French is the language and the language then changes to
                // English; a new instance must still read 0.375, so changing the language does not
                // lose it.
                var first = new AppSettings { UsedCulture = new CultureInfo("fr-FR") };
                first.CurrentPageOpacity = 0.375;
                first.UsedCulture = new CultureInfo("en-US");

                Assert.Equal(0.375, new AppSettings().CurrentPageOpacity);
            }
            finally
            {
                TestBooks.Install();
                RaccoonReader.Properties.AppResources.Culture = null;
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }
    }
}
