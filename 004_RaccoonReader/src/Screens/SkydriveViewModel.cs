/*
 * Lets the user sign in to SkyDrive through an OAuth token flow in an embedded browser, browse
 * folders and download supported book files into the book library. Sign-in points the view's
 * browser at the authorize URI and catches the redirect to read the access token from the URI
 * fragment, and that token goes on the query of every later API request. The user record, the root
 * listing and folder listings all come back through one completion handler, which tells them apart
 * by the Results value passed as user state. A stack of name and id pairs records the folders
 * opened, so going back re-requests the parent listing. IsEnabled and the progress flags are
 * shared by browsing and downloading, and the Can* properties are re-notified after they change.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Json;
using Caliburn.Micro;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Phone;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using RaccoonCore.Events;
using RaccoonCore.Infrastructure;
using RaccoonCore.Settings;
using RaccoonReader.Localization;
using RaccoonReader.Services;

using SkyDrive;

using RaccoonReader.Properties;

namespace RaccoonReader.Screens
{
    /// <summary>
    /// App bar button text is set in code by UpdateAppBarButtons, both when the view loads and on
    /// each NeedStringChangeEvent.
    /// </summary>
    public class SkydriveViewModel : LocalizableScreen, IHandle<NeedStringChangeEvent>
    {
        private readonly IAppSettings _appSettings;
        private readonly IBookService _bookService;

        public SkydriveViewModel(IAppSettings appSettings, IBookService bookService)
        {
            _appSettings = appSettings;
            _bookService = bookService;

            _metadata = new ObservableCollection<SkyDriveItem>();
            // Each entry is a two-element array: [0] is the folder name shown as FolderName and
            // [1] is the folder id used to build the listing path. The root is never pushed, so an
            // empty stack means the root is shown.
            _folderStack = new Stack<String[]>();

            IsEnabled = true;
        }

        #region First OAuth

        private string ClientId
        {
            get { return "YOUR_LIVE_CLIENT_ID"; }
        }

        /// <summary>
        /// FolderName equals this value while the root listing is shown, and CanGoBack relies on
        /// that.
        /// </summary>
        private const string RootDir = "/";
        /// <summary>
        /// Prefix under which CanDownload looks a file up in the library.
        /// </summary>
        private const string Directory = @"Books/";

        private readonly string[] _scopes = new string[] { "wl.basic", "wl.skydrive" };
        private const string OAuthAuthorizeUri = "https://oauth.live.com/authorize";
        private const string ApiServiceUri = "https://apis.live.net/v5.0/";
        /// <summary>
        /// The authorize request sends this as redirect_uri, and a navigation that starts with it
        /// marks the end of sign-in.
        /// </summary>
        private const string RedirectUri = "https://oauth.live.com/desktop";

        private SkydriveView _view;

        /// <summary>
        /// Set from the redirect fragment and appended to every API request by BuildMetadataUri.
        /// </summary>
        private String _accessToken;

        private bool _indeterminate;
        private bool _progressVisible;
        private SkyDriveItem _selectedItem;
        private bool _isEnabled = true;

        public bool Indeterminate
        {
            get { return _indeterminate; }
            set
            {
                _indeterminate = value;
                NotifyOfPropertyChange(() => Indeterminate);
            }
        }

        public bool ProgressVisible
        {
            get
            {
                return _progressVisible;
            }
            set
            {
                _progressVisible = value;
                NotifyOfPropertyChange(() => ProgressVisible);
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                NotifyOfPropertyChange(() => IsEnabled);
            }
        }

        public string FolderName
        {
            get { return _folderName; }
            set
            {
                _folderName = value;
                NotifyOfPropertyChange(() => FolderName);
                // CanGoBack depends on FolderName, so a new folder name also refreshes the back
                // button.
                NotifyOfPropertyChange(() => CanGoBack);
            }
        }

        public SkyDriveItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                NotifyOfPropertyChange(() => SelectedItem);
                NotifyOfPropertyChange(() => CanDownload);
                // Selecting an item also navigates. A folder selection starts loading its
                // contents, while a file selection only refreshes CanDownload.
                BrowseFolder(value);
            }
        }

        private void BrowseFolder(SkyDriveItem metaData)
        {
            if (metaData == null) return;
            // File selections and taps made while offline do nothing here.
            if (metaData.Is_Dir && NetworkInterface.GetIsNetworkAvailable())
            {
                SetProgressState(true);
                WebClient client = new WebClient();
                client.OpenReadCompleted += OnClientOpenReadComplete;
                // For a folder with id abc, the request path is abc/files.
                Uri uri = BuildMetadataUri(metaData.Id + "/files");
                client.OpenReadAsync(uri, Results.Folder);
                // The folder is pushed before the response arrives, so the stack and title move to
                // the new folder even if the request later fails.
                _folderStack.Push(new[] { metaData.Name, metaData.Id });
                FolderName = metaData.Name;
                _folderWebDavName = metaData.Link;
            }
        }

        #endregion

        #region Screen implementation

        private readonly ObservableCollection<SkyDriveItem> _metadata;

        private string _folderName = RootDir;
        private string _folderWebDavName = RootDir;

        public ImageBrush PanoramaBackground
        {
            get
            {
                // The path is relative to the view. The setting picks one of two images, and a new
                // brush is built on each read.
                String imageUri = _appSettings.IsRaccoonBackground ? "../Icons/OnePageBackground.jpg" : "../Icons/panoramaBackgroundBlue.jpg";
                return new ImageBrush
                {
                    ImageSource = new BitmapImage(new Uri(imageUri, UriKind.Relative)),
                    Stretch = Stretch.None
                };
            }
        }

        public ObservableCollection<SkyDriveItem> MetaData
        {
            get { return _metadata; }
        }

        public bool TokenUnavailable()
        {
            var skyDriveUserLogin = _appSettings.SkyDriveUserLogin;
            // Sign-in is needed only when there is no login record, or when its name and password
            // are both empty. In that case OnViewLoaded starts sign-in.
            return skyDriveUserLogin == null || (String.IsNullOrEmpty(skyDriveUserLogin.UserName) && String.IsNullOrEmpty(skyDriveUserLogin.Password));
        }

        protected override void OnViewAttached(object view, object context)
        {
            DisplayName = "skydrive";
            base.OnViewAttached(view, context);
        }

        protected override void OnViewLoaded(object view)
        {
            // _view must be set before UpdateAppBarButtons and Login run, because both do nothing
            // without it.
            _view = (SkydriveView)view;

            base.OnViewLoaded(view);

            UpdateAppBarButtons();

            if (TokenUnavailable())
            {
                Login(); 
            }

            // Without a network, CanLogin, CanGoBack and CanDownload all report false, since each
            // requires IsEnabled.
            IsEnabled = NetworkInterface.GetIsNetworkAvailable();
            NotifyButtons();
        }

        private void SetProgressState(Boolean state)
        {
            Indeterminate = state; ProgressVisible = state;
        }

        protected override async Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            await base.OnActivatedAsync(cancellationToken);
            // Raised on each activation so that the binding picks up the current background
            // setting.
            NotifyOfPropertyChange(() => PanoramaBackground);
        }

        public void Login()
        {
            // The listing is cleared even when offline; only resetting the stack and title and
            // starting sign-in need a network.
            DispatcherHelper.SafeDispatch(() => _metadata.Clear());
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                // A new sign-in lists the root again.
                _folderStack.Clear();
                FolderName = RootDir;
                LaunchOAuthFlow();
            }
        }

        private const string User = "me";
        private const string SkydriveRoot = "me/skydrive/files";

        private void LaunchOAuthFlow()
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                MessageBox.Show(AppResources.Message_ErrorConnectingSkyDrive);
                return;
            }

            if (_view != null)
            {
                _view.loadingGrid.Visibility = Visibility.Visible;
                // Navigating catches the redirect, while Navigated only swaps the loading grid for
                // the browser.
                _view.authorizationBrowser.Navigating += OnAuthorizationBrowserNavigating;
                _view.authorizationBrowser.Navigated += OnAuthorizationBrowserNavigated;
                _view.authorizationBrowser.Navigate(BuildOAuthUri(_scopes));
            }
        }

        private void OnAuthorizationBrowserNavigated(object sender, NavigationEventArgs e)
        {
            // The handler removes itself, so only the first page that loads swaps the loading grid
            // for the browser.
            _view.authorizationBrowser.Navigated -= OnAuthorizationBrowserNavigated;
            _view.loadingGrid.Visibility = Visibility.Collapsed;
            _view.authorizationBrowser.Visibility = Visibility.Visible;
        }

        private void OnAuthorizationBrowserNavigating(object sender, NavigatingEventArgs e)
        {
            Uri navigationUri = e.Uri;

            // Pages inside the sign-in flow load normally; only the redirect is intercepted.
            if (navigationUri != null && navigationUri.AbsoluteUri.StartsWith(RedirectUri))
            {
                Dictionary<string, string> fragments = ProcessFragments(navigationUri.Fragment);
                // If the fragment has no access_token, TryGetValue leaves _accessToken null and
                // the flow ends without loading data.
                bool hasToken = fragments.TryGetValue("access_token", out _accessToken);
                // Cancelling stops the browser from loading the redirect page itself.
                e.Cancel = true;
                CompleteOAuthFlow(hasToken);
            }
        }

        private void CompleteOAuthFlow(bool success)
        {
            // Both handlers are removed so that a later LaunchOAuthFlow does not attach them
            // twice. Removing a handler that is not attached has no effect.
            _view.authorizationBrowser.Navigated -= OnAuthorizationBrowserNavigated;
            _view.authorizationBrowser.Navigating -= OnAuthorizationBrowserNavigating;
            // Blanks the browser so the old sign-in page is not still there when the browser is
            // shown again.
            _view.authorizationBrowser.NavigateToString(String.Empty);
            _view.authorizationBrowser.Visibility = Visibility.Collapsed;

            if (success)
            {
                GetUserData();
            }
        }
        private void GetUserData()
        {
            SetProgressState(true);
            _view.loadingGrid.Visibility = Visibility.Visible;
            WebClient client = new WebClient();
            client.OpenReadCompleted += OnClientOpenReadComplete;
            // Results.User tells OnClientOpenReadComplete to parse a UserInfo and then request the
            // root listing.
            client.OpenReadAsync(BuildMetadataUri(User), Results.User);
        }

        private Uri BuildMetadataUri(string path)
        {
            UriBuilder userMetadataUriBuilder = new UriBuilder(OutsideAddress.Map(ApiServiceUri));
            // The path is appended to whatever path the mapped base carries, and the query is
            // replaced by the token alone. For example, path me gives the base path followed by
            // me, with access_token as the only query pair.
            userMetadataUriBuilder.Path += path;
            userMetadataUriBuilder.Query = "access_token=" + HttpUtility.UrlEncode(_accessToken);
            return userMetadataUriBuilder.Uri;
        }

        #region Metadata

        /// <summary>
        /// Handles user, root and folder requests. A successful user response chains into the root
        /// listing request, so sign-in ends on the root.
        /// </summary>
        private void OnClientOpenReadComplete(Object sender, OpenReadCompletedEventArgs e)
        {
            // A failed request has no result to read; the loading state ends as on a failed
            // download.
            if (e.Error != null)
            {
                SetProgressState(false);
                _view.loadingGrid.Visibility = Visibility.Collapsed;
                return;
            }
            if (e.UserState.Equals(Results.User))
            {
                DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(UserInfo));
                UserInfo userInfo = (UserInfo)jsonSerializer.ReadObject(e.Result);
                GetUserDataComplete(userInfo);
                WebClient client = new WebClient();
                client.OpenReadCompleted += OnClientOpenReadComplete;
                client.OpenReadAsync(BuildMetadataUri(SkydriveRoot), Results.Folder);
            }
            else if (e.UserState.Equals(Results.Folder))
            {
                DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(SkydriveItemsCollection));
                SkydriveItemsCollection skydriveItemsCollectionList = (SkydriveItemsCollection)jsonSerializer.ReadObject(e.Result);
                // Old entries are cleared only once a listing has arrived, so a failed request
                // leaves the previous listing on screen.
                DispatcherHelper.SafeDispatch(() => _metadata.Clear());
                GetMetadataComplete(skydriveItemsCollectionList);
            }
        }

        private void GetMetadataComplete(SkydriveItemsCollection skydriveItemsCollectionList)
        {
            // LINQ ordering is stable, so sorting by name and then by Is_Dir descending puts
            // folders first, with each group still in name order.
            foreach (var f in skydriveItemsCollectionList.data.OrderBy(f => f.Name).OrderByDescending(f => f.Is_Dir))
            {
                if (f.Is_Dir)
                {
                    DispatcherHelper.SafeDispatch(() => _metadata.Add(f));
                }
                else
                {
                    String name = f.Name;
                    String nameLower = name.ToLower();
                    // Matching is done on the lowercased name. For example, Tale.FB2, tale.fb2.zip
                    // and a.epub pass, while a+b.epub and notes.doc are skipped.
                    if (nameLower.EndsWith(".txt") || nameLower.EndsWith("fb2.zip") || nameLower.EndsWith(".fb2") || (nameLower.EndsWith(".epub") && !nameLower.Contains("+")))
                    {
                        DispatcherHelper.SafeDispatch(() => _metadata.Add(f));
                    }
                }
            }
            // Ends the progress state started by BrowseFolder, GoBack or GetUserData.
            SetProgressState(false);
        }

        private void GetUserDataComplete(UserInfo info)
        {
            String.Format("First Name: {0}\nLast Name: {1}\nLink: {2}\n", info.FirstName, info.LastName, info.Link);
            // Hides the loading grid shown by GetUserData; the caller then requests the root
            // listing.
            _view.loadingGrid.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region AuthHelpers

        private Dictionary<string, string> ProcessFragments(string fragment)
        {
            // Uri.Fragment includes the leading #, so it is stripped before splitting.
            if (fragment.Length > 0 && fragment[0] == '#')
            {
                fragment = fragment.Substring(1);
            }

            string[] fragmentParameters = fragment.Split('&');

            // Parts that do not split into exactly two pieces, such as a bare key or a value
            // containing =, are dropped, and a repeated key makes ToDictionary throw. For example,
            // #access_token=a%2Bb&expires_in=3600 gives access_token a+b and expires_in 3600.
            return fragmentParameters
                .Select(fragmentParam => fragmentParam.Split('='))
                .Where(keyValue => (keyValue.Length == 2))
                .ToDictionary(
                    keyValue => keyValue[0],
                    keyValue => HttpUtility.UrlDecode(keyValue[1]));
        }

        private Uri BuildOAuthUri(String[] scopes)
        {
            // The sign-in page locale follows the app's culture setting.
            string culture = _appSettings.UsedCulture.Name;

            var oauthParameters = new List<string>
                                      {
                                          "client_id=" + HttpUtility.UrlEncode(ClientId),
                                          "scope=" + HttpUtility.UrlEncode(String.Join(" ", scopes)),
                                          "response_type=" + HttpUtility.UrlEncode("token"),
                                          "display=" + HttpUtility.UrlEncode("touch"),
                                          "redirect_uri=" + HttpUtility.UrlEncode(RedirectUri),
                                          "locale=" + HttpUtility.UrlEncode(culture)
                                      };

            // The query joins the encoded pairs with &, and the scopes are joined with spaces
            // before encoding.
            var oauthUriBuilder = new UriBuilder(OutsideAddress.Map(OAuthAuthorizeUri))
            {
                Query = String.Join("&", oauthParameters.ToArray())
            };

            return oauthUriBuilder.Uri;
        }

        #endregion

        public bool CanLogin
        {
            get
            {
                return IsEnabled && NetworkInterface.GetIsNetworkAvailable();
            }
        }

        #endregion

        private readonly Stack<String[]> _folderStack;

        public bool CanGoBack
        {
            get { return FolderName != RootDir && IsEnabled; }
        }

        /// <summary>
        /// With stack [A, B], this pops B, lists A by its id and sets the title to A. With stack
        /// [A], it pops A, lists the root and sets FolderName back to RootDir.
        /// </summary>
        public void GoBack()
        {
            if (!NetworkInterface.GetIsNetworkAvailable()) return;
            
            SetProgressState(true);
            _folderStack.Pop();
            var folder = _folderStack.Count == 0 ? null : _folderStack.Peek();
            var root = folder == null ? SkydriveRoot : folder[1] + "/files";
            WebClient client = new WebClient();
            client.OpenReadCompleted += OnClientOpenReadComplete;
            Uri uri = BuildMetadataUri(root);
            client.OpenReadAsync(uri, Results.Folder);
            FolderName = folder == null
                             ? RootDir
                             : folder[0];
        }

        public bool CanDownload
        {
            get
            {
                // Only a file that is not already in the library under Books/, while the limit is
                // not reached and no download is running.
                return SelectedItem != null && !SelectedItem.Is_Dir && !_bookService.BookExists(Directory + SelectedItem.Name) && !_bookService.LimitExceeds && IsEnabled;
            }
        }

        public void Download()
        {
            if (!NetworkInterface.GetIsNetworkAvailable()) return;
            DownloadFile(SelectedItem);
        }

        public void DownloadFile(SkyDriveItem file)
        {
            SetProgressState(true);
            // Disabling blocks back navigation, login and a second download until the callback
            // runs, and both branches re-enable them.
            IsEnabled = false;
            NotifyButtons();

            WebClient client = new WebClient();
            client.OpenReadCompleted += (s,e) =>
            {
                if (e.Error == null)
                {
                    // The whole response is held in memory; a network stream has no Length.
                    var bookStream = new System.IO.MemoryStream();
                    e.Result.CopyTo(bookStream);
                    e.Result.Dispose();
                    byte[] bookData = bookStream.ToArray();

                    // CanDownload looks this file up as Books/ plus the same name.
                    _bookService.SaveBook(bookData, file.Name);

                    SetProgressState(false);
                    IsEnabled = true;
                    NotifyButtons();
                    // The limit is checked after the save, so the message appears after the
                    // download that reached it.
                    if (_bookService.LimitExceeds)
                    {
                        MessageBox.Show(AppResources.DropBoxView_BookLimitIsReached);
                        return;
                    }
                }
                else
                {
                    SetProgressState(false);
                    IsEnabled = true;
                    NotifyButtons();
                    MessageBox.Show(AppResources.DropBoxView_ErrorDuringDownloading);
                }
            };
            // Content is fetched by item id with the same token query. No user state is passed,
            // because this client has its own handler.
            Uri uri = BuildMetadataUri(file.Id + "/content");
            client.OpenReadAsync(uri);
        }

        public void GetRootInfo(String currentDir)
        {
            SetProgressState(true);
            _metadata.Clear();
        }

        /// <summary>
        /// Called wherever IsEnabled changes, since all three guards read it.
        /// </summary>
        private void NotifyButtons()
        {
            NotifyOfPropertyChange(() => CanDownload);
            NotifyOfPropertyChange(() => CanLogin);
            NotifyOfPropertyChange(() => CanGoBack);
        }

        #region Localization

        private void UpdateAppBarButtons()
        {
            if (_view == null) return;

            PhoneApplicationPage page = _view;

            if (page == null) return;

            // Expects the app bar to hold at least three buttons, in back, download and settings
            // order. A button of another type is left unchanged.
            var backItem = page.ApplicationBar.Buttons[0] as AppBarButton;
            if (backItem != null)
                backItem.Text = AppResources.StoragesView_Back;

            var downloadItem = page.ApplicationBar.Buttons[1] as AppBarButton;
            if (downloadItem != null)
                downloadItem.Text = AppResources.StoragesView_Download;

            var settingsItem = page.ApplicationBar.Buttons[2] as AppBarButton;
            if (settingsItem != null)
                settingsItem.Text = AppResources.MainPageItem_Settings;
        }

        #endregion

        public Task HandleAsync(NeedStringChangeEvent message, CancellationToken cancellationToken)
        {
            UpdateAppBarButtons();
            return Task.CompletedTask;
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Leaving during sign-in ends the flow, which removes the browser handlers and hides
            // the browser before the screen deactivates.
            if (_view.authorizationBrowser.Visibility == Visibility.Visible)
            {
                CompleteOAuthFlow(false);
            }
            await base.OnDeactivateAsync(close, cancellationToken);
        }
    }
}
