/*
 * Drives the title page of one stored book. Assigning FileName starts a BackgroundWorker that
 * reads only the book's headers through IBookService. The worker keeps the file and a clone of it,
 * and wraps the file in a BookViewModel that feeds Title, Authors, Annotation and ImageSource. On
 * completion it sets the flag that, together with the file still existing, enables Read and
 * Delete. Read records the open time and navigates to the page reader with the same file name.
 * Delete asks for confirmation in a dialog first. App bar button texts are set when the view loads
 * and again whenever a NeedStringChangeEvent arrives.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Caliburn.Micro;
using System.Threading;
using System.Threading.Tasks;
using C = Caliburn.Micro;
using FB2Library;
using Fb2Library;
using RaccoonReader.Localization;
using RaccoonReader.Properties;
using RaccoonReader.Services;
using System.Windows.Media;
using RaccoonCore.Events;
using RaccoonCore.Settings;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using System.Collections;

namespace RaccoonReader.Screens
{
    /// <summary>
    /// Title page of one stored book. Setting FileName starts a header-only load on a background
    /// worker; Read and Delete stay disabled until that load succeeds.
    /// </summary>
    public class BookTitleViewModel : LocalizableScreen,
        IHandle<NeedStringChangeEvent>
    {
        private string fileName;
        private readonly IBookService bookService;
        private readonly INavigationService navigationService;
        /// <summary>
        /// Header-only file produced by the worker; Delete reads its document ID and Read reads it
        /// for the settings lookup.
        /// </summary>
        private IFile bookFile;
        /// <summary>
        /// Clone of the last loaded file; Read falls back to it when bookFile is null.
        /// </summary>
        private IFile cacheBook;
        private readonly BackgroundWorker bookLoader;
        private readonly IAppSettings appSettings;
        /// <summary>
        /// Cleared at the start of every load and set only in BookLoadCompleted; CanRead and
        /// CanDelete require it.
        /// </summary>
        private bool bookLoadCompleted;
        /// <summary>
        /// Kept by OnViewLoaded so UpdateAppBarButtons can reach the page again when a language
        /// change arrives later.
        /// </summary>
        private object view;

        public BookTitleViewModel(IBookService bookService, INavigationService navigationService, IAppSettings appSettings)
        {
            this.bookService = bookService;
            this.navigationService = navigationService;
            this.appSettings = appSettings;

            bookLoader = new BackgroundWorker { WorkerSupportsCancellation = true };
            bookLoader.DoWork += AsyncExecuteBookLoad;
            bookLoader.RunWorkerCompleted += BookLoadCompleted;
        }

        public BookViewModel Book { get; set; }

        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                // The name is stored and announced before the load starts, so the worker reads the
                // new value.
                fileName = value;
                NotifyOfPropertyChange(() => FileName);
                NotifyOfPropertyChange(() => CanDelete);
                GetBookInfo();
            }
        }

        public string Title
        {
            get
            {
                // These wrappers return null until the worker has assigned Book.
                return Book == null ? null : Book.Title;
            }
        }

        public string Authors
        {
            get
            {
                return Book == null ? null : Book.Authors;
            }
        }

        public string Annotation
        {
            get
            {
                return Book == null ? null : Book.Annotation;
            }
        }

        public ImageSource ImageSource
        {
            get
            {
                return Book == null ? null : Book.ImageSource;
            }
        }

        /// <summary>
        /// Количество страниц.
        /// </summary>
        public int PagesCount { get; set; }

        /// <summary>
        /// Номер открываемой страницы.
        /// </summary>
        public int PageNumber { get; set; }

        /// <summary>
        /// Номер страницы строкой.
        /// </summary>
        public string PageNumberString { get; set; }

        public void Read()
        {
            if (bookFile == null)
            {
                // When bookFile is null, the clone made by the last successful load is used
                // instead.
                bookFile = cacheBook;
            }
            if (bookFile == null)
            {
                // Книга еще не загрузилась
                return;
            }
            var currentBookId = bookFile.DocumentInfo.ID;
            BookInfoSettings bookInfo;
            // Only a book that already has a settings entry gets its open time updated;
            // BookService.GetRecentBooks orders the recent list by this value.
            if (appSettings.RaccoonBooks.ContainsKey(currentBookId))
            {
                bookInfo = appSettings.RaccoonBooks[currentBookId];
                bookInfo.LastOpenDateTime = DateTime.Now;
            }

            // Only the file name is passed; the page reader loads the book itself.
            navigationService.UriFor<PageBookViewModel>().WithParam(x => x.FileName, FileName).Navigate();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Caliburn coroutine: execution resumes after the yielded dialog closes, and a non-null
        /// Result means the user confirmed.
        /// </summary>
        public IEnumerable<IResult> Delete()
        {
            var dialog = new ShowDialog<DeleteDialogViewModel>();
            yield return dialog;
            var result = dialog.Dialog.Result;
            if (result != null)
            {
                // The ID comes from the header-only load, so this depends on that load having
                // finished, which CanDelete also requires.
                bookService.DeleteBook(FileName, bookFile.DocumentInfo.ID);

                NotifyOfPropertyChange(() => CanDelete);
                NotifyOfPropertyChange(() => CanRead);
                // The book is deleted first, the guard changes are announced, and only then does
                // the page navigate back.
                navigationService.GoBack();
            }            
        }

        public bool CanDelete 
        {
            get
            {
                // BookExists queries storage on every evaluation, so a file removed elsewhere
                // disables the button the next time the guard is re-read.
                return bookService.BookExists(FileName) && bookLoadCompleted;
            }
        }

        public bool CanRead
        {
            get
            {
                return bookService.BookExists(FileName) && bookLoadCompleted;
            }
        }

        public ImageBrush PanoramaBackground
        {
            get
            {
                // The image is picked from the current setting each time the property is read.
                var imageName = appSettings.IsRaccoonBackground ? "../Icons/OnePageBackground.jpg" : "../Icons/panoramaBackgroundBlue.jpg";
                return new ImageBrush
                       {
                           ImageSource = new BitmapImage(new Uri(imageName, UriKind.Relative)),
                           Stretch = Stretch.None,
                       };
            }
        }

        protected override async Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            await base.OnActivatedAsync(cancellationToken);
            // Re-raised on every activation, so a background setting changed on another page shows
            // when the user returns.
            NotifyOfPropertyChange(() => PanoramaBackground);
        }

        private void GetBookInfo()
        {
            // Read and Delete are disabled before the load starts; if the worker is still busy, no
            // second run is started.
            bookLoadCompleted = false;
            NotifyOfPropertyChange(() => CanRead);
            NotifyOfPropertyChange(() => CanDelete);
            if (!bookLoader.IsBusy)
            {
                bookLoader.RunWorkerAsync();
            }
        }

        private void NotifyAllPropertiesChanged()
        {
            NotifyOfPropertyChange(() => Title);
            NotifyOfPropertyChange(() => Authors);
            NotifyOfPropertyChange(() => Annotation);
            NotifyOfPropertyChange(() => ImageSource);
        }

        /// <summary>
        /// Runs on the worker thread; passing true asks the service for headers only.
        /// </summary>
        private void AsyncExecuteBookLoad(object sender, DoWorkEventArgs e)
        {
            bookLoadCompleted = false;
            bookFile = bookService.LoadBookFile(FileName, true);
            // A failed load leaves Book as before, and BookLoadCompleted leaves bookLoadCompleted
            // unset.
            if (bookFile == null)
            {
                return;
            }
            // The clone is taken before the BookViewModel wraps bookFile.
            cacheBook = bookFile.Clone();
            Book = new BookViewModel(bookFile, navigationService);
            // The title fields change together because all four read from the new Book.
            NotifyAllPropertiesChanged();
        }

        private void BookLoadCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Set only when the load neither threw nor failed, so Read and Delete have the book;
            // CanRead and CanDelete still also require the file to exist.
            bookLoadCompleted = e.Error == null && bookFile != null;
            NotifyOfPropertyChange(() => CanRead);
            NotifyOfPropertyChange(() => CanDelete);
        }

        protected override void OnViewLoaded(object view)
        {
            this.view = view;
            base.OnViewLoaded(view);
            UpdateAppBarButtons();
        }

        private void UpdateAppBarButtons()
        {
            if (view == null)
            {
                return;
            }
            PhoneApplicationPage page = view as PhoneApplicationPage;
            if (page == null)
            {
                return;
            }

            // The page's app bar must have at least two buttons: index 0 is Read and index 1 is
            // Delete. A button that is not an AppBarButton keeps its text.
            AppBarButton button = page.ApplicationBar.Buttons[0] as AppBarButton;
            if (button != null)
            {
                button.Text = AppResources.Read;
            }
            button = page.ApplicationBar.Buttons[1] as AppBarButton;
            if (button != null)
            {
                button.Text = AppResources.DeleteDialogView_Delete;
            }
        }

        public Task HandleAsync(NeedStringChangeEvent message, CancellationToken cancellationToken)
        {
            // Re-reads the localized resource strings for the app bar; nothing else reacts to the
            // language change here.
            UpdateAppBarButtons();
            return Task.CompletedTask;
        }
    }
}
