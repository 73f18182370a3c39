/*
 * Lets the user browse a Dropbox account folder by folder and download supported book files into
 * the library. GetRootInfo asks the shared DropNet client for a folder's metadata and fills
 * MetaData with subfolders first, then files with supported extensions. Selecting a folder lists
 * it and pushes the current FolderName onto _folderStack, and GoBack pops it. When no stored token
 * exists, Login shows a dialog and restarts at the root. Download hands the selected file's bytes
 * to the book service, while IsEnabled and the progress flags lock the buttons during the
 * transfer.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using System.Threading;
using System.Threading.Tasks;
using DropNet;
using DropNet.Models;
using Microsoft.Phone.Controls;
using RaccoonCore.Events;
using RaccoonCore.Infrastructure;
using RaccoonCore.Settings;
using RaccoonReader.Localization;
using RaccoonReader.Properties;
using RaccoonReader.Services;

namespace RaccoonReader.Screens
{
    public class DropboxViewModel : LocalizableScreen, IHandle<NeedStringChangeEvent>
    {
        #region Fields
        /// <summary>
        /// FolderName starts here, and CanGoBack is false while it equals this value.
        /// </summary>
        private const string RootDir = "/";

        /// <summary>
        /// Prefix used in CanDownload to build the name passed to BookExists.
        /// </summary>
        private const string Directory = @"Books/";

        private readonly IDropboxService _dropboxService;
        private readonly IAppSettings _appSettings;
        private readonly IBookService _bookService;

        /// <summary>
        /// Bound list of the current folder's entries; GetRootInfo clears and refills it.
        /// </summary>
        private readonly ObservableCollection<MetaData> _metadata;
        private bool _indeterminate;
        private bool _progressVisible;
        private bool _isEnabled = true;
        private string _folderName = RootDir;
        private MetaData _selectedItem;

        /// <summary>
        /// Folders visited before the current one; the top entry is the one GoBack returns to.
        /// </summary>
        private readonly Stack<string> _folderStack;
        /// <summary>
        /// Kept from OnViewLoaded so UpdateAppBarButtons can reach the page's application bar
        /// later, including on string-change events.
        /// </summary>
        private object _view;

        #endregion /Fields

        #region Constructor
        public DropboxViewModel(IDropboxService dropboxService, IAppSettings appSettings, IBookService bookService)
        {
            _dropboxService = dropboxService;
            _appSettings = appSettings;
            _bookService = bookService;
            _metadata = new ObservableCollection<MetaData>();
            _folderStack = new Stack<string>();
            IsEnabled = true;
        }
        #endregion /Constructor

        #region Properties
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
            get { return _progressVisible; }
            set
            {
                _progressVisible = value;
                NotifyOfPropertyChange(() => ProgressVisible);
            }
        }

        /// <summary>
        /// Besides this flag, CanLogin is refreshed because it mirrors it; CanGoBack and
        /// CanDownload are refreshed through NotifyButtons.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                NotifyOfPropertyChange(() => IsEnabled);
                NotifyOfPropertyChange(() => CanLogin);
            }
        }

        public string FolderName
        {
            get { return _folderName; }
            set
            {
                _folderName = value;
                NotifyOfPropertyChange(() => FolderName);
                // CanGoBack depends on FolderName, so its change is raised too.
                NotifyOfPropertyChange(() => CanGoBack);
            }
        }

        public MetaData SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                NotifyOfPropertyChange(() => SelectedItem);
                NotifyOfPropertyChange(() => CanDownload);
                // Besides choosing a download target, selecting a folder entry navigates into it.
                BrowseFolder(value);
            }
        }

        private void BrowseFolder(MetaData metaData)
        {
            if (metaData == null)
            {
                return;
            }
            bool isNetworkAvailable = NetworkInterface.GetIsNetworkAvailable();
            // Files and taps made while offline fall through without any action.
            if (metaData.Is_Dir && isNetworkAvailable)
            {
                GetRootInfo(metaData.Path);
                // The current name is pushed before being replaced, so the stack holds the parent:
                // at "/", selecting "/Books" pushes "/" and sets FolderName to "/Books", and
                // GoBack later pops "/".
                _folderStack.Push(FolderName);
                FolderName = metaData.Path;
            }
        }

        public ObservableCollection<MetaData> MetaData
        {
            get { return _metadata; }
        }
        #endregion /Properties

        #region Methods
        public bool TokenUnavailable()
        {
            UserLogin userLogin = _appSettings.DropboxUserLogin;
            // The token counts as missing when there is no stored login or both Secret and Token
            // are empty; if either one is set it counts as available.
            return userLogin == null
                    || (String.IsNullOrEmpty(userLogin.Secret) && String.IsNullOrEmpty(userLogin.Token));
        }

        protected override void OnViewAttached(object view, object context)
        {
            DisplayName = "dropbox";
            base.OnViewAttached(view, context);
        }

        protected override void OnViewLoaded(object view)
        {
            _view = view;
            base.OnViewLoaded(view);
            UpdateAppBarButtons();
            if (TokenUnavailable())
            {
                // Coroutine runs the IResult sequence from Login, resuming after the dialog
                // closes.
                Coroutine.BeginExecute(Login().GetEnumerator());
            }
        }

        private void SetProgressState(bool state)
        {
            Indeterminate = state;
            ProgressVisible = state;
        }

        public ImageBrush PanoramaBackground
        {
            get
            {
                // A new brush is built on every read; OnActivatedAsync raises its change so a
                // changed background setting shows on return to the page.
                String url = _appSettings.IsRaccoonBackground
                                 ? "../Icons/OnePageBackground.jpg"
                                 : "../Icons/panoramaBackgroundBlue.jpg";

                return new ImageBrush
                                   {
                                       ImageSource = new BitmapImage(new Uri(url, UriKind.Relative)),
                                       Stretch = Stretch.None
                                   };
            }
        }

        protected override async Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            await base.OnActivatedAsync(cancellationToken);

            if (!TokenUnavailable())
            {
                // Re-lists the current folder on each activation when a token exists; the login
                // path lists the root itself.
                GetRootInfo(_folderName);
            }

            NotifyOfPropertyChange(() => PanoramaBackground);
        }

        public IEnumerable<IResult> Login()
        {
            var dialog = new ShowDialog<DropboxDialogViewModel>();
            yield return dialog;
            // Read after the yield, once the dialog has closed.
            var result = dialog.Dialog.Result;

            bool isNetworkAvailable = NetworkInterface.GetIsNetworkAvailable();
            // Only a non-null result with network available resets navigation to the root; a null
            // result or no network leaves the folder and stack as they were.
            if (result != null && isNetworkAvailable)
            {
                _folderStack.Clear();
                FolderName = RootDir;
                GetRootInfo(RootDir);
            }
        }

        public bool CanLogin
        {
            get { return IsEnabled; }
        }

        public bool CanGoBack
        {
            // GoBack is offered only away from the root and while no download is running.
            get { return FolderName != RootDir && IsEnabled; }
        }

        public void GoBack()
        {
            bool isNetworkAvailable = NetworkInterface.GetIsNetworkAvailable();
            if (isNetworkAvailable)
            {
                // The parent's listing is requested before FolderName changes to it.
                string lastDir = _folderStack.Pop();
                GetRootInfo(lastDir);
                FolderName = lastDir;
            }
        }

        public bool CanDownload
        {
            get
            {
                // A file counts as already downloaded when a book exists under the "Books/" prefix
                // plus the file name. The file must also not be a folder, the library limit must
                // not be reached, and no operation may be running.
                return SelectedItem != null && !SelectedItem.Is_Dir
                       && !_bookService.BookExists(Directory + SelectedItem.Name) && !_bookService.LimitExceeds
                       && IsEnabled;
            }
        }

        public void Download()
        {
            bool isNetworkAvailable = NetworkInterface.GetIsNetworkAvailable();
            // With no network the download does nothing and shows no message.
            if (isNetworkAvailable)
            {
                DownloadFile(SelectedItem);
            }
        }

        public void DownloadFile(MetaData file)
        {
            SetProgressState(true);
            // Buttons stay disabled until one of the two callbacks below restores them.
            IsEnabled = false;
            NotifyButtons();

            var client = (DropNetClient)_dropboxService.GlobalClient;
            client.GetFileAsync(file.Path, response =>
                                               {
                                                   byte[] inBytes = response.RawBytes;
                                                   // The bytes are saved under the file name alone,
                                                   // without the folder path.
                                                   _bookService.SaveBook(inBytes, file.Name);
                                                   SetProgressState(false);
                                                   IsEnabled = true;
                                                   NotifyButtons();
                                                   // Checked after saving, so the message appears with
                                                   // the download that reaches the limit.
                                                   if (_bookService.LimitExceeds)
                                                   {
                                                       MessageBox.Show(AppResources.DropBoxView_BookLimitIsReached);
                                                   }
                                               },
                                               error =>
                                               {
                                                   SetProgressState(false);
                                                   IsEnabled = true;
                                                   NotifyButtons();
                                                   MessageBox.Show(AppResources.DropBoxView_ErrorDuringDownloading);
                                               });
        }

        /// <summary>
        /// All three read IsEnabled, and CanDownload also reads book state that SaveBook changes,
        /// so each is raised after a download starts or ends.
        /// </summary>
        private void NotifyButtons()
        {
            NotifyOfPropertyChange(() => CanDownload);
            NotifyOfPropertyChange(() => CanLogin);
            NotifyOfPropertyChange(() => CanGoBack);
        }

        public void GetRootInfo(string currentDir)
        {
            SetProgressState(true);
            // The list is cleared before the request is sent, so it stays empty while the request
            // runs. If the request fails, the list stays empty and only the progress indicator is
            // reset. A response replaces the list, so overlapping requests do not add up.
            _metadata.Clear();
            var client = (DropNetClient)_dropboxService.GlobalClient;
            client.GetMetaDataAsync(currentDir,
                                    response =>
                                    {
                                        _metadata.Clear();
                                        // OrderByDescending is stable, so folders come first and
                                        // each group keeps the name order: "b.fb2", "Z dir",
                                        // "a.txt", "A dir" become "A dir", "Z dir", "a.txt",
                                        // "b.fb2".
                                        foreach (var f in response.Contents.OrderBy(f=>f.Name).OrderByDescending(f=>f.Is_Dir))
                                        {
                                            if (f.Is_Dir)
                                            {                                                
                                                _metadata.Add(f);
                                            }
                                            else
                                            {
                                                string name = f.Name;

                                                // Lowercasing makes the check case-insensitive.
                                                // "fb2.zip" has no leading dot, so "book.fb2.zip"
                                                // matches. EPUB names containing "+" are dropped:
                                                // "Book.FB2" is kept, while "a+b.epub" and
                                                // "notes.pdf" are not.
                                                string lowercaseName = name.ToLower();
                                                bool isSupport = lowercaseName.EndsWith(".txt")
                                                                 || lowercaseName.EndsWith("fb2.zip")
                                                                 || lowercaseName.EndsWith(".fb2")
                                                                 || (lowercaseName.EndsWith(".epub") && !lowercaseName.Contains("+"));
                                                if (isSupport)
                                                {
                                                    _metadata.Add(f);
                                                }
                                            }
                                        }
                                        // Runs only after the whole list is filled; the error
                                        // callback resets the progress state and leaves the list
                                        // empty.
                                        SetProgressState(false);
                                    },
                                    error => SetProgressState(false));
        }

        private void UpdateAppBarButtons()
        {
            // Called before the view loads, there is no page yet, so the labels are set later from
            // OnViewLoaded.
            if (_view == null)
            {
                return;
            }
            var appPage = _view as PhoneApplicationPage;
            if (appPage == null)
            {
                return;
            }
            // Buttons are taken by position 0, 1 and 2 as back, download and settings; the
            // as-casts skip any that is not an AppBarButton.
            var back = appPage.ApplicationBar.Buttons[0] as AppBarButton;
            if (back != null)
            {
                back.Text = AppResources.StoragesView_Back;
            }
            var download = appPage.ApplicationBar.Buttons[1] as AppBarButton;
            if (download != null)
            {
                download.Text = AppResources.StoragesView_Download;
            }
            var settings = appPage.ApplicationBar.Buttons[2] as AppBarButton;
            if (settings != null)
            {
                settings.Text = AppResources.MainPageItem_Settings;
            }
        }

        public Task HandleAsync(NeedStringChangeEvent message, CancellationToken cancellationToken)
        {
            // Relabels the app bar buttons when the language changes; the work is synchronous, so
            // a completed task is returned.
            UpdateAppBarButtons();
            return Task.CompletedTask;
        }

        #endregion /Methods
    }
}
