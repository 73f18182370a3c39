/*
 * Exercises the app's trial and marketing behaviour on a simulated phone. Each test installs test
 * books, starts PhoneApp and waits until the main page lists four items. It then drives view
 * models and checks either the task lines recorded in PhoneLog or which dialog view model sits in
 * an open popup. Run counts are seeded through the isolated storage settings or IAppSettings
 * before MarketingService decides on proposals. All tests share the "Phone" collection, so xunit
 * runs them one after another.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Caliburn.Micro;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Phone.Marketplace;
using RaccoonReader.Screens;
using RaccoonReader.Services;
using WindowsPhone;
using Xunit;

namespace RaccoonReader.Tests
{
    /// <summary>
    /// Jobs 21 to 23: the about page, the trial with its limits and proposals, and the support mail
    /// an unhandled error opens.
    /// </summary>
    [Collection("Phone")]
    public class TrialTests
    {
        /// <summary>
        /// The view model of the dialog open now, if it is of type T.
        /// </summary>
        private static T OpenDialog<T>() where T : class
        {
            // Takes each open popup's child, casts its DataContext to T and returns the first
            // match, or null when no popup holds a T; tests use the null to check that a dialog
            // has closed.
            return Popup.OpenPopups.Select(p => p.Child as FrameworkElement)
                .Select(v => v == null ? null : v.DataContext as T)
                .FirstOrDefault(vm => vm != null);
        }

        /// <summary>
        /// Starts the app on a phone whose library holds the five test books and whose next run
        /// is the given one.
        /// </summary>
        private static PhoneApp StartWithFullLibrary(int run, out MainPageViewModel main)
        {
            TestBooks.Install(TestBooks.All());
            // Stores the run before the wanted one, as a string, so that the start, which counts
            // one run, lands on the given run; for 31 it stores "30".
            IsolatedStorageSettings.ApplicationSettings["AppRunCount"] = (run - 1).ToString();
            var phone = PhoneApp.Start();
            var page = phone.Screen<MainPageViewModel>();
            phone.Until(() => page.Items.Count == 4);
            // Settle lets the work queued during start-up run, so dialogs opened at start are
            // already visible to OpenDialog.
            phone.Settle();
            main = page;
            return phone;
        }

        [Fact]
        public void AboutButtonsStartTheirTasks()
        {
            TestBooks.Install();
            var phone = PhoneApp.Start();
            var main = phone.Screen<MainPageViewModel>();
            phone.Until(() => main.Items.Count == 4);
            main.GoToAbout();
            var about = phone.Screen<AboutViewModel>();
            // Clearing here leaves only the five task launches below in the log, in the order the
            // buttons are pressed.
            PhoneLog.Clear();

            about.Support();
            about.Facebook();
            about.Mail();
            about.Buy();
            about.Review();

            var lines = PhoneLog.Lines;
            Assert.Equal(5, lines.Count);
            Assert.Equal("[WebBrowserTask] url=http://www.ebook-app.example/about", lines[0]);
            Assert.Equal("[WebBrowserTask] url=http://www.ebook-app.example/facebook", lines[1]);
            Assert.StartsWith("[EmailComposeTask] to=support@mail.example subject=Support Raccoon Reader", lines[2]);
            Assert.StartsWith("[MarketplaceDetailTask]", lines[3]);
            Assert.StartsWith("[MarketplaceReviewTask]", lines[4]);
        }

        [Fact]
        public void TrialLimitsLibraryShowsAdsAndProposesBuyingOnThe31stRun()
        {
            MainPageViewModel main;
            var phone = StartWithFullLibrary(31, out main);

            // On run 31 in trial mode the five-book library exceeds the limit, the ad control
            // fills adPanel and the buy proposal is already open after start.
            Assert.True(IoC.Get<IBookService>().LimitExceeds);
            Assert.True(main.IsAdShowed);
            Assert.IsType<AdControl>(((ContentControl)phone.Page.FindName("adPanel")).Content);
            var proposal = OpenDialog<ProposalToBuyDialogViewModel>();
            Assert.NotNull(proposal);

            // Clearing makes the Buy task the only logged line, and Settle lets the dialog close
            // before its absence is checked.
            PhoneLog.Clear();
            proposal.Buy();
            phone.Settle();

            Assert.StartsWith("[MarketplaceDetailTask]", PhoneLog.Lines.Single());
            Assert.Null(OpenDialog<ProposalToBuyDialogViewModel>());
        }

        [Fact]
        public void FullLicenceLiftsLimitAdsBuyPanelAndBuyProposal()
        {
            // The licence switch is shared by every test, so finally restores trial mode even when
            // an assert fails.
            LicenseInformation.SetTrialForTests(false);
            try
            {
                MainPageViewModel main;
                var phone = StartWithFullLibrary(31, out main);

                // The same 31st run and library as the trial test, but the full licence removes
                // the limit, the ad, the buy proposal and the About buy panel.
                Assert.False(IoC.Get<IBookService>().LimitExceeds);
                Assert.False(main.IsAdShowed);
                Assert.Null(((ContentControl)phone.Page.FindName("adPanel")).Content);
                Assert.Null(OpenDialog<ProposalToBuyDialogViewModel>());
                main.GoToAbout();
                Assert.Equal(Visibility.Collapsed, phone.Screen<AboutViewModel>().BuyPanelVisible);
            }
            finally
            {
                LicenseInformation.SetTrialForTests(true);
            }
        }

        /// <summary>
        /// The rule under job 22: each start counts a run, a return to the main page does not;
        /// every 31st run brings the buy proposal and every 25th the review proposal.
        /// </summary>
        [Fact]
        public void RunCountingBringsProposalsOnTheirRuns()
        {
            TestBooks.Install();
            var phone = PhoneApp.Start();
            var main = phone.Screen<MainPageViewModel>();
            phone.Until(() => main.Items.Count == 4);
            // The start has already counted a run, so resetting to zero makes the loop's first
            // HandleAppRun run 1.
            IoC.Get<RaccoonCore.Settings.IAppSettings>().AppRunCount = 0;
            var buy = new List<int>();
            var review = new List<int>();

            for (var run = 1; run <= 62; run++)
            {
                // Each call counts one run as an app start does, and DoEvents runs any queued
                // dialog opening so OpenDialog can find it.
                IoC.Get<MarketingService>().HandleAppRun();
                Deployment.Current.Dispatcher.DoEvents();
                var buyProposal = OpenDialog<ProposalToBuyDialogViewModel>();
                if (buyProposal != null)
                {
                    buy.Add(run);
                    // Later closes the dialog, so the next run starts with no proposal open.
                    buyProposal.Later();
                }
                var reviewProposal = OpenDialog<ProposalToReviewDialogViewModel>();
                if (reviewProposal != null)
                {
                    review.Add(run);
                    reviewProposal.Later();
                }
                // A trip to About and back must not count a run; if it did, the proposals would
                // drift off runs 31, 62, 25 and 50.
                main.GoToAbout();
                phone.Screen<AboutViewModel>();
                phone.Frame.GoBack();
                phone.Settle();
            }

            // Over 62 runs the buy proposal comes on multiples of 31 and the review proposal on
            // multiples of 25.
            Assert.Equal(new[] { 31, 62 }, buy);
            Assert.Equal(new[] { 25, 50 }, review);
        }

        [Fact]
        public void UnhandledErrorOpensSupportMail()
        {
            TestBooks.Install();
            var phone = PhoneApp.Start();
            var main = phone.Screen<MainPageViewModel>();
            phone.Until(() => main.Items.Count == 4);
            PhoneLog.Clear();

            // Throwing inside a dispatcher callback leaves the error unhandled by the test code,
            // so the app's own unhandled-error path takes it.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                throw new InvalidOperationException("The page broke.", new FormatException("Bad number."));
            });

            // Not handled, so after the mail the error ends the app, as on the phone.
            Assert.Throws<InvalidOperationException>(() => phone.Settle());
            // The single mail carries the error message, this test method's name and the inner
            // exception's type and message.
            var mail = PhoneLog.Lines.Single();
            Assert.StartsWith("[EmailComposeTask] to=support@reader-support.example", mail);
            Assert.Contains("The page broke.", mail);
            Assert.Contains(nameof(UnhandledErrorOpensSupportMail), mail);
            Assert.Contains("System.FormatException: Bad number.", mail);
        }
    }
}
