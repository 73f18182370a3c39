/*
 * Lists every book from the shared book service on one page. ShowItems starts the inherited
 * BackgroundWorker, whose work step dispatches PopulateItems; that method replaces Items with a
 * fresh list and raises its change notification. Choosing a book loads it and resets the
 * selection, and changing FilterAuthor reloads the list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Caliburn.Micro;
using System.Threading;
using System.Threading.Tasks;
using RaccoonCore.Infrastructure;
using RaccoonReader.Localization;
using RaccoonReader.Properties;
using RaccoonReader.Services;

namespace RaccoonReader.Screens
{
    public class AllBooksViewModel : LocalizableScreen
    {
        private BookViewModel _selectedItem;
        private string _filterAuthor = string.Empty;
        private readonly IEventAggregator _eventAggregator;

        public AllBooksViewModel(IBookService bookService, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _bookService = bookService;
        }

        protected readonly IBookService _bookService;

        public override string DisplayName
        {
            get
            {
                return AppResources.AllBooks_PageTitle;
            }
        }

        /// <summary>
        /// Setting a book calls NavigateToSelection, which sets this property back to null. That
        /// nested call returns at once, so choosing the same book again still counts as a change.
        /// </summary>
        public BookViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                NotifyOfPropertyChange(() => SelectedItem);
                NavigateToSelection(value);
            }
        }

        private void NavigateToSelection(BookViewModel value)
        {
            if (value == null)
            {
                return;
            }
            SelectedItem = null;
            value.LoadBook();
        }

        /// <summary>
        /// Every assignment, even of the same value, calls ShowItems.
        /// </summary>
        public string FilterAuthor
        {
            get
            {
                return _filterAuthor
                    ;
            }
            set
            {
                _filterAuthor = value;
                OnFilterChanged();
            }
        }

        private void OnFilterChanged()
        {
            ShowItems();
        }

        public IBookService BookService{get{return _bookService;}}
        public IEventAggregator EventAggregator{get{return _eventAggregator;}}
        /// <summary>
        /// This is a plain List, so bindings only see a new list when PopulateItems replaces it and
        /// raises the notification.
        /// </summary>
        public List<IScreen> Items { get; set; }

        public override void ShowItems()
        {
            // A BackgroundWorker throws if started while still busy, so a call made while a run is
            // busy starts none; that run's fill on the UI thread reads the books when it runs.
            if (!_backgroundWorker.IsBusy)
            {
                _backgroundWorker.RunWorkerAsync();
            }
        }

        public override void PopulateItems() { 
            // A new list is built rather than clearing the old one, because bound views would not
            // be told of changes made in place.
            Items = new List<IScreen>();
            ApplyNoFilters();
            NotifyOfPropertyChange(() => Items);
        }

        private void ApplyNoFilters()
        {
            foreach (var book in BookService.Books)
            {
                    Items.Add(book);
            }
        }

        protected override void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // PopulateItems touches Items and raises notifications, so it is handed to the
            // dispatcher instead of running on the worker thread.
            DispatcherHelper.SafeDispatch(PopulateItems);
        }

        protected override async Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            await base.OnActivatedAsync(cancellationToken);
            // Refreshes the title and resource strings each time the page is shown.
            UpdateUiStrings();
        }

    }
}
