// Stand-in for the Windows Phone 8 SDK's System.Windows.Navigation: NavigationService (the page's
// view of its frame), JournalEntry, NavigationMode and the
// navigation event arguments and handlers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace System.Windows.Navigation
{
    /// <summary>
    /// The phone's NavigationMode also has Forward, Refresh and Reset. This stub has only New and
    /// Back, so code that switches on the mode never sees the others.
    /// </summary>
    public enum NavigationMode
    {
        New,
        Back
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);

    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);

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
        }

        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public sealed class NavigatingCancelEventArgs : CancelEventArgs
    {
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode)
        {
            Uri = uri;
            NavigationMode = mode;
        }

        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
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
