// Stand-in for the Windows Phone 8 SDK's System.Windows.Application, Deployment and
// ApplicationUnhandledExceptionEventArgs: the running app (Current), its
// resources (with the phone's theme resources underneath), RootVisual, the Startup, Exit and
// UnhandledException events (raised by the host through RaiseStartup/RaiseExit), resources embedded
// in the app's assembly (GetResourceStream) and LoadComponent, which hands on to the XAML loader.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Resources;

namespace System.Windows
{
    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    /// <summary>
    /// The app's deployment; its Dispatcher is the UI thread's.
    /// </summary>
    public sealed class Deployment : DependencyObject
    {
        private static readonly Deployment Instance = new Deployment();

        private Deployment()
        {
        }

        public static Deployment Current
        {
            get { return Instance; }
        }
    }

    public class Application
    {
        private static Application _current;
        private UIElement _rootVisual;
        private readonly ResourceDictionary _resources = new ResourceDictionary();

        public Application()
        {
            _current = this;
            _resources.MergedDictionaries.Add(ThemeResources());
        }

        public static Application Current
        {
            get { return _current; }
        }

        public ResourceDictionary Resources
        {
            get { return _resources; }
            set
            {
                _resources.Clear();
                if (value != null)
                {
                    foreach (var pair in value)
                    {
                        _resources[pair.Key] = pair.Value;
                    }
                    foreach (var merged in value.MergedDictionaries)
                    {
                        _resources.MergedDictionaries.Add(merged);
                    }
                }
            }
        }

        /// <summary>
        /// The element the phone shows; setting it shows (loads) it.
        /// </summary>
        public UIElement RootVisual
        {
            get { return _rootVisual; }
            set
            {
                _rootVisual = value;
                var element = value as FrameworkElement;
                if (element != null && !element.IsLoaded)
                {
                    element.RaiseLoaded();
                }
            }
        }

        public event EventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// Raises Startup (the host calls it once the app object exists, on the UI thread).
        /// </summary>
        public void RaiseStartup()
        {
            var handler = Startup;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Leaves the page shown (back from the first page, or away to the outside), raises Exit and
        /// then saves the application settings, as the phone does when an app ends.
        /// </summary>
        public void RaiseExit(NavigationMode leaving = NavigationMode.New)
        {
            try
            {
                var frame = RootVisual as Frame;
                if (frame != null)
                {
                    frame.LeaveApp(leaving);
                }
                var handler = Exit;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
            finally
            {
                System.IO.IsolatedStorage.IsolatedStorageSettings.SaveLoaded();
            }
        }

        /// <summary>
        /// Hands an exception no code caught to UnhandledException; true when a handler marked it
        /// handled.
        /// </summary>
        public static bool RaiseUnhandledException(Exception exception)
        {
            var app = _current;
            var handler = app == null ? null : app.UnhandledException;
            if (handler == null)
            {
                return false;
            }
            var args = new ApplicationUnhandledExceptionEventArgs(exception, false);
            handler(app, args);
            return args.Handled;
        }

        /// <summary>
        /// Passes an exception from work on the UI thread to UnhandledException, and rethrows it
        /// when no handler handled it (the app ends, as on the phone).
        /// </summary>
        internal static void ReportOrRethrow(Exception exception)
        {
            if (!RaiseUnhandledException(exception))
            {
                ExceptionDispatchInfo.Capture(exception).Throw();
            }
        }

        /// <summary>
        /// Builds the component's content from the XAML resource the URI names.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            global::WindowsPhone.Xaml.XamlLoader.LoadComponent(component, resourceLocator);
        }

        /// <summary>
        /// A resource embedded in an assembly: "/Assembly;component/Path" names the assembly,
        /// "Path" or "/Path" the app's own; null when there is none.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string assemblyName;
            string path;
            SplitResourceUri(uriResource, out assemblyName, out path);
            var assembly = FindAssembly(assemblyName);
            if (assembly == null)
            {
                return null;
            }
            var names = assembly.GetManifestResourceNames();
            var dotted = path.Replace('/', '.');
            var name = names.FirstOrDefault(n => n == path)
                ?? names.FirstOrDefault(n => string.Equals(n, path, StringComparison.OrdinalIgnoreCase))
                ?? names.FirstOrDefault(n => string.Equals(n.Replace('\\', '/'), path, StringComparison.OrdinalIgnoreCase))
                ?? names.FirstOrDefault(n => n.EndsWith("." + dotted, StringComparison.OrdinalIgnoreCase));
            if (name == null)
            {
                return null;
            }
            return new StreamResourceInfo(assembly.GetManifestResourceStream(name));
        }

        /// <summary>
        /// Splits a pack-style URI into its assembly name (null for the app) and its path inside.
        /// </summary>
        internal static void SplitResourceUri(Uri uri, out string assemblyName, out string path)
        {
            var text = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString;
            text = Uri.UnescapeDataString(text).Replace('\\', '/');
            var query = text.IndexOfAny(new[] { '?', '#' });
            if (query >= 0)
            {
                text = text.Substring(0, query);
            }
            assemblyName = null;
            var marker = text.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (marker >= 0)
            {
                assemblyName = text.Substring(0, marker).TrimStart('/');
                text = text.Substring(marker + ";component/".Length);
            }
            while (text.StartsWith("../") || text.StartsWith("./"))
            {
                text = text.Substring(text.IndexOf('/') + 1);
            }
            path = text.TrimStart('/');
        }

        /// <summary>
        /// The app's assembly: the one of Application.Current, else the entry assembly.
        /// </summary>
        internal static Assembly AppAssembly
        {
            get
            {
                if (_current != null && _current.GetType() != typeof(Application))
                {
                    return _current.GetType().Assembly;
                }
                return Assembly.GetEntryAssembly();
            }
        }

        private static Assembly FindAssembly(string name)
        {
            var app = AppAssembly;
            if (string.IsNullOrEmpty(name) || (app != null && string.Equals(app.GetName().Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                return app;
            }
            var loaded = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => string.Equals(a.GetName().Name, name, StringComparison.OrdinalIgnoreCase));
            if (loaded != null)
            {
                return loaded;
            }
            try
            {
                return Assembly.Load(new AssemblyName(name));
            }
            catch (IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// The phone's theme resources the app names (dark theme).
        /// </summary>
        private static ResourceDictionary ThemeResources()
        {
            var theme = new ResourceDictionary();
            theme["PhoneFontFamilyNormal"] = new FontFamily("Segoe WP");
            theme["PhoneFontSizeNormal"] = 20.0;
            theme["PhoneForegroundBrush"] = new SolidColorBrush(Colors.White);
            theme["PhoneHorizontalMargin"] = new Thickness(12, 0, 12, 0);
            var normal = new Style();
            normal.Setters.Add(new Setter(TextBlock.FontSizeProperty, 20.0));
            normal.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(12, 0, 12, 0)));
            theme["PhoneTextNormalStyle"] = normal;
            var title = new Style();
            title.Setters.Add(new Setter(TextBlock.FontSizeProperty, 72.0));
            title.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(9, 0, 12, 0)));
            theme["PhoneTextTitle1Style"] = title;
            return theme;
        }
    }
}

namespace System.Windows.Resources
{
    /// <summary>
    /// A resource stream.
    /// </summary>
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }
    }
}
