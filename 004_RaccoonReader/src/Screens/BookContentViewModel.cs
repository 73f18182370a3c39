/*
 * Lists a loaded book's titled chapters and closes itself with the chosen chapter as Result.
 * Activation starts background work that dispatches PopulateItems, which reads chapters from the
 * book service's FileSource. Picking an item goes through the SelectedItem setter into
 * NavigateToSelection, which records Result once and calls TryCloseAsync.
 */
using System.Linq;
using RaccoonReader.Localization;
using Caliburn.Micro;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using RaccoonReader.Services;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RaccoonCore.Settings;
using RaccoonCore.ViewModels;
using RaccoonCore.Infrastructure;
using Fb2Library;

namespace RaccoonReader.Screens
{
	public class BookContentViewModel : LocalizableScreen
	{
		#region Bindable properties

		private readonly ObservableCollection<BookContentItemViewModel> _metadata;
		public ObservableCollection<BookContentItemViewModel> MetaData
		{
			get { return _metadata; }
		}

		/// <summary>
		/// Appends one item for each chapter with a non-empty title, carrying its order and
		/// paragraph index; with no FileSource loaded, nothing is added.
		/// </summary>
		void PopulateItems()
		{
			var source = _bookService.FileSource;

			if (source == null)
			{
				return;
			}

			foreach (var element in source.Chapters)
			{
				if(string.IsNullOrEmpty(element.Title))
					continue;
				_metadata.Add(new BookContentItemViewModel(_navigationService)
				              {
				              	Text = element.Title,
				              	Order = element.Order,
								ParagraphIndex = element.ParagraphIndex
				              });
			}
		}

		private BookContentItemViewModel _selectedItem;
		public BookContentItemViewModel SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				_selectedItem = value;
				NotifyOfPropertyChange(() => SelectedItem);
				NavigateToSelection(value);
			}
		}

		/// <summary>
		/// Clearing SelectedItem re-enters the setter with null, which returns at the first check.
		/// Once Result is set, later selections are ignored, so the screen closes with only the
		/// first choice.
		/// </summary>
		private void NavigateToSelection(BookContentItemViewModel value)
		{
			if (value == null)
			{
				return;
			}

			if (Result != null)
			{
				return;
			}

			SelectedItem = null;
			Result = value;

			TryCloseAsync();
		}

		private string _fileSource;
		public bool CanRead
		{
			get { return SelectedItem != null; }
		}

		public object Result { get; set; }

		#endregion

		private readonly IBookService _bookService;

		private readonly IAppSettings _appSettings;

		/// <summary>
		/// The field is static, so each new instance replaces the service that every instance
		/// passes to the items it creates.
		/// </summary>
		private static INavigationService _navigationService;

		public BookContentViewModel(
			INavigationService navigationService,
			IBookService bookService,
			IAppSettings appSettings)
		{
			_navigationService = navigationService;
			_bookService = bookService;
			_appSettings = appSettings;
			_metadata = new ObservableCollection<BookContentItemViewModel>();
		}

		public override void ShowItems()
		{
			_backgroundWorker.RunWorkerAsync();
		}

		/// <summary>
		/// The work runs on a worker thread, but PopulateItems changes the bound collection, so it
		/// is handed to DispatcherHelper.SafeDispatch instead of being called here.
		/// </summary>
		protected override void BackgroundWorkerDoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
            DispatcherHelper.SafeDispatch(PopulateItems);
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
							   ImageSource = new BitmapImage(new System.Uri(uriBackground, System.UriKind.Relative)),
							   Stretch = Stretch.None
						   };
			}
		}

        protected override async Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            await base.OnActivatedAsync(cancellationToken);
            ShowItems();
            // PanoramaBackground builds a new brush on each read, so raising the change makes the
            // view pick up a changed IsRaccoonBackground setting.
            NotifyOfPropertyChange(() => PanoramaBackground);
        }
	}
}
