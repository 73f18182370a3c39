/*
 * Builds the author list for a page from the books held by the book service, doing the work on a
 * background thread. ShowItems starts a BackgroundWorker unless it is already busy. Its DoWork
 * walks each book's authors, builds a view model for each, loads its picture, and dispatches adds
 * to Items on the UI thread. An author is skipped when the first and last names match one already
 * added in this run. After the adds, the first item is activated, and assigning SelectedItem
 * clears the selection and opens that author's books.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Caliburn.Micro;
using System.Threading;
using System.Threading.Tasks;
using FB2Library.Elements;
using RaccoonCore.Infrastructure;
using RaccoonReader.Localization;
using RaccoonReader.Properties;
using RaccoonReader.Services;

namespace RaccoonReader.Screens
{
    public class AuthorsViewModel : LocalizableConductor, IContainItems
    {
        #region Fields
        /// <summary>
        /// Static, so each constructor call overwrites it for all instances; the static
        /// CreateAuthor reads it, so new authors get the navigation service of the most recently
        /// constructed instance.
        /// </summary>
        private static INavigationService _navigationService;
        private AuthorViewModel _selectedItem;

        private readonly BackgroundWorker _backgroundWorker;

        /// <summary>
        /// PopulateAuthors calls through this delegate once per AuthorType to build each view
        /// model.
        /// </summary>
        private readonly Func<AuthorType, AuthorViewModel> _createAuthor = CreateAuthor;
        #endregion /Fields

        #region Constructor
        public AuthorsViewModel(INavigationService navigationService, IBookService bookService)
            : base(bookService)
        {
            _navigationService = navigationService;

            // Created once and reused for every ShowItems call.
            _backgroundWorker = new BackgroundWorker();
            _backgroundWorker.DoWork += BackgroundWorkerDoWork;
            _backgroundWorker.RunWorkerCompleted += BackgroundWorkerRunWorkerCompleted;
        }

        private void BackgroundWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

        }
        #endregion /Constructor

        #region Properties
        /// <summary>
        /// Runs on a worker thread, so PopulateAuthors must reach Items only through the
        /// dispatcher.
        /// </summary>
        private void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            PopulateAuthors();
            // Dispatched after the adds, so the check and the activation run on the UI thread once
            // the authors are in Items.
            DispatcherHelper.SafeDispatch(() =>
            {
                if (Items.Count > 0)
                {
                    ActivateItemAsync(Items[0]);
                }
            });
        }

        public override string DisplayName
        {
            get { return AppResources.AuthorsPage_PageTitle; }
        }

        /// <summary>
        /// Exposes the base class's book service; PopulateAuthors reads Books through it.
        /// </summary>
        public IBookService BookService
        {
            get { return _bookService; }
        }

        public override void ShowItems()
        {
            // A call while a population is running is ignored, not queued, because RunWorkerAsync
            // throws when the worker is busy.
            if (!_backgroundWorker.IsBusy)
            {
                _backgroundWorker.RunWorkerAsync();
            }
        }


        private void PopulateAuthors()
        {
            // Items belongs to the UI thread, so both clearing and adding are dispatched to it.
            DispatcherHelper.SafeDispatch(() => Items.Clear());
            // The duplicate check reads the authors added in this run, not Items, whose dispatched
            // changes may still be pending.
            var added = new List<AuthorViewModel>();

            foreach (BookViewModel book in BookService.Books)
            {
                IEnumerable<AuthorType> authorTypes = book.AllAuthors;
                // The projection is lazy: each MoveNext creates a new AuthorViewModel, so a view
                // model is built even for an author that is then dropped as a duplicate.
                IEnumerator<AuthorViewModel> authors = authorTypes.Select(authorType => _createAuthor(authorType)).GetEnumerator();

                while (authors.MoveNext())
                {
                    AuthorViewModel author = authors.Current;
                    // The picture loads on the worker thread, before the duplicate check.
                    author.LoadPicture();
                    if(added.Any())
                    {
                        // Only FirstName and LastName are compared, with string ==, so names
                        // differing in case count as different authors; for example "Ann Lee",
                        // "Ann Lee", "Bo Lee" give two items.
                        IScreen existingItem = added.Where(i => i.FirstName == author.FirstName && i.LastName == author.LastName).FirstOrDefault();
                        if (existingItem == null)
                        {
                            added.Add(author);
                            // The lambda captures the loop-local author, a fresh variable each
                            // pass, so each dispatch adds its own author.
                            DispatcherHelper.SafeDispatch(() => Items.Add(author));
                        }
                    }
                    else
                    {
                        added.Add(author);
                        DispatcherHelper.SafeDispatch(() => Items.Add(author));  
                    }
                }
            }
        }

        private static AuthorViewModel CreateAuthor(AuthorType authorType)
        {
            return new AuthorViewModel(authorType, _navigationService);
        }

        public AuthorViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                NotifyOfPropertyChange(()=>SelectedItem);
                // Navigation runs from the setter, so binding a list's selection to this property
                // opens the chosen author's books.
                NavigateToSelection(value);
            }
        }

        private void NavigateToSelection(AuthorViewModel value)
        {
            if (value == null)
            {
                return;
            }
            // Re-enters the setter with null, which raises the change and stops at the null check,
            // leaving no selection before navigation starts.
            SelectedItem = null;
            value.ShowAuthorBooks();
        }

        #endregion /Properties

        protected override async Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            await base.OnActivatedAsync(cancellationToken);
            // Localized strings are refreshed on every activation, after the base activation.
            UpdateUiStrings();
        }
    }
}
