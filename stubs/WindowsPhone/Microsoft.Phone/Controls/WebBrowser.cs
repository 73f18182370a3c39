// Stand-in for the Windows Phone 8 SDK's Microsoft.Phone.Controls.WebBrowser and NavigatingEventArgs:
// Navigate raises Navigating (a handler may cancel), fetches the address without following redirects
// and reports each redirect's Location through Navigating again, then raises Navigated and
// LoadCompleted; all events come on the UI thread. Nothing is rendered. A page that cannot be
// fetched still raises Navigated and LoadCompleted (the browser shows its error page).
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// A worker thread walks the redirects, waiting on the UI thread for each Navigating. A cancel
    /// ends the walk with no Navigated or LoadCompleted, and after 21 addresses those two events
    /// report the last one reached.
    /// </summary>
    public class NavigatingEventArgs : System.ComponentModel.CancelEventArgs
    {
        public NavigatingEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }
    }

    public sealed class WebBrowser : Control
    {
        private const int MaxRedirects = 20;

        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });

        /// <summary>
        /// Setting Source only stores the address here, unlike the phone's control, which navigates
        /// to it.
        /// </summary>
        public Uri Source { get; set; }

        public event EventHandler<NavigatingEventArgs> Navigating;
        public event EventHandler<NavigationEventArgs> Navigated;
        public event LoadCompletedEventHandler LoadCompleted;

        public void Navigate(Uri uri)
        {
            Source = uri;
            Task.Run(() => Browse(uri));
        }

        /// <summary>
        /// Does nothing here, unlike the phone's control, which loads the HTML and raises its
        /// navigation events.
        /// </summary>
        public void NavigateToString(string html)
        {
        }

        private void Browse(Uri uri)
        {
            for (var redirects = 0; redirects <= MaxRedirects; redirects++)
            {
                if (OnUi(() => RaiseNavigating(uri)))
                {
                    return;
                }
                Source = uri;
                if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                {
                    break;
                }
                Uri location;
                try
                {
                    using (var response = Client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead).Result)
                    {
                        var code = (int)response.StatusCode;
                        location = code >= 300 && code < 400 ? response.Headers.Location : null;
                    }
                }
                catch (Exception)
                {
                    break;
                }
                if (location == null)
                {
                    break;
                }
                uri = location.IsAbsoluteUri ? location : new Uri(uri, location);
            }
            var loaded = uri;
            OnUi(() =>
            {
                var navigated = Navigated;
                if (navigated != null)
                {
                    navigated(this, new NavigationEventArgs(null, loaded));
                }
                var completed = LoadCompleted;
                if (completed != null)
                {
                    completed(this, new NavigationEventArgs(null, loaded));
                }
                return false;
            });
        }

        private bool RaiseNavigating(Uri uri)
        {
            var args = new NavigatingEventArgs(uri);
            var handler = Navigating;
            if (handler != null)
            {
                handler(this, args);
            }
            return args.Cancel;
        }

        /// <summary>
        /// Runs the call on the UI thread and waits for its answer.
        /// </summary>
        private bool OnUi(Func<bool> call)
        {
            if (Dispatcher.CheckAccess())
            {
                return call();
            }
            var result = false;
            var done = new ManualResetEventSlim();
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    result = call();
                }
                finally
                {
                    done.Set();
                }
            }));
            done.Wait();
            return result;
        }
    }
}
