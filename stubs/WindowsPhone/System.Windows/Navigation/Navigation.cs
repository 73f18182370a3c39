// Stand-in for the Windows Phone 8 SDK's System.Windows.Navigation: NavigationService (the page's
// view of its frame), NavigationContext (the query string), JournalEntry, NavigationMode and the
// navigation event arguments and handlers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace System.Windows.Navigation
{
    public enum NavigationMode
    {
        New,
        Back,
        Forward,
        Refresh,
        Reset
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);

    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri)
            : this(content, uri, NavigationMode.New)
        {
        }

        public NavigationEventArgs(object content, Uri uri, NavigationMode mode)
        {
            Content = content;
            Uri = uri;
            NavigationMode = mode;
            IsNavigationInitiator = true;
        }

        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
        public bool IsNavigationInitiator { get; private set; }
    }

    public sealed class NavigatingCancelEventArgs : CancelEventArgs
    {
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode)
        {
            Uri = uri;
            NavigationMode = mode;
            IsCancelable = true;
            IsNavigationInitiator = true;
        }

        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
        public bool IsCancelable { get; private set; }
        public bool IsNavigationInitiator { get; private set; }
    }

    public sealed class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    /// <summary>
    /// A page left behind on the back stack.
    /// </summary>
    public sealed class JournalEntry : DependencyObject
    {
        internal JournalEntry(Uri source, object content)
        {
            Source = source;
            Content = content;
        }

        public Uri Source { get; private set; }

        internal object Content { get; private set; }
    }

    /// <summary>
    /// The query string of the address a page was navigated to.
    /// </summary>
    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString)
        {
            QueryString = queryString;
        }

        public IDictionary<string, string> QueryString { get; private set; }

        internal static NavigationContext FromUri(Uri uri)
        {
            var result = new Dictionary<string, string>();
            var text = uri == null ? string.Empty : uri.OriginalString;
            var start = text.IndexOf('?');
            if (start >= 0)
            {
                var query = text.Substring(start + 1);
                var hash = query.IndexOf('#');
                if (hash >= 0)
                {
                    query = query.Substring(0, hash);
                }
                foreach (var part in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var equals = part.IndexOf('=');
                    var key = equals < 0 ? part : part.Substring(0, equals);
                    var value = equals < 0 ? string.Empty : part.Substring(equals + 1);
                    result[Uri.UnescapeDataString(key)] = Uri.UnescapeDataString(value.Replace('+', ' '));
                }
            }
            return new NavigationContext(result);
        }
    }

    /// <summary>
    /// A page's handle on the frame that shows it.
    /// </summary>
    public sealed class NavigationService
    {
        private readonly Frame _frame;

        internal NavigationService(Frame frame)
        {
            _frame = frame;
        }

        public Uri Source
        {
            get { return _frame.Source; }
            set { _frame.Navigate(value); }
        }

        public Uri CurrentSource
        {
            get { return _frame.CurrentSource; }
        }

        public bool CanGoBack
        {
            get { return _frame.CanGoBack; }
        }

        public event NavigatingCancelEventHandler Navigating
        {
            add { _frame.Navigating += value; }
            remove { _frame.Navigating -= value; }
        }

        public event NavigatedEventHandler Navigated
        {
            add { _frame.Navigated += value; }
            remove { _frame.Navigated -= value; }
        }

        public bool Navigate(Uri source)
        {
            return _frame.Navigate(source);
        }

        public void GoBack()
        {
            _frame.GoBack();
        }

    }
}
