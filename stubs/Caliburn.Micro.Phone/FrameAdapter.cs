// Stand-in for Caliburn.Micro's phone FrameAdapter: the INavigationService over the root frame.
// When the frame has shown a page, the page's view model is found (or taken from the page when it is
// shown again), the query string is set on its properties of the same names, the view is bound and
// the view model activated; the page left is deactivated, and closed when the user goes back.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace Caliburn.Micro
{
    /// <summary>
    /// Navigation service over a PhoneApplicationFrame.
    /// </summary>
    public class FrameAdapter : INavigationService
    {
        private readonly PhoneApplicationFrame _frame;
        private readonly bool _treatViewAsLoaded;

        /// <summary>
        /// Joins the frame; with treatViewAsLoaded a page's view model gets OnViewLoaded as soon as
        /// the page is bound.
        /// </summary>
        public FrameAdapter(PhoneApplicationFrame frame, bool treatViewAsLoaded = false)
        {
            _frame = frame;
            _treatViewAsLoaded = treatViewAsLoaded;
            _frame.Navigating += (sender, e) => OnNavigating(e);
            _frame.Navigated += (sender, e) => OnNavigated(e.Uri);
        }

        public Uri CurrentSource
        {
            get { return _frame.CurrentSource; }
        }

        public bool CanGoBack
        {
            get { return _frame.CanGoBack; }
        }

        public bool Navigate(Uri source)
        {
            return _frame.Navigate(source);
        }

        public void GoBack()
        {
            _frame.GoBack();
        }

        /// <summary>
        /// Deactivates the view model of the page being left; going back closes it.
        /// </summary>
        protected virtual void OnNavigating(NavigatingCancelEventArgs e)
        {
            var view = _frame.Content as FrameworkElement;
            if (view == null)
            {
                return;
            }
            View.Observe(ScreenExtensions.TryDeactivateAsync(view.DataContext, e.NavigationMode == NavigationMode.Back));
        }

        /// <summary>
        /// Joins the page just shown to its view model.
        /// </summary>
        protected virtual void OnNavigated(Uri uri)
        {
            var view = _frame.Content as FrameworkElement;
            if (view == null || uri != null && uri.IsAbsoluteUri)
            {
                return;
            }
            var viewModel = ViewModelLocator.LocateForView(view);
            if (viewModel == null)
            {
                return;
            }
            if (_treatViewAsLoaded)
            {
                View.ShowLoaded(view);
            }
            TryInjectQueryString(viewModel, uri);
            ViewModelBinder.Bind(viewModel, view, null);
            View.Observe(ScreenExtensions.TryActivateAsync(viewModel));
            View.ShowLoaded(view);
        }

        /// <summary>
        /// Sets each query-string parameter on the view model's property of the same name.
        /// </summary>
        protected virtual void TryInjectQueryString(object viewModel, Uri uri)
        {
            if (uri == null)
            {
                return;
            }
            var text = uri.OriginalString;
            var start = text.IndexOf('?');
            if (start < 0)
            {
                return;
            }
            foreach (var pair in text.Substring(start + 1).Split('&'))
            {
                var equals = pair.IndexOf('=');
                if (equals <= 0)
                {
                    continue;
                }
                var name = Uri.UnescapeDataString(pair.Substring(0, equals));
                var value = Uri.UnescapeDataString(pair.Substring(equals + 1));
                var property = viewModel.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null || !property.CanWrite)
                {
                    continue;
                }
                property.SetValue(viewModel, Binder.ConvertTo(value, property.PropertyType));
            }
        }
    }
}
