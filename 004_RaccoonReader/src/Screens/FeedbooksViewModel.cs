/*
 * Browses an OPDS catalog through FeedbooksReader and downloads books from it into the book
 * service. Navigation keeps the current URL in _currentPath and earlier ones on _pathStack.
 * Selecting a folder entry or calling GoBack sends a path to ProcessQuery, and the reader calls
 * ProcessFeed back to rebuild MetaData on the dispatcher. Download shows an OpdsBookViewModel
 * dialog as a Caliburn.Micro coroutine; if the dialog returns a result, DownloadFile fetches the
 * book with WebClient and saves it, with the progress flags, IsEnabled and the CanDownload and
 * CanGoBack guards refreshed around each request.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using Caliburn.Micro;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using RaccoonCore.Atom;
using RaccoonCore.Events;
using RaccoonCore.Infrastructure;
using RaccoonReader.Localization;
using RaccoonReader.Properties;
using RaccoonReader.Services;
using RaccoonCore.Settings;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RaccoonReader.Screens
{
	public class FeedbooksViewModel : LocalizableScreen,
									  IHandle<NeedStringChangeEvent>
	{
		private Entry _selectedEntry;
		private string _folderName = "/";
		private string _currentPath;
		private readonly Stack<string> _pathStack;

		private readonly IAppSettings _appSettings;
		private readonly IBookService _bookService;
		private object _view;

		private readonly ObservableCollection<Entry> _metadata;
		private Entry _selectedItem;
		private bool _isEnabled;
		private bool _indeterminate;
		private bool _progressVisible;

		private IOpdsReader _opdsReader;

		/// <summary>
		/// _metadata must exist before the first query because ProcessFeed clears and fills it.
		/// Browsing starts at the reader's root catalog.
		/// </summary>
		public FeedbooksViewModel(IAppSettings appSettings, IBookService bookService)
		{
			_appSettings = appSettings;
			_pathStack = new Stack<string>();
			_bookService = bookService;
			_opdsReader = new FeedbooksReader();
			var path = _opdsReader.RootCatalog;
			_metadata = new ObservableCollection<Entry>();
			_currentPath = path;
			ProcessQuery(path);
			IsEnabled = true;
		}

		public string PageTitle
		{
			get
			{
				return _opdsReader.Name;
			}
		}

		/// <summary>
		/// cacheData is passed to the reader as given: the root load uses the default false, while
		/// folder navigation and GoBack pass true.
		/// </summary>
		private void ProcessQuery(string path, bool cacheData = false)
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
				// Only folder entries navigate. The current path is pushed, then the first link's
				// Href is loaded, or the entry ID when Links is null; a folder with neither stays
				// selected without loading. Any other entry just stays selected so that Download
				// can act on it.
				if (_selectedItem != null)
				{
					if (_opdsReader.GetIsEntryFolder(_selectedItem))
					{
						if(_selectedItem.Links!=null)
						{
							SetProgressState(true);
							_pathStack.Push(_currentPath);
							_currentPath = _selectedItem.Links[0].Href;
							ProcessQuery(_currentPath, true);
						}
						else if(_selectedItem.ID!=null)
						{
							SetProgressState(true);
							_pathStack.Push(_currentPath);
							_currentPath = _selectedItem.ID;
							ProcessQuery(_currentPath, true);
						}
					}
				}
				NotifyButtons();
			}
		}

		public bool CanGoBack
		{
			get
			{
				return _pathStack.Count > 0;
			}
		}

		/// <summary>
		/// Without a network the call does nothing and the stack is kept. Otherwise the popped path
		/// is reloaded, and CanGoBack turns false once the stack is empty.
		/// </summary>
		public void GoBack()
		{
			if (NetworkInterface.GetIsNetworkAvailable())
			{
				SetProgressState(true);
				_currentPath = _pathStack.Pop();
				ProcessQuery(_currentPath, true);
			}
		}

		private void ProcessFeed(Feed feed)
		{
			DispatcherHelper.SafeDispatch(() =>
			                              	{
			                              		// A null feed (a failed fetch) leaves the list and
			                              		// only stops the progress indicator.
			                              		if (feed != null)
			                              		{
													_metadata.Clear();

													// A next-page entry is appended only when the reader
													// offers one and the last entry is not already one,
													// so it is never doubled. For example, 20 entries
													// become a 21-slot array with the next-page entry at
													// index 20.
													var nextPageEntry = _opdsReader.GetNextPageEntry(feed);
													if (nextPageEntry != null && feed.Entries != null && feed.Entries.Length > 0 && !_opdsReader.IsNextPageEntry(feed.Entries[feed.Entries.Length - 1]))
													{
														var newCollection = new Entry[feed.Entries.Length + 1];
														for (var i = 0; i < feed.Entries.Length; i++)
														{
															newCollection[i] = feed.Entries[i];
														}
														newCollection[feed.Entries.Length] = nextPageEntry;
														feed.Entries = newCollection;
													}

													if(feed.Entries != null)
													{
														var filteringEntries = _opdsReader.FilterEntries(feed.Entries);
														foreach (var entry in filteringEntries)
														{
															// Folders and next-page entries are always listed;
															// book entries are listed only if the reader finds a
															// download path for them.
															if (_opdsReader.GetIsEntryFolder(entry) || _opdsReader.IsNextPageEntry(entry))
															{
																_metadata.Add(entry);
															}
															else
															{
																var downloadPath = _opdsReader.GetOpdsBookDownloadPath(entry);
																if (downloadPath != null)
																{
																	_metadata.Add(entry);
																}
															}
														}
													}

													// Progress is switched off once the feed has been
													// shown.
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
				var uriBackground = _appSettings.IsRaccoonBackground
										? "../Icons/OnePageBackground.jpg"
										: "../Icons/panoramaBackgroundBlue.jpg";

				return new ImageBrush
				{
					ImageSource = new BitmapImage(new Uri(uriBackground, UriKind.Relative)),
					Stretch = Stretch.None
				};
			}
		}

		#region Localization

		/// <summary>
		/// A string-change event relabels the app bar buttons in the current language.
		/// </summary>
		public Task HandleAsync(NeedStringChangeEvent message, CancellationToken cancellationToken)
		{
			UpdateAppBarButtons();
			return Task.CompletedTask;
		}

		private void UpdateAppBarButtons()
		{
			if (_view == null)
			{
				return;
			}

			// Buttons are relabeled by position: index 0 gets the back text and index 1 the
			// download text. Nothing happens before a view is loaded, or if the view is not a
			// PhoneApplicationPage.
			var page = (_view as PhoneApplicationPage);

			if (page == null)
			{
				return;
			}

			var appBarBackButton = page.ApplicationBar.Buttons[0] as AppBarButton;
			if (appBarBackButton != null)
			{
				appBarBackButton.Text = AppResources.StoragesView_Back;
			}

			var appBarForwardButton = page.ApplicationBar.Buttons[1] as AppBarButton;
			if (appBarForwardButton != null)
			{
				appBarForwardButton.Text = AppResources.StoragesView_Download;
			}
		}

		protected override void OnViewLoaded(object view)
		{
			// _view is stored before UpdateAppBarButtons runs, because that method returns early
			// while _view is null.
			_view = view;
			base.OnViewLoaded(view);
			UpdateAppBarButtons();
		}

		#endregion

		#region ProgressPane Property

		public bool Indeterminate
		{
			get
			{
				return _indeterminate;
			}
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

		/// <summary>
		/// Set to false while a download runs; CanDownload requires it, so Download's guard stays
		/// false until the download finishes.
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				return _isEnabled;
			}
			set
			{
				_isEnabled = value;
				NotifyOfPropertyChange(() => IsEnabled);
			}
		}

		private void SetProgressState(bool state)
		{
			Indeterminate = state;
			ProgressVisible = state;
		}
		#endregion

		#region Download

		/// <summary>
		/// Caliburn.Micro uses this as the guard for Download. It needs a selected non-folder
		/// entry, room under the book service's limit, and no download in progress.
		/// </summary>
		public bool CanDownload
		{
			get
			{
				return SelectedItem != null && !_opdsReader.GetIsEntryFolder(SelectedItem) && !_bookService.LimitExceeds && IsEnabled;
			}
		}

		/// <summary>
		/// Runs as a coroutine: execution resumes after the dialog finishes, and a null dialog
		/// Result skips the download. Without a network the sequence yields nothing.
		/// </summary>
		public IEnumerable<IResult> Download()
		{
			if (NetworkInterface.GetIsNetworkAvailable())
			{
				var dialog = new ShowDialog<OpdsBookViewModel>();

				dialog.Init(model =>
				{
					model.OpdsDownload = new OpdsDownloadRequiredEvent
					{
						Reader = _opdsReader,
						Entry = SelectedItem
					};
				});
				yield return dialog;

				var isNeedDownload = dialog.Dialog.Result;

				if(isNeedDownload != null)
				{
					DownloadFile(SelectedItem);
				}

				yield break;
			}
		}
		public void DownloadFile(Entry file)
		{
			SetProgressState(true);
			IsEnabled = false;
			NotifyButtons();
			// Each exit path turns progress off, re-enables the view and refreshes the guards:
			// after a save, after an error with a message, and at once when the entry has no
			// download path.
			var client = new WebClient();
			client.OpenReadCompleted += (s, e) =>
			{
				if (e.Error == null)
				{
					// The whole response is read into one buffer; a network stream has no Length.
					var bufferStream = new System.IO.MemoryStream();
					e.Result.CopyTo(bufferStream);
					e.Result.Dispose();
					var buffer = bufferStream.ToArray();
					var title = FilterInvalidCharFromFileName(file.Title);

					// An epub catalog always saves as .epub. Otherwise a buffer starting with
					// bytes 0x50 0x4B is saved as .fb2.zip and any other as .fb2, so a title "My
					// Book" becomes "MyBook.fb2".
					var extension = _opdsReader.OpdsFileType == "epub" ? ".epub" : (buffer[0] == 0x50 && buffer[1] == 0x4B ? ".fb2.zip" : ".fb2");
					_bookService.SaveBook(buffer, title + extension);

					SetProgressState(false);
					IsEnabled = true;
					NotifyButtons();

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

			var downloadPath = _opdsReader.GetOpdsBookDownloadPath(file);
			if(downloadPath != null)
			{
				var uri = new Uri(downloadPath, UriKind.RelativeOrAbsolute);
				client.OpenReadAsync(uri);
			}
			else
			{
				SetProgressState(false);
				IsEnabled = true;
				NotifyButtons();
			}
		}

		/// <summary>
		/// Called after changes to selection, IsEnabled or the path stack, so that Caliburn.Micro
		/// re-evaluates the Download and GoBack guards.
		/// </summary>
		private void NotifyButtons()
		{
			NotifyOfPropertyChange(() => CanDownload);
			NotifyOfPropertyChange(() => CanGoBack);
		}

		/// <summary>
		/// Removes each listed character, spaces included, and keeps everything else, so "War &amp;
		/// Peace (Vol 1)?" becomes "War&amp;PeaceVol1". A null title stays null, and the saved name
		/// is then only the extension.
		/// </summary>
		public static string FilterInvalidCharFromFileName(string fileName)
		{
			// По умолчанию возвращаем пустое значение
			if (String.IsNullOrEmpty(fileName))
				return fileName;

			// Удаляем запрещённые символы, например
			fileName = fileName.Replace("\\", String.Empty);
			fileName = fileName.Replace("\n", String.Empty); //символ новой строки
			fileName = fileName.Replace("\r", String.Empty); //символ возврата каретки	
			fileName = fileName.Replace("\t", String.Empty); //символ вкладки	
			fileName = fileName.Replace("\f", String.Empty); //символ подачи страницы	
			fileName = fileName.Replace("/", String.Empty);
			fileName = fileName.Replace(":", String.Empty);
			fileName = fileName.Replace("*", String.Empty);
			fileName = fileName.Replace("?", String.Empty);
			fileName = fileName.Replace("\"", String.Empty);
			fileName = fileName.Replace("<", String.Empty);
			fileName = fileName.Replace(">", String.Empty);
			fileName = fileName.Replace("|", String.Empty);
			fileName = fileName.Replace("+", String.Empty);
			fileName = fileName.Replace("(", String.Empty);
			fileName = fileName.Replace(")", String.Empty);
			fileName = fileName.Replace(" ", String.Empty);
			fileName = fileName.Replace("#", String.Empty);
			return fileName;
		}

		#endregion
	}
}
