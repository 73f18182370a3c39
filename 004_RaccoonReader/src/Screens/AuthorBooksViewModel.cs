using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using System.Threading;
using System.Threading.Tasks;
using RaccoonCore.Infrastructure;
using RaccoonCore.Settings;
using RaccoonReader.Localization;
using RaccoonReader.Services;
using System;
using System.Linq;
namespace RaccoonReader.Screens
{
	/// <summary>
	/// View model of the authors books page
	/// </summary>
	public class AuthorBooksViewModel : LocalizableScreen
	{
        #region Fields
        private readonly IBookService _bookService;
        private readonly INavigationService _navigationService;
		private string _filterAuthor = string.Empty;
        private readonly IAppSettings _appSettings;
        private BookViewModel _selectedItem;
        #endregion

        #region Ctor
		public AuthorBooksViewModel(IBookService bookService, INavigationService navigationService, IAppSettings appSettings)
		{
		    _bookService = bookService;
			_navigationService = navigationService;
		    _appSettings = appSettings;
			Items = new List<IScreen>();
		}
		#endregion

        #region Public methods and properties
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
        
        // Open the selected book
        private void NavigateToSelection(BookViewModel book)
        {
            if (book == null)
            {// Ignored if a book is NULL
                return;
            }
            // Delete the label in the list
            SelectedItem = null;
            // Load the book
            book.LoadBook();
        }

        // BookViewModel collection displayed in the view
		public List<IScreen> Items { get; set; }

        // Implementing the report asynchronous input
        public override void ShowItems()
        {
            // A call made while the worker is still busy from an earlier filter change starts none;
            // that run's fill on the UI thread reads the filter when it runs.
            if (!_backgroundWorker.IsBusy)
            {
                _backgroundWorker.RunWorkerAsync();
            }
        }

        // Completion of the list of displayed BookViewModel
        public override void PopulateItems()
        {
            Items = new List<IScreen>();

            // An empty filter leaves the list empty.
            if (!string.IsNullOrEmpty(FilterAuthor))
            {
                ApplyAuthorFilter();
            }
            // Refresh the list of items
            
            NotifyOfPropertyChange(() => Items);
        }

		public string FilterAuthor
		{
			get { return _filterAuthor; }
			set
			{
				_filterAuthor = value;
				OnFilterChanged();
			}
		}
        
        // Handler filter parameters
		private void OnFilterChanged()
		{
			ShowItems();
		}

        // Set the background for the PanoramaPage
        public ImageBrush PanoramaBackground
        {
            get
            {
                // Background color
                string background = _appSettings.IsRaccoonBackground ? "../Icons/OnePageBackground.jpg" : "../Icons/panoramaBackgroundBlue.jpg";
                return new ImageBrush
                {
                    ImageSource = new BitmapImage(new Uri(background, UriKind.Relative)),
                    Stretch = Stretch.None
                };
            }
        }
        #endregion

        #region Private methods
        // Handler OnActivate page
        protected override async Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            await base.OnActivatedAsync(cancellationToken);
            // Re-read on each activation because the skin setting may have changed on the settings
            // page.
            NotifyOfPropertyChange(() => PanoramaBackground);
        }
        #region Filters
        //Apply filters list
		private void ApplyAuthorFilter()
		{
		    // FilterAuthor is split on "|" into a first name and the remaining parts. For "A|B|C"
		    // the first name is "A" and the last name is "B C " with a trailing space. A filter
		    // with no "|" throws at author[1].
		    string[] author = FilterAuthor.Split(new string[] { "|" }, StringSplitOptions.None);
            string firstName = author[0];
		    string lastName = string.Empty;
		    if (author.Length > 2)
		    {
                for (int i = 1; i < author.Length; i++)
                {
                    lastName += author[i] + " ";
                }
            }
		    else
		    {
		        lastName = author[1];
		    }
            {
		    foreach (BookViewModel book in _bookService.Books)
		    {
		        IEnumerable<FB2Library.Elements.AuthorType> authorTypes =
		            book.AllAuthors.Where(
		                authorType => (authorType.FirstName == null ? string.Empty : authorType.FirstName.Text) == firstName &&
                                      (authorType.LastName == null ? string.Empty : authorType.LastName.Text) == lastName);
		        
                // A book is added once, at its first matching author entry, even when it lists the
                // author twice.
                foreach (FB2Library.Elements.AuthorType authorType in authorTypes)
		        {
		            Items.Add(book);
		            break;
		        }
		    }
		}
        }
		#endregion
            
        protected override void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
		{
		    // The worker thread only dispatches the fill back to the UI thread.
		    DispatcherHelper.SafeDispatch(PopulateItems);
		}
	    #endregion
	}
}
