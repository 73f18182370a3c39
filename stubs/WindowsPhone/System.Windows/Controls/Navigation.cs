// Stand-in for the Windows Phone 8 SDK's System.Windows.Controls.Page and Frame: a frame navigates to
// a page address ("/Screens/MainPage.xaml?Key=Value"), makes the page whose XAML has that path (its
// x:Class), or else the page class of the file's name, shows it as its Content, keeps the pages it
// left on a back stack and calls the pages' OnNavigatedFrom/OnNavigatedTo, also when the app is left.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Navigation;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }

        public string Title { get; set; }

        internal void CallNavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void CallNavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }

        internal void CallNavigatingFrom(NavigatingCancelEventArgs e)
        {
            OnNavigatingFrom(e);
        }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }
    }

    public class Frame : ContentControl
    {
        private readonly List<JournalEntry> _backStack = new List<JournalEntry>();
        private readonly NavigationService _navigationService;
        private bool _navigating;

        public Frame()
        {
            _navigationService = new NavigationService(this);
        }

        public Uri Source { get; private set; }

        public Uri CurrentSource { get; private set; }

        public bool CanGoBack
        {
            get { return _backStack.Count > 0; }
        }

        public event NavigatingCancelEventHandler Navigating;
        public event NavigatedEventHandler Navigated;

        internal override bool DefersChildLoad
        {
            get { return _navigating; }
        }

        /// <summary>
        /// Shows the page the address names; false when the navigation was cancelled.
        /// </summary>
        public bool Navigate(Uri source)
        {
            if (!RaiseNavigating(source, NavigationMode.New))
            {
                return false;
            }
            var page = CreatePage(source);
            if (Content != null)
            {
                _backStack.Add(new JournalEntry(CurrentSource, Content));
            }
            Show(source, page, NavigationMode.New);
            return true;
        }

        /// <summary>
        /// Returns to the last page on the back stack (the same page object as before).
        /// </summary>
        public void GoBack()
        {
            if (!CanGoBack)
            {
                throw new InvalidOperationException("Cannot go back: the back stack is empty.");
            }
            var entry = _backStack[_backStack.Count - 1];
            if (!RaiseNavigating(entry.Source, NavigationMode.Back))
            {
                return;
            }
            _backStack.RemoveAt(_backStack.Count - 1);
            Show(entry.Source, entry.Content, NavigationMode.Back);
        }

        /// <summary>
        /// The app is left: the page shown gets Navigating and NavigatedFrom to the outside, as on
        /// the phone before the app ends; it stays the frame's content.
        /// </summary>
        internal void LeaveApp(NavigationMode mode)
        {
            var outside = new Uri("app://external/");
            RaiseNavigating(outside, mode);
            var page = Content as Page;
            if (page != null)
            {
                page.CallNavigatedFrom(new NavigationEventArgs(null, outside, mode));
            }
        }

        private bool RaiseNavigating(Uri source, NavigationMode mode)
        {
            var args = new NavigatingCancelEventArgs(source, mode);
            var handler = Navigating;
            if (handler != null)
            {
                handler(this, args);
            }
            var current = Content as Page;
            if (!args.Cancel && current != null)
            {
                current.CallNavigatingFrom(args);
            }
            return !args.Cancel;
        }

        private void Show(Uri source, object page, NavigationMode mode)
        {
            var old = Content as Page;
            var args = new NavigationEventArgs(page, source, mode);
            if (old != null)
            {
                old.CallNavigatedFrom(args);
            }
            var newPage = page as Page;
            if (newPage != null)
            {
                newPage.NavigationService = _navigationService;
            }
            _navigating = true;
            try
            {
                Content = page;
            }
            finally
            {
                _navigating = false;
            }
            Source = source;
            CurrentSource = source;
            var handler = Navigated;
            if (handler != null)
            {
                handler(this, args);
            }
            if (newPage != null)
            {
                newPage.CallNavigatedTo(args);
            }
            var element = page as FrameworkElement;
            if (IsLoaded && element != null && !element.IsLoaded)
            {
                element.RaiseLoaded();
            }
        }

        /// <summary>
        /// Makes the page for an address: the x:Class of the app's XAML resource with that path, or
        /// else the page class named like the file.
        /// </summary>
        private static object CreatePage(Uri source)
        {
            string assemblyName;
            string path;
            Application.SplitResourceUri(source, out assemblyName, out path);
            var assembly = Application.AppAssembly;
            var type = FindXamlClass(assembly, path) ?? FindByName(assembly, path);
            if (type == null)
            {
                throw new InvalidOperationException("No page found for " + source.OriginalString);
            }
            try
            {
                return Activator.CreateInstance(type);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
                throw;
            }
        }

        private static Type FindXamlClass(Assembly assembly, string path)
        {
            var info = Application.GetResourceStream(new Uri(path, UriKind.Relative));
            if (info == null || info.Stream == null)
            {
                return null;
            }
            using (info.Stream)
            {
                var root = XDocument.Load(info.Stream).Root;
                var xClass = root == null ? null : root.Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml"));
                return xClass == null ? null : assembly.GetType(xClass.Value, false);
            }
        }

        private static Type FindByName(Assembly assembly, string path)
        {
            var name = Path.GetFileNameWithoutExtension(path);
            var folder = Path.GetDirectoryName(path).Replace('/', '.').Replace('\\', '.');
            var candidates = assembly.GetTypes()
                .Where(t => t.Name == name && typeof(UIElement).IsAssignableFrom(t) && !t.IsAbstract)
                .ToList();
            return candidates.FirstOrDefault(t => folder.Length > 0 && t.Namespace != null && t.Namespace.EndsWith("." + folder))
                ?? candidates.FirstOrDefault();
        }
    }
}
