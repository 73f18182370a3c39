/*
 * Browses an OPDS catalog and downloads books from it for a phone page. The constructor loads the
 * reader's root catalog. Selecting a folder entry pushes the current path onto a stack and loads
 * that entry's target, and GoBack pops the stack. Every load goes through ProcessQuery to the
 * reader's Parse, whose callback ProcessFeed rebuilds MetaData inside
 * DispatcherHelper.SafeDispatch. Download asks for confirmation in a dialog; DownloadFile then
 * fetches the book with WebClient, picks an extension and hands the bytes to the book service,
 * while SetProgressState, IsEnabled and NotifyButtons keep the progress bar and the Can guards in
 * step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using RaccoonCore.Atom;
using RaccoonCore.Events;
using RaccoonCore.Infrastructure;
using RaccoonCore.Settings;
using RaccoonReader.Localization;
using RaccoonReader.Properties;
using RaccoonReader.Services;

namespace RaccoonReader.Screens
{
    /// <summary>
    /// Also handles NeedStringChangeEvent so that the application bar labels follow a language
    /// change.
    /// </summary>
    public class OpdsViewModel : LocalizableScreen, IHandle<NeedStringChangeEvent>
    {
        private Entry _selectedEntry;
        private string _currentPath;
        /// <summary>
        /// Holds the paths of the catalogs visited before the current one; its count alone decides
        /// CanGoBack.
        /// </summary>
        private readonly Stack<string> _pathStack;
        private readonly IAppSettings _appSettings;
        private readonly IBookService _bookService;
        /// <summary>
        /// The loaded view, kept so the application bar can be relabelled later; it stays null
        /// until OnViewLoaded runs.
        /// </summary>
        private object _view;

        /// <summary>
        /// The first load of the root catalog passes false for caching, while later navigation
        /// passes true. IsEnabled is set last, so CanDownload can be true once an entry is picked.
        /// </summary>
        public OpdsViewModel(IAppSettings appSettings, IBookService bookService)
        {
            _appSettings = appSettings;
            _pathStack = new Stack<string>();

            _bookService = bookService;
            _opdsReader = new FlibustaReader();
            
            var startupPath = _opdsReader.RootCatalog;

            _metadata = new ObservableCollection<Entry>();
            _currentPath = startupPath;
            ProcessQuery(startupPath, false);
            IsEnabled = true;
        }
        
        public string PageTitle { get { return _opdsReader.Name; } }
        
        private string _folderName = "/";

        /// <summary>
        /// CanGoBack is raised here because every caller pushes or pops _pathStack just before
        /// calling this method.
        /// </summary>
        private void ProcessQuery(string path, bool cacheData)
        {
            _opdsReader.Parse(path, ProcessFeed, cacheData);
            NotifyOfPropertyChange(() => CanGoBack);
        }

        private readonly ObservableCollection<Entry> _metadata;
        public ObservableCollection<Entry> MetaData
        {
            get { return _metadata; }
        }

        public string FolderName
        {
            get { return _folderName; }
            set
            {
                _folderName = value;
                NotifyOfPropertyChange(() => FolderName);
                NotifyOfPropertyChange(() => CanGoBack);
            }
        }

        private Entry _selectedItem;
        /// <summary>
        /// Setting a folder entry navigates into it as a side effect. The old path is pushed first,
        /// so GoBack can return to it. If the entry has no links, its ID is used as the target
        /// path. If it has neither, the selection only refreshes the buttons.
        /// </summary>
        public Entry SelectedItem
        {
            
            get
            {
                return _selectedItem;
            }
            set
            {
                _selectedItem = value;
                NotifyOfPropertyChange(() => SelectedItem);
                if (_selectedItem != null && _opdsReader.GetIsEntryFolder(_selectedItem))
                {
                    if (_selectedItem.Links != null)
                    {
                        SetProgressState(true);

                        _pathStack.Push(_currentPath);

                        _currentPath = _selectedItem.Links[0].Href;
                        ProcessQuery(_currentPath, true);
                    }
                    else if (_selectedItem.ID != null)
                    {
                        SetProgressState(true);

                        _pathStack.Push(_currentPath);

                        _currentPath = _selectedItem.ID;
                        ProcessQuery(_currentPath, true);
                    }
                }

                NotifyButtons();
            }
        }

        /// <summary>
        /// Caliburn.Micro uses this property as the guard for the GoBack action and disables that
        /// action while the stack is empty.
        /// </summary>
        public bool CanGoBack
        {
            get
            {
                return _pathStack.Count > 0;
            }
        }

        /// <summary>
        /// Without a network this does nothing, and the stack and the current path keep their
        /// values. Pop relies on the CanGoBack guard to keep the stack non-empty.
        /// </summary>
        public void GoBack()
        {
            if(NetworkInterface.GetIsNetworkAvailable())
            {
                SetProgressState(true);

                _currentPath = _pathStack.Pop();
                ProcessQuery(_currentPath, true);
            }
        }

        private RaccoonCore.Atom.IOpdsReader _opdsReader;

        /// <summary>
        /// Replaces the whole list with the new feed and never merges it into the old entries.
        /// </summary>
        private void ProcessFeed(Feed feed)
        {
            DispatcherHelper.SafeDispatch(delegate()
                                              {
                                                  // A null feed (a failed fetch) leaves the old entries
                                                  // on screen and only stops the progress indicator.
                                                  if (feed != null)
                                                  {
                                                      _metadata.Clear();

                                                      // When the reader finds a next-page entry that is
                                                      // not yet the last entry, it is appended to the end.
                                                      // For example, 20 entries whose last is an ordinary
                                                      // book become a 21-slot array with the navigation
                                                      // entry at index 20. A null or empty Entries array
                                                      // gets no such entry.
                                                      Entry nextPageLinkEntry = _opdsReader.GetNextPageEntry(feed);
                                                      if (nextPageLinkEntry != null)
                                                      {
                                                          if (feed.Entries != null && feed.Entries.Length > 0)
                                                          {
                                                              if (!_opdsReader.IsNextPageEntry(feed.Entries[feed.Entries.Length - 1]))
                                                              {
                                                                  var entries = new Entry[feed.Entries.Length + 1];

                                                                  for (int i = 0; i < feed.Entries.Length; i++)
                                                                  {
                                                                      entries[i] = feed.Entries[i];
                                                                  }

                                                                  entries[feed.Entries.Length] = nextPageLinkEntry;

                                                                  feed.Entries = entries;
                                                              }
                                                          }
                                                      }

                                                      if (feed.Entries != null)
                                                      {
                                                          // After the reader's filter, folders and next-page
                                                          // entries are always kept, and book entries are kept
                                                          // only when the reader can build a download path for
                                                          // them. This matches the null check that
                                                          // DownloadFile makes later.
                                                          ObservableCollection<Entry> filteredEntries = _opdsReader.FilterEntries(feed.Entries);
                                                          foreach (Entry entry in filteredEntries)
                                                          {
                                                              if (_opdsReader.GetIsEntryFolder(entry) || _opdsReader.IsNextPageEntry(entry))
                                                              {
                                                                  _metadata.Add(entry);
                                                              }
                                                              else
                                                              {
                                                                  string resultLink = _opdsReader.GetOpdsBookDownloadPath(entry);
                                                                  
                                                                  if (resultLink != null)
                                                                  {
                                                                      _metadata.Add(entry);
                                                                  }
                                                              }
                                                          }
                                                      }

                                                      SetProgressState(false);
                                                  }
                                                  else
                                                  {
                                                      SetProgressState(false);
                                                  }
                                              });
        }

        /// <summary>
        /// A new brush is built on each read, and the image path depends on the background setting
        /// at that moment.
        /// </summary>
        public ImageBrush PanoramaBackground
        {
            get
            {
                string uri = _appSettings.IsRaccoonBackground ? "../Icons/OnePageBackground.jpg" : "../Icons/panoramaBackgroundBlue.jpg";

                return new ImageBrush
                {
                    ImageSource = new BitmapImage(new Uri(uri, UriKind.Relative)),
                    Stretch = Stretch.None
                };
            }
        }

        /// <summary>
        /// Relabels the buttons in the new language; the handler completes synchronously.
        /// </summary>
        public Task HandleAsync(NeedStringChangeEvent message, CancellationToken cancellationToken)
        {
            UpdateAppBarButtons();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns early until a PhoneApplicationPage view has loaded. Buttons[0] is taken as the
        /// back button and Buttons[1] as the download button, so the order of the buttons on the
        /// page's application bar must match.
        /// </summary>
        private void UpdateAppBarButtons()
        {
            if (_view == null)
            {
                return;
            }
            var phoneView = _view as PhoneApplicationPage;
            if (phoneView == null)
            {
                return;
            }

            var appBarButton = phoneView.ApplicationBar.Buttons[0] as AppBarButton;
            if (appBarButton != null)
            {
                appBarButton.Text = AppResources.StoragesView_Back;
            }

            var appBarOpenButton = phoneView.ApplicationBar.Buttons[1] as AppBarButton;
            if (appBarOpenButton != null)
            {
                appBarOpenButton.Text = AppResources.StoragesView_Download;
            }
        }

        /// <summary>
        /// The view is stored before the labels are set because UpdateAppBarButtons reads _view.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            _view = view;
            base.OnViewLoaded(view);
            UpdateAppBarButtons();
        }

        private bool _indeterminate;
        public bool Indeterminate
        {
            get { return _indeterminate; }
            set
            {
                _indeterminate = value;
                NotifyOfPropertyChange(() => Indeterminate);
            }
        }

        private bool _progressVisible;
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
        /// False while a download is running. It feeds into CanDownload, so a second download
        /// cannot start until the first one finishes.
        /// </summary>
        private bool _isEnabled;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                NotifyOfPropertyChange(() => IsEnabled);
            }
        }

        /// <summary>
        /// Shows the progress bar and turns on its indeterminate mode together, or turns both off.
        /// </summary>
        private void SetProgressState(bool state)
        {
            Indeterminate = state;
            ProgressVisible = state;
        }
        
        /// <summary>
        /// Caliburn.Micro uses this property as the guard for Download. It is true only for a
        /// selected non-folder entry, while the book limit is not reached and no download is
        /// running.
        /// </summary>
        public bool CanDownload
        {
            get
            {
                return SelectedItem != null && !_opdsReader.GetIsEntryFolder(SelectedItem) && !_bookService.LimitExceeds && IsEnabled;
            }
        }



        /// <summary>
        /// A Caliburn.Micro coroutine: it yields the confirmation dialog and resumes once the
        /// dialog closes. Only a non-null dialog result starts the download, and without a network
        /// nothing is shown.
        /// </summary>
        public IEnumerable<IResult> Download()
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                var dialog = new ShowDialog<OpdsBookViewModel>();
                dialog.Init(op => op.OpdsDownload = new OpdsDownloadRequiredEvent { Reader = _opdsReader, Entry = SelectedItem });
                yield return dialog;

                if (dialog.Dialog.Result != null)
                {
                    DownloadFile(SelectedItem);
                }
            }
        }

        
        /// <summary>
        /// The busy state is set before the request starts. Each way out (request error, short
        /// body, success, or no download link) sets progress off, turns IsEnabled back on and
        /// refreshes the buttons.
        /// </summary>
        public void DownloadFile(Entry file)
        {
            SetProgressState(true);
            IsEnabled = false;
            NotifyButtons();
            var wc = new WebClient();
            wc.OpenReadCompleted += delegate(object s, OpenReadCompletedEventArgs e)
                                     {
                                         if (e.Error == null)
                                         {
                                             // The whole response is read into one buffer; a network
                                             // stream has no Length.
                                             var bookStream = new System.IO.MemoryStream();
                                             e.Result.CopyTo(bookStream);
                                             e.Result.Dispose();
                                             var bookData = bookStream.ToArray();
                                             // A body shorter than two bytes holds no book and is
                                             // reported as a failed download.
                                             if (bookData.Length < 2)
                                             {
                                                 SetProgressState(false);
                                                 IsEnabled = true;
                                                 NotifyButtons();
                                                 MessageBox.Show(AppResources.DropBoxView_ErrorDuringDownloading);
                                                 return;
                                             }

                                             // Builds the name from the entry title. For example,
                                             // a zip body for "War and Peace" is saved as
                                             // "WarandPeace.fb2.zip".
                                             string fileName = FilterInvalidCharFromFileName(file.Title);
                                             // Non-epub files starting with the bytes 0x50 0x4B,
                                             // the zip signature "PK", are saved as .fb2.zip;
                                             // anything else is treated as plain fb2.
                                             string extension = _opdsReader.OpdsFileType == "epub" ? ".epub" :
                                                 (bookData[0] == 0x50 && bookData[1] == 0x4B) ? ".fb2.zip" :
                                                     ".fb2";
                                             _bookService.SaveBook(bookData, fileName + extension);
                                             
                                             SetProgressState(false);
                                             IsEnabled = true;
                                             NotifyButtons();
                                             // Checked after the save, so the message appears once
                                             // the book just saved reaches the limit.
                                             if (_bookService.LimitExceeds)
                                             {
                                                 MessageBox.Show(AppResources.DropBoxView_BookLimitIsReached);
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

            // The handler is attached before OpenReadAsync starts the request; a null link never
            // starts one.
            string downloadLink = _opdsReader.GetOpdsBookDownloadPath(file);
            if (downloadLink != null)
            {
                var path = new Uri(downloadLink, UriKind.RelativeOrAbsolute);
                wc.OpenReadAsync(path);
            }
            else
            {
                SetProgressState(false);
                IsEnabled = true;
                NotifyButtons();
            }
        }

        /// <summary>
        /// Both guards are raised together because selection, navigation and download state all
        /// affect at least one of them.
        /// </summary>
        private void NotifyButtons()
        {
            NotifyOfPropertyChange(() => CanDownload);
            NotifyOfPropertyChange(() => CanGoBack);
        }

        /// <summary>
        /// Removes each listed character in turn, including spaces, '+', '(', ')' and '#' as well
        /// as the characters that file systems reject. Null or empty input is returned unchanged.
        /// For example, "Sherlock: A Study (1887)?" becomes "SherlockAStudy1887". A title made only
        /// of removed characters becomes empty, which leaves just the extension as the name.
        /// </summary>
        public static string FilterInvalidCharFromFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }

            fileName = fileName.Replace(@"\", String.Empty);
            fileName = fileName.Replace("\n", String.Empty);
            fileName = fileName.Replace("\r", String.Empty);
            fileName = fileName.Replace("\t", String.Empty);
            fileName = fileName.Replace("\f", String.Empty);
            fileName = fileName.Replace(@"/", String.Empty);
            fileName = fileName.Replace(@":", String.Empty);
            fileName = fileName.Replace(@"*", String.Empty);
            fileName = fileName.Replace(@"?", String.Empty);
            fileName = fileName.Replace("\"", String.Empty);
            fileName = fileName.Replace(@"<", String.Empty);
            fileName = fileName.Replace(@">", String.Empty);
            fileName = fileName.Replace(@"|", String.Empty);
            fileName = fileName.Replace(@"+", String.Empty);
            fileName = fileName.Replace(@"(", String.Empty);
            fileName = fileName.Replace(@")", String.Empty);
            fileName = fileName.Replace(@" ", String.Empty);
            fileName = fileName.Replace(@"#", String.Empty);
            
            return fileName;
        }
    }
}
