/*
 * Backs the About page. It exposes localized text, the running assembly's version and a
 * skin-dependent background brush. Its button handlers hand off to phone tasks for the web
 * browser, email, marketplace details and reviews. Activation raises a change for the background
 * so that a skin chosen on the settings page is picked up. The Support, Facebook, Buy and Review
 * handlers run inside try blocks that discard any exception; Mail does not.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Phone.Tasks;
using RaccoonCore.Settings;
using RaccoonReader.Localization;
using RaccoonReader.Properties;
using RaccoonReader.Services;

namespace RaccoonReader.Screens
{
    public class AboutViewModel : LocalizableScreen
    {
        #region Fields
        private static INavigationService _navigationService;
        private readonly IAppSettings _settings;
        #endregion
        #region Ctor
        public AboutViewModel(INavigationService navigationService, IAppSettings settings)
        {
            _navigationService = navigationService;
            _settings = settings;
        }
        #endregion

        #region Text for About pages
        public string About
        {
            // The resource is read on every get rather than cached, so a re-read after a culture
            // change returns text in the new language.
            get { return AppResources.AboutView_FullVersionDescription; }
        }
        #endregion
        
        #region Event's handlers
        // Set the background for the PanoramaPage
        public ImageBrush PanoramaBackground
        {
            get
            {
                // Background color
                string background = _settings.IsRaccoonBackground ? "../Icons/aboutBackground.jpg" : "../Icons/panoramaBackgroundBlue.jpg";
                // A new brush is built on each read, from the IAppSettings skin flag. The relative
                // path selects the raccoon or the blue image, and Stretch.None draws it at its own
                // pixel size.
                return new ImageBrush
                {
                    ImageSource = new BitmapImage(new Uri(background, UriKind.Relative)),
                    Stretch = Stretch.None
                };
            }
        }
        // Handler OnActivate page
        protected override async Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            // Base activation runs first, then the base screen's ShowItems. Raising the
            // PanoramaBackground change last makes the binding call the getter again, so the brush
            // matches the current IsRaccoonBackground value.
            await base.OnActivatedAsync(cancellationToken);
            ShowItems();
            NotifyOfPropertyChange(() => PanoramaBackground);
        }
        #endregion

        #region Buttons support
        private static void GoToUrl(string url)
        {
            // Any exception from creating or showing the browser task is swallowed, so a failed
            // launch leaves the page unchanged.
            try
            {
                WebBrowserTask task = new WebBrowserTask { URL = url };
                task.Show();
            }
            catch (Exception)
            {
            }
        }

        // Support button handler
        public void Support()
        {
            GoToUrl(AppResources.AboutView_SiteUrl);
        }

        // Facebook button handler
        public void Facebook()
        {
            GoToUrl(AppResources.AboutView_FacebookUrl);
        }
        #endregion

        #region Version app
        // Application name
        public string ApplicationName { get; set; }

        // Version of the application
        public string ApplicationVersion
        {
            get
            {
                if (DesignerProperties.IsInDesignTool)
                {
                    // In the designer a fixed placeholder is returned, and the assembly is not
                    // read.
                    return "Version x.x.x";
                }
                Assembly asm = Assembly.GetExecutingAssembly();
                AssemblyName assem = new AssemblyName(asm.FullName);

                return assem.Version.ToString(3);
            }
        }
        #endregion

        #region Feedback button handlers
        public void Mail()
        {
            // The subject carries the version from ApplicationVersion, for example "Support
            // Raccoon Reader 1.4.2".
            EmailComposeTask emailComposeTask = new EmailComposeTask
                                                    {
                                                        To = "support@mail.example",
                                                        Subject = "Support Raccoon Reader " + ApplicationVersion
                                                    };
            emailComposeTask.Show();
        }
        #endregion

        #region Buy button support
        public Visibility BuyPanelVisible
        {
            // The panel is visible while the app is a trial or is shown in the designer. It is
            // collapsed only when IsTrial is false at run time: with IsTrial false and no designer
            // the result is Collapsed, and with IsTrial true it is Visible.
            get { return !MarketingService.IsTrial && !DesignerProperties.IsInDesignTool ? Visibility.Collapsed : Visibility.Visible; }
        }

        // Handler button buy
        public void Buy()
        {
            try
            {
                ShowBuy();
            }
            catch (Exception)
            {
            }
        }
        
        // Button review handler
        public void Review()
        {
            try
            {
                MarketingService.ShowReview();
            }
            catch (Exception)
            {
            }
        }

        public static void ShowBuy()
        {
            // The task is shown with no properties set.
            MarketplaceDetailTask task = new MarketplaceDetailTask();
            task.Show();
        }
        #endregion
    }
}
