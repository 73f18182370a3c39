using System.Collections.Generic;
using System.ComponentModel;
using Caliburn.Micro;
using System.Threading;
using System.Threading.Tasks;
using RaccoonCore.Infrastructure;
using RaccoonReader.Localization;
using RaccoonReader.Services;
using RaccoonReader.Properties;

namespace RaccoonReader.Screens
{
	/// <summary>
	/// View model of the recent open books page
	/// </summary>
	public class RecentBooksViewModel : LocalizableScreen
	{
		#region Fields
		private BookViewModel _selectedItem;
	    private readonly IEventAggregator _eventAggregator;
        protected readonly IBookService _bookService;
        private readonly INavigationService _navigationService;
        #endregion

        #region Ctor
        /// <summary>
		/// Create a new instance the view model of the recent open books page
		/// </summary>
		/// <param name="bookService">Service of open books</param>
		/// <param name="eventAggregator">Events collection</param>
        /// <param name="navigationService">Navigation service</param>
		public RecentBooksViewModel(IBookService bookService, IEventAggregator eventAggregator, INavigationService navigationService)
		{
		    _eventAggregator = eventAggregator;
            _bookService = bookService;
            _navigationService = navigationService;
            // Starts empty so the view can bind before the first fill.
            Items = new List<IScreen>();
		}
		#endregion

        #region Public methods and properties
		public override string DisplayName
	    {
            get { return AppResources.RecentBooks_PageTitle; }
	    }

		public BookViewModel SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				_selectedItem = value;
				NotifyOfPropertyChange(() => SelectedItem);
				// Setting null runs this setter again; NavigateToSelection returns early for null,
				// so the recursion stops there.
				NavigateToSelection(value);
			}
		}
		
		// Service of the books
		public IBookService BookService
		{
			get { return _bookService; }
		}

        // Events collection
		public IEventAggregator EventAggregator
		{
			get { return _eventAggregator; }
		}

        // Report list of books
		public List<IScreen> Items { get; set; }

        // Show recent open books
		public override void ShowItems()
		{
			// PopulateItems replaces Items and raises change notifications, so it runs on the UI
			// thread even when called from the background worker.
			DispatcherHelper.SafeDispatch(PopulateItems);
		}

		#region Implementation of IRefreshable
		public override void PopulateItems()
		{
			// A fresh list is built because List raises no change events; only the property
			// notification refreshes the view.
			Items = new List<IScreen>();
			ApplyNoFilters();
			// Refresh the list
            NotifyOfPropertyChange(() => Items);
		}
        
        // Asynchronous data entry
        protected override void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
		{
			ShowItems();
		}
		#endregion
        #endregion

        #region Private methods
        // Complete the list of recent open books
		private void ApplyNoFilters()
		{
		    List<BookViewModel> books = BookService.GetRecentBooks();
		    foreach (BookViewModel book in books)
		    {
                Items.Add(book);
            }
        }
        
        // Open the recent book
		private void NavigateToSelection(BookViewModel book)
		{
			if (book == null)
			{
				return;
			}
			// Unmark the item in a list
			SelectedItem = null;
			_navigationService.UriFor<PageBookViewModel>()
				.WithParam(x => x.FileName, book.FileName)
				.Navigate();
		}
		#endregion

        #region Events handling
        protected override async Task OnActivatedAsync(CancellationToken cancellationToken)
        {// Reload the view
            await base.OnActivatedAsync(cancellationToken);

            UpdateUiStrings();

            // The list reloads on every activation so that books opened meanwhile appear.
            ShowItems();
        }
        #endregion
    }
}
