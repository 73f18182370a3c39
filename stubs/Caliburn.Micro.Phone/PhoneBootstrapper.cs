// Stand-in for Caliburn.Micro's PhoneBootstrapper: made from the app's resources, it waits for the
// application's Startup, then creates the root frame, lets the app configure its container, points
// IoC at it, routes unhandled exceptions to OnUnhandledException, shows the frame and navigates to
// the first page that the app's manifest (WMAppManifest.xml, DefaultTask NavigationPage) names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Microsoft.Phone.Controls;

namespace Caliburn.Micro
{
    /// <summary>
    /// The base of a phone app's bootstrapper.
    /// </summary>
    public class PhoneBootstrapper
    {
        /// <summary>
        /// Hooks the current application's Startup, Exit and UnhandledException.
        /// </summary>
        public PhoneBootstrapper()
        {
            Application = Application.Current;
            if (Application == null)
            {
                return;
            }
            Application.Startup += (sender, e) => OnStartup(sender, e);
            Application.Exit += (sender, e) => OnExit(sender, e);
            Application.UnhandledException += (sender, e) => OnUnhandledException(sender, e);
        }

        /// <summary>
        /// The application this bootstrapper runs.
        /// </summary>
        protected Application Application { get; private set; }

        /// <summary>
        /// The frame that shows the app's pages.
        /// </summary>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Creates the frame, configures the app, sets up IoC and the platform, shows the frame
        /// and opens the first page.
        /// </summary>
        protected virtual void OnStartup(object sender, EventArgs e)
        {
            PlatformProvider.Current = new PhonePlatformProvider();
            RootFrame = CreatePhoneApplicationFrame();
            Configure();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
            Application.RootVisual = RootFrame;
            var firstPage = GetFirstPage();
            if (firstPage != null)
            {
                RootFrame.Navigate(firstPage);
            }
        }

        protected virtual void OnExit(object sender, EventArgs e)
        {
        }

        protected virtual PhoneApplicationFrame CreatePhoneApplicationFrame()
        {
            return new PhoneApplicationFrame();
        }

        /// <summary>
        /// The app configures its container here.
        /// </summary>
        protected virtual void Configure()
        {
        }

        protected virtual object GetInstance(Type service, string key)
        {
            return Activator.CreateInstance(service);
        }

        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            return new[] { Activator.CreateInstance(service) };
        }

        protected virtual void BuildUp(object instance)
        {
        }

        /// <summary>
        /// Called for an exception nothing handled.
        /// </summary>
        protected virtual void OnUnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
        }

        /// <summary>
        /// The address of the page the manifest embedded in the app names as its first page.
        /// </summary>
        protected virtual Uri GetFirstPage()
        {
            var assembly = Application.GetType().Assembly;
            var resource = assembly.GetManifestResourceNames().FirstOrDefault(x => x.EndsWith("WMAppManifest.xml", StringComparison.OrdinalIgnoreCase));
            if (resource == null)
            {
                return null;
            }
            using (var stream = assembly.GetManifestResourceStream(resource))
            {
                var task = XDocument.Load(stream).Descendants().FirstOrDefault(x => x.Name.LocalName == "DefaultTask");
                var page = task == null ? null : (string)task.Attribute("NavigationPage");
                return string.IsNullOrEmpty(page) ? null : new Uri("/" + page.TrimStart('/'), UriKind.Relative);
            }
        }
    }
}
