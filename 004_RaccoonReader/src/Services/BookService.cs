/*
 * Keeps the in-memory lists of stored books and their files, and loads single books in full on a
 * background worker. LoadAll and ReloadBooks read every book through FilesParser. UpdateUi then
 * rebuilds Books and Files and publishes FillCompletedEvent on the UI thread. SaveBook and
 * DeleteBook change storage and then reload. LoadBook, the worker body and BookLoadCompleted share
 * FileName, _loadingFileName and FileSource: the worker loads _loadingFileName into FileSource,
 * and on completion either restarts for a newer FileName or raises BookLoadingCompleted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Caliburn.Micro;
using C = Caliburn.Micro;
using FB2Library;
using Fb2Library;
using RaccoonCore.Events;
using RaccoonReader.Screens;
using System.Windows;
using RaccoonReader.Properties;
using RaccoonCore.Settings;
using System.IO;
using System.IO.IsolatedStorage;
using RaccoonCore.ViewModels;

namespace RaccoonReader.Services
{
    public class BookService : PropertyChangedBase, IBookService
    {
        /// <summary>
        /// Storage folder name passed to FilesParser for the existence check and for saving.
        /// </summary>
        private const string FolderName = "Books";
        private readonly IEventAggregator _eventAggregator;
        private readonly INavigationService _navigationService;
        private readonly IAppSettings _appSettings;
        /// <summary>
        /// Factory UpdateUi uses to wrap each file in a BookViewModel.
        /// </summary>
        private readonly Func<IFile, INavigationService, BookViewModel> _createBook = CreateBook;
        private readonly List<BookViewModel> _books = new List<BookViewModel>();
        private readonly List<IFile> _files = new List<IFile>();
        private readonly BackgroundWorker _loadingWorker;
        /// <summary>
        /// Name the running worker is loading; differs from FileName when another book was
        /// requested during the load.
        /// </summary>
        private string _loadingFileName;

        public BookService(IEventAggregator eventAggregator,
            INavigationService navigationService,
            IAppSettings appSettings)
        {
            _eventAggregator = eventAggregator;
            _navigationService = navigationService;
            _appSettings = appSettings;

            _loadingWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            _loadingWorker.DoWork += AsyncExecuteBookLoad;
            _loadingWorker.RunWorkerCompleted += BookLoadCompleted;
        }

        public delegate void FillCompletedHandler();

        /// <summary>
        /// Raised on the worker's completion, even after a cancel; after an error FileSource is null.
        /// A book asked for while another was loading is loaded then, and the other is not reported.
        /// </summary>
        private void BookLoadCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Example: LoadBook("a") starts the worker, then LoadBook("b") only sets FileName to
            // "b"; when "a" finishes, "b" != "a", so "b" is loaded and "a" is never reported.
            if (FileName != _loadingFileName)
            {
                LoadBook(FileName);
                return;
            }
            if (BookLoadingCompleted != null)
            {
                // Subscribers get null both when the worker threw and when no file was loaded.
                var args = new BookLoadingCompletedEventArgs { FileSource = e.Error == null ? FileSource : null };
                BookLoadingCompleted(this, args);
            }
        }

        public IEventAggregator EventAggregator { get { return _eventAggregator; } }

        public List<BookViewModel> Books
        {
            get { return _books; }
        }

        public List<BookViewModel> GetRecentBooks()
        {
            var result = new List<BookViewModel>();
            foreach (var bookViewModel in _books)
            {
                // Every book's DateTime is refreshed from settings first, so the filter and sort
                // below see current values.
                bookViewModel.DateTime = GetLastOpenDateTime(bookViewModel);
            }
            // Drops books never opened (MinValue) and keeps the three newest; for example, open
            // times 10:00, never, 12:00, 09:00 and 11:00 give 12:00, 11:00, 10:00.
            result.AddRange(_books.Where(x => x.DateTime != DateTime.MinValue).OrderByDescending(x => x.DateTime).Take(3));
            return result;
        }

        private DateTime GetLastOpenDateTime(BookViewModel bookViewModel)
        {
            if (_appSettings.RaccoonBooks.ContainsKey(bookViewModel.DocID))
            {
                var bookInfo = _appSettings.RaccoonBooks[bookViewModel.DocID];
                return bookInfo.LastOpenDateTime;
            }
            return DateTime.MinValue;
        }

        public List<IFile> Files { get { return _files; } }

        public bool BookExists(string fileName)
        {
            return FilesParser.BookExist(fileName, FolderName);
        }

        public string AllBooks { get; set; }
        public string Authors { get; set; }

        public void LoadAll()
        {
            LoadBooks();
        }

        public bool LimitExceeds
        {
            get { return Books.Count == MarketingService.MaxBooksCount; }
        }

        public BookContentItemViewModel SelectedChapter { get; set; }

        private void LoadBooks()
        {
            var result = FilesParser.LoadBooks();
            Files.Clear();
            foreach (var fb2File in result)
            {
                Files.Add(fb2File);
            }
            UpdateUi(result);
        }

        private static BookViewModel CreateBook(IFile file, INavigationService navigationService)
        {
            return new BookViewModel(file, navigationService);
        }

        /// <summary>
        /// Books and Files are cleared and refilled from the same sequence, one BookViewModel per
        /// file in file order, before listeners are notified.
        /// </summary>
        private void UpdateUi(IEnumerable<IFile> books)
        {
            Books.Clear();
            Files.Clear();
            foreach (var bookViewModel in books.Select(book => _createBook.Invoke(book, _navigationService)))
            {
                Books.Add(bookViewModel);
            }
            if (books != null)
            {
                foreach (var fileInfo in books)
                {
                    Files.Add(fileInfo);
                }
            }
            FillProperties();
        }

        public void FillProperties()
        {
            NotifyOfPropertyChange(() => AllBooks);
            NotifyOfPropertyChange(() => Authors);
            OnFillCompleted();
        }

        public void OnFillCompleted()
        {
            // Execute.OnUIThreadAsync is passed as the marshaller so FillCompletedEvent handlers
            // run on the UI thread.
            _eventAggregator.PublishAsync(new FillCompletedEvent(), Execute.OnUIThreadAsync);
        }

        public void SaveBook(byte[] file, string fileName)
        {
            // Free space is checked against the byte count first; if it is short, a message is
            // shown and nothing is saved or reloaded.
            if (FilesParser.IsSpaceAvailable(file.Length))
            {
                FilesParser.SaveBook(file, fileName, FolderName);
                ReloadBooks();
            }
            else
            {
                MessageBox.Show(AppResources.MessageInsufficientSpace);
            }
        }

        private void ReloadBooks()
        {
            var result = FilesParser.LoadBooks();
            UpdateUi(result);
        }

        /// <summary>
        /// Removes the book at the specified filename.
        /// </summary>
        /// <param name="fileName">Path of the book file to remove.</param>
        /// <param name="id"> Идентификатор документа."</param>
        public void DeleteBook(string fileName, string id)
        {
            // The book's live tile is removed before its file, and the lists are reloaded
            // afterwards so Books no longer includes it.
            var tileManager = new TileManager();
            tileManager.RemoveLiveTile(fileName);
            FilesParser.DeleteBook(fileName, id);
            ReloadBooks();
        }

        public string FileName { get; set; }
        public IFile FileSource { get; set; }

        public void StopLoadingBook()
        {
            try
            {
                if (_loadingWorker != null)
                {
                    // Any exception from the cancel request is swallowed.
                    _loadingWorker.CancelAsync();
                }
            }
            catch (Exception)
            {
            }
        }

        public event EventHandler<BookLoadingCompletedEventArgs> BookLoadingCompleted;

        public IFile LoadBookFile(string fileName, bool loadHeadersOnly)
        {
            // BookTitleViewModel asks for headers only (true); the worker below asks for the full
            // book (false).
            return FilesParser.LoadBook(fileName, loadHeadersOnly);
        }

        /// <summary>
        /// Only one full load runs at a time. A call made while busy only changes FileName, which is
        /// loaded when the running load completes.
        /// </summary>
        public void LoadBook(string fileName)
        {
            FileName = fileName;
            if (!_loadingWorker.IsBusy)
            {
                _loadingFileName = fileName;
                _loadingWorker.RunWorkerAsync();
            }
        }

        private void AsyncExecuteBookLoad(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; BookLoadCompleted reads FileSource afterwards.
            FileSource = LoadBookFile(_loadingFileName, false);
        }
    }
}
