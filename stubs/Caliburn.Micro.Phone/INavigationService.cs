// Stand-in for Caliburn.Micro's phone navigation (INavigationService, NavigationExtensions.UriFor,
// UriBuilder<T>): a view model type and its parameters become the address of its page with a query
// string, e.g. /Screens/PageBookView.xaml?FileName=book.fb2, which the frame navigates to.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Caliburn.Micro
{
    /// <summary>
    /// Navigates the phone's frame between pages.
    /// </summary>
    public interface INavigationService
    {
        /// <summary>
        /// The address of the page shown now.
        /// </summary>
        Uri CurrentSource { get; }

        /// <summary>
        /// True when there is a page to go back to.
        /// </summary>
        bool CanGoBack { get; }

        /// <summary>
        /// Shows the page at the address.
        /// </summary>
        bool Navigate(Uri source);

        /// <summary>
        /// Returns to the previous page.
        /// </summary>
        void GoBack();
    }

    /// <summary>
    /// Navigation by view model type.
    /// </summary>
    public static class NavigationExtensions
    {
        /// <summary>
        /// Starts the address of the page of the view model type.
        /// </summary>
        public static UriBuilder<TViewModel> UriFor<TViewModel>(this INavigationService navigationService)
        {
            return new UriBuilder<TViewModel>().AttachTo(navigationService);
        }
    }

    /// <summary>
    /// Builds the address of a view model's page with its parameters.
    /// </summary>
    public class UriBuilder<TViewModel>
    {
        private readonly List<KeyValuePair<string, string>> _queryString = new List<KeyValuePair<string, string>>();
        private INavigationService _navigationService;

        /// <summary>
        /// Adds a parameter that navigation sets on the view model property of the same name.
        /// </summary>
        public UriBuilder<TViewModel> WithParam<TValue>(Expression<Func<TViewModel, TValue>> property, TValue value)
        {
            if (value != null)
            {
                var body = property.Body is UnaryExpression ? ((UnaryExpression)property.Body).Operand : property.Body;
                var name = ((MemberExpression)body).Member.Name;
                _queryString.RemoveAll(x => x.Key == name);
                _queryString.Add(new KeyValuePair<string, string>(name, value.ToString()));
            }
            return this;
        }

        public UriBuilder<TViewModel> AttachTo(INavigationService navigationService)
        {
            _navigationService = navigationService;
            return this;
        }

        /// <summary>
        /// Navigates to the built address.
        /// </summary>
        public void Navigate()
        {
            var uri = BuildUri();
            if (_navigationService == null)
            {
                throw new InvalidOperationException("Cannot navigate without attaching an INavigationService.");
            }
            _navigationService.Navigate(uri);
        }

        /// <summary>
        /// The address: the view's path in the app and the query string.
        /// </summary>
        public Uri BuildUri()
        {
            var viewType = ViewLocator.LocateTypeForModelType(typeof(TViewModel), null, null);
            if (viewType == null)
            {
                throw new InvalidOperationException("No view was found for " + typeof(TViewModel).FullName + ".");
            }
            var packUri = ViewLocator.DeterminePackUriFromType(typeof(TViewModel), viewType);
            var query = _queryString.Count == 0
                ? string.Empty
                : "?" + string.Join("&", _queryString.Select(x => x.Key + "=" + Uri.EscapeDataString(x.Value)));
            return new Uri(packUri + query, UriKind.Relative);
        }
    }
}
