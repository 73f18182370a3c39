/*
 * Browses one OPDS catalog, made by EbooksgratuitsReader, and downloads books from it. The
 * constructor asks for the root catalog, and each feed the reader hands back to ProcessFeed
 * replaces the bound list. Choosing a folder entry pushes the current path onto a stack and loads
 * the folder. GoBack pops that stack. Download shows a confirmation dialog and then fetches the
 * book with a WebClient. The result goes to the book service under a file name cleaned by
 * FilterInvalidCharFromFileName. The progress flags and IsEnabled are shared by navigation and
 * downloading. NotifyButtons re-evaluates the CanDownload and CanGoBack guards whenever either one
 * may have changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using System.Threading;
using System.Threading.Tasks;
using RaccoonCore.Atom;
using RaccoonCore.Settings;
using RaccoonEpubLibrary;
using RaccoonReader.Localization;
using RaccoonReader.Services;
using RaccoonCore.Infrastructure;
using RaccoonReader.Screens;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using RaccoonCore.Events;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RaccoonReader.Properties;
using System.Windows.Controls;

namespace RaccoonReader.Screens
{
    public class EbooksgratuitsViewModel : LocalizableScreen, IHandle<NeedStringChangeEvent>
    {
        private Entry _selectedEntry;
        /// <summary>
        /// Starts as "/" and changes only through the FolderName setter.
        /// </summary>
        private string _folderName = "/";
        private string _currentPath;
        /// <summary>
        /// Holds the paths of the feeds left behind, newest on top. Its count alone decides
        /// CanGoBack.
        /// </summary>
        private readonly Stack<string> _pathStack;
        private readonly IAppSettings _appSettings;
        private readonly IBookService _bookService;

        /// <summary>
        /// Held so the app bar labels can be rewritten when the UI language changes.
        /// </summary>
        private object _view;
        /// <summary>
        /// The list bound to the view. Each feed that arrives clears it and fills it again.
        /// </summary>
        private readonly ObservableCollection<Entry> _metadata;

        private Entry _selectedItem;

        public EbooksgratuitsViewModel(IAppSettings appSettings, IBookService bookService)
        {
            _appSettings = appSettings;
            _pathStack = new Stack<string>();
            _bookService = bookService;
            // The reader must exist before the next line, which asks it for the root path.
            _opdsReader = new EbooksgratuitsReader();

            var path = _opdsReader.RootCatalog;

            _metadata = new ObservableCollection<Entry>();


            _currentPath = path;
            // The root feed is requested with caching off, while the later folder and back
            // requests pass true.
            ProcessQuery(path, false);

           

            IsEnabled = true;
           


        }

        public string PageTitle
        {
            get { return _opdsReader.Name; }
        }

        /// <summary>
        /// The feed comes back through ProcessFeed, so the list may still be stale when this
        /// returns. CanGoBack is refreshed here because callers push to or pop the path stack
        /// before calling.
        /// </summary>
        private void ProcessQuery(string path, bool cacheData)
        {
            _opdsReader.Parse(path, ProcessFeed, cacheData);
            NotifyOfPropertyChange(() => CanGoBack);
        }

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

        public Entry SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                NotifyOfPropertyChange(() => SelectedItem);

                // Only folder entries cause navigation. Choosing a book just records the selection
                // for Download.
                if (_selectedItem != null && _opdsReader.GetIsEntryFolder(_selectedItem))
                {
                    // The first link's href is preferred, and the entry ID is used only when the
                    // entry has no links. The old path is pushed before _currentPath is replaced
                    // so that GoBack can return to it.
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

                // Runs for every selection, including null, because CanDownload depends on what is
                // selected.
                NotifyButtons();
            }
        }

        /// <summary>
        /// Caliburn.Micro treats this property as the guard for GoBack, which keeps Pop from
        /// running on an empty stack.
        /// </summary>
        public bool CanGoBack
        {
            get { return _pathStack.Count > 0; }
        }

        public void GoBack()
        {
            // Without a network nothing happens, and the stack and current path stay as they were.
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                SetProgressState(true);
                _currentPath = _pathStack.Pop();
                ProcessQuery(_currentPath, true);
            }
        }

        /// <summary>
        /// Runs on the dispatcher because the feed arrives from the reader's callback; a null feed
        /// (a failed fetch) leaves the list unchanged and only stops the progress bar.
        /// </summary>
        private void ProcessFeed(Feed feed)
        {
            DispatcherHelper.SafeDispatch(() =>
                                              {
                                                  if (feed != null)
                                                  {
                                                      _metadata.Clear();
                                                      // If the reader reports a next page, it is added as
                                                      // an extra final entry unless the feed already ends
                                                      // with one. For example, a feed of 20 entries
                                                      // becomes 21 entries, the last being the next-page
                                                      // link.
                                                      var nextPageEntry = _opdsReader.GetNextPageEntry(feed);

                                                      if ((nextPageEntry != null) && (feed.Entries != null) &&
                                                          (feed.Entries.Length > 0) &&
                                                          (!_opdsReader.IsNextPageEntry(
                                                              feed.Entries[feed.Entries.Length - 1])))
                                                      {
                                                          Entry[] entriesNew = new Entry[feed.Entries.Length + 1];

                                                          for (int i = 0; i < feed.Entries.Length; i++)
                                                          {
                                                              entriesNew[i] = feed.Entries[i];
                                                          }

                                                          entriesNew[feed.Entries.Length] = nextPageEntry;

                                                          feed.Entries = entriesNew;
                                                      }

                                                      if (feed.Entries != null)
                                                      {
                                                          // After the reader's filter, folders and next-page
                                                          // entries are always kept. Book entries are kept
                                                          // only when the reader finds a download path for
                                                          // them.
                                                          var entries = _opdsReader.FilterEntries(feed.Entries);

                                                          foreach (var entry in entries)
                                                          {
                                                              if (_opdsReader.GetIsEntryFolder(entry) ||
                                                                  _opdsReader.IsNextPageEntry(entry))
                                                              {
                                                                  _metadata.Add(entry);
                                                              }
                                                              else
                                                              {
                                                                  var downloadPath =
                                                                      _opdsReader.GetOpdsBookDownloadPath(entry);

                                                                  if (downloadPath != null)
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

        

        public ImageBrush PanoramaBackground
        {
            get
            {
                // A new brush is built on each read. The raccoon setting picks
                // OnePageBackground.jpg, and otherwise the blue panorama image is used.
                var imagePath = _appSettings.IsRaccoonBackground ? "../Icons/OnePageBackground.jpg" : "../Icons/panoramaBackgroundBlue.jpg";

                return new ImageBrush
                {
                    // Get the image
                    ImageSource =
                        new BitmapImage(new Uri(imagePath, UriKind.Relative)),
                    Stretch = Stretch.None
                };
            }
        }



        /// <summary>
        /// Relabels the app bar after a UI language change. The work is synchronous, so an already
        /// completed task is returned.
        /// </summary>
        public Task HandleAsync(NeedStringChangeEvent message, CancellationToken cancellationToken)
        {
            UpdateAppBarButtons();
            return Task.CompletedTask;
        }


        /// <summary>
        /// Does nothing until a view has loaded and unless it is a PhoneApplicationPage. It assumes
        /// the app bar's first button is Back and the second is Download.
        /// </summary>
        private void UpdateAppBarButtons()
        {
            if (this._view == null)
                return;
            PhoneApplicationPage page = this._view as PhoneApplicationPage;
            if (page == null)
                return;
            AppBarButton backButton = page.ApplicationBar.Buttons[0] as AppBarButton;
            if (backButton != null)
                backButton.Text = AppResources.StoragesView_Back;
            AppBarButton downloadButton = page.ApplicationBar.Buttons[1] as AppBarButton;
            if (downloadButton == null)
                return;
            downloadButton.Text = AppResources.StoragesView_Download;
        }


        protected override void OnViewLoaded(object view)
        {

            _view = view;

            // The view is stored before the base call, so UpdateAppBarButtons can already reach it
            // below.
            base.OnViewLoaded(view);

            UpdateAppBarButtons();

            

        }

        private bool _indeterminate;
        private bool _progressVisible;
        private bool _isEnabled;
        /// <summary>
        /// The reader serves as both the feed source and the source of rules for deciding what an
        /// entry is.
        /// </summary>
        private IOpdsReader _opdsReader;

        public bool Indeterminate
        {
            get { return _indeterminate; }
            set
            {
                _indeterminate = value;
                NotifyOfPropertyChange(()=>Indeterminate);
            }
        }

        public bool ProgressVisible
        {
            get { return _progressVisible; }
            set
            {
                _progressVisible = value;
                NotifyOfPropertyChange(()=>ProgressVisible);
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                NotifyOfPropertyChange(()=> IsEnabled);

            }
        }

        /// <summary>
        /// Sets both flags together, so the progress bar is always either hidden or shown as
        /// indeterminate.
        /// </summary>
        private void SetProgressState(bool state)
        {
            this.Indeterminate = state;
            this.ProgressVisible = state;
        }

        public bool CanDownload
        {
            // False for folders, after the book service reports its limit, and while a download is
            // running, because DownloadFile clears IsEnabled.
            get { return SelectedItem != null && !_opdsReader.GetIsEntryFolder(SelectedItem) && !_bookService.LimitExceeds && IsEnabled; }
        }

        /// <summary>
        /// A Caliburn.Micro coroutine: execution resumes after the yield only once the dialog has
        /// finished. Without a network it yields nothing and nothing is shown.
        /// </summary>
        public IEnumerable<IResult> Download()
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                var dialog = new ShowDialog<OpdsBookViewModel>();
                // The dialog's model receives the reader and the currently selected entry.
                dialog.Init(model => { model.OpdsDownload = new OpdsDownloadRequiredEvent { Reader = _opdsReader, Entry = SelectedItem }; });
                    
                yield return dialog;
            
                var result = dialog.Dialog.Result;

                // A null dialog result means the download is skipped.
                if (result != null)
                {
                    DownloadFile(SelectedItem);
                }
            }
        }


        public void DownloadFile(Entry file)
        {
            SetProgressState(true);

            // Disabling here makes CanDownload false, which blocks a second download until this
            // one ends.
            IsEnabled = false;
            NotifyButtons();

            var wc = new WebClient();
            // The handler is attached before the request starts. Every path through it restores
            // the progress bar, IsEnabled and the button guards.
            wc.OpenReadCompleted += (s, e) =>
                                        {
                                            if (e.Error == null)
                                            {
                                                // The whole response is read into one buffer; a network
                                                // stream has no Length.
                                                var bookStream = new System.IO.MemoryStream();

                                                e.Result.CopyTo(bookStream);
                                                e.Result.Dispose();
                                                var bookData = bookStream.ToArray();

                                                // The entry title becomes the file name, with the
                                                // characters removed that
                                                // FilterInvalidCharFromFileName strips.
                                                var fileName = FilterInvalidCharFromFileName(file.Title);
                                                // An "epub" reader always saves ".epub". Otherwise,
                                                // data that begins with the two bytes of a ZIP
                                                // archive header is saved as ".fb2.zip", and
                                                // anything else as ".fb2".
                                                var fileExt = _opdsReader.OpdsFileType == "epub"
                                                                  ? ".epub"
                                                                  : ((bookData[0] == 0x50) && (bookData[1] == 0x4B))
                                                                        ? ".fb2.zip"
                                                                        : ".fb2";
                                                _bookService.SaveBook(bookData, fileName + fileExt);
                                                SetProgressState(false);
                                                IsEnabled = true;
                                        NotifyButtons();

                                                // The limit is checked after saving, so the book
                                                // that reaches the limit is still stored before the
                                                // message appears.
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
            
            // An entry with no download path never starts a request. The busy state is undone at
            // once, with no message.
            var downloadPath = _opdsReader.GetOpdsBookDownloadPath(file);

            if (downloadPath != null)
            {
                var uri = new Uri(downloadPath, UriKind.RelativeOrAbsolute);

                wc.OpenReadAsync(uri);
            }
            else
            {
                SetProgressState(false);
                IsEnabled = true;
                NotifyButtons();
            }
        }

        private void NotifyButtons()
        {
            NotifyOfPropertyChange(() => CanDownload);
            NotifyOfPropertyChange(() => CanGoBack);
        }

        /// <summary>
        /// Removes path separators, control characters, file-system reserved characters, and also
        /// '+', parentheses, spaces and '#'. For example, "War and Peace (Vol. 1)" becomes
        /// "WarandPeaceVol.1". A null or empty name is returned unchanged.
        /// </summary>
        public static string FilterInvalidCharFromFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }

            //"\n" = 0x0a
            //"\r" = 0x0d
            //"\t" = 0x09
            //"\f" = 0x0c
            fileName = fileName.Replace("\\", string.Empty);
            fileName = fileName.Replace("\n", string.Empty);
            fileName = fileName.Replace("\r", string.Empty);
            fileName = fileName.Replace("\t", string.Empty);
            fileName = fileName.Replace("\f", string.Empty);
            fileName = fileName.Replace("/", string.Empty);
            fileName = fileName.Replace(":", string.Empty);
            fileName = fileName.Replace("*", string.Empty);
            fileName = fileName.Replace("?", string.Empty);
            fileName = fileName.Replace("\"", string.Empty);
            fileName = fileName.Replace("<", string.Empty);
            fileName = fileName.Replace(">", string.Empty);
            fileName = fileName.Replace("|", string.Empty);
            fileName = fileName.Replace("+", string.Empty);
            fileName = fileName.Replace("(", string.Empty);
            fileName = fileName.Replace(")", string.Empty);
            fileName = fileName.Replace(" ", string.Empty);
            fileName = fileName.Replace("#", string.Empty);

            return fileName;
        }
    }
}
