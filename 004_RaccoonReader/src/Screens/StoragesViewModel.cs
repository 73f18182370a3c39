/*
 * Storages tab listing five fixed sources: Dropbox, SkyDrive and three online libraries. Choosing
 * a source through SelectedItem navigates to its view model and resets the selection. The list is
 * rebuilt on activation and through ShowItems. ShowItems runs the base class's background worker,
 * which dispatches the rebuild to the UI thread and refreshes DisplayName.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using System.Threading;
using System.Threading.Tasks;
using RaccoonCore.Atom;
using RaccoonCore.Infrastructure;
using RaccoonCore.Settings;
using RaccoonReader.Localization;
using RaccoonReader.Properties;
using RaccoonReader.Services;

namespace RaccoonReader.Screens
{
    public class StoragesViewModel : LocalizableScreen
    {
        private StoragesPageItem _selectedItem;
        private readonly ObservableCollection<StoragesPageItem> _mainPageItems = new ObservableCollection<StoragesPageItem>();
        private readonly INavigationService _navigationService;
        private readonly IBookService _bookService;
        private readonly IAppSettings _settings;
        
        public StoragesViewModel(INavigationService navigationService,
                             IBookService bookService,
                             IAppSettings appSettings)
        {
            _navigationService = navigationService;
            _bookService = bookService;
            _settings = appSettings;

            // The instance is subscribed to the shared event aggregator at construction.
            IoC.Get<IEventAggregator>().Subscribe(this);
        }

        /// <summary>
        /// The list is cleared first so that repeated calls from activation and ShowItems never
        /// duplicate entries. Captions are read from AppResources at call time, so a rebuild
        /// follows the current language.
        /// </summary>
        public override void PopulateItems()
        {
            MainPageItems.Clear();
            MainPageItems.Add(new StoragesPageItem { ImageSource = new BitmapImage(new Uri("../Icons/DropboxIcon.png", UriKind.RelativeOrAbsolute)), ItemType = MainItemType.Dropbox, OpenString = AppResources.StoragesView_Open, StorageName = AppResources.StorageName_Dropbox });
            MainPageItems.Add(new StoragesPageItem { ImageSource = new BitmapImage(new Uri("../Icons/SkydriveIcon.png", UriKind.RelativeOrAbsolute)), ItemType = MainItemType.SkyDrive, OpenString = AppResources.StoragesView_Open, StorageName = AppResources.StorageName_SkyDrive });
            // The three library entries share one icon, and their names are literal rather than
            // localized.
            MainPageItems.Add(new StoragesPageItem { ImageSource = new BitmapImage(new Uri("../Icons/LibIcon.png", UriKind.RelativeOrAbsolute)), ItemType = MainItemType.Feedbooks, OpenString = AppResources.StoragesView_Open, StorageName = "Feedbooks.com" });
            MainPageItems.Add(new StoragesPageItem { ImageSource = new BitmapImage(new Uri("../Icons/LibIcon.png", UriKind.RelativeOrAbsolute)), ItemType = MainItemType.Flibusta, OpenString = AppResources.StoragesView_Open, StorageName = "Flibusta.net" });
            MainPageItems.Add(new StoragesPageItem { ImageSource = new BitmapImage(new Uri("../Icons/LibIcon.png", UriKind.RelativeOrAbsolute)), ItemType = MainItemType.Ebooksgratuits, OpenString = AppResources.StoragesView_Open, StorageName = "Ebooksgratuits.com" });
        }


        /// <summary>
        /// Setting an item raises the change and then navigates. Inside that, SelectedItem is set
        /// back to null, which re-enters this setter with null and returns early. The list thus
        /// shows no selection afterwards, and tapping the same item again still fires.
        /// </summary>
        public StoragesPageItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                NotifyOfPropertyChange(() => SelectedItem);
                NavigateToSelection(value);
            }
        }

        private void NavigateToSelection(StoragesPageItem value)
        {
            if (value == null)
            {
                return;
            }

            // The selection is cleared before navigating, so the view is unselected by the time
            // the user comes back.
            SelectedItem = null;
            // An ItemType without a case here is ignored, and nothing happens on tap.
            switch (value.ItemType)
            {
                case MainItemType.Flibusta:
                    ShowFlibusta();
                    break;
                case MainItemType.Feedbooks:
                    ShowFeedbooks();
                    break;
                case MainItemType.Ebooksgratuits:
                    ShowEbooksgratuits();
                    break;
                case MainItemType.Dropbox:
                    ShowDropbox();
                    break;
                case MainItemType.SkyDrive:
                    ShowSkydrive();
                    break;
            }

        }

        public ObservableCollection<StoragesPageItem> MainPageItems
        {
            get { return _mainPageItems; }
        }

        public IBookService BookService
        {
            get { return _bookService; }
        }

        /// <summary>
        /// Flibusta opens the general OPDS view model, while the other two libraries have their own
        /// view models.
        /// </summary>
        public void ShowFlibusta()
        {
            _navigationService.UriFor<OpdsViewModel>().Navigate();
        }

        private void ShowFeedbooks()
        {
            _navigationService.UriFor<FeedbooksViewModel>().Navigate();
        }

        private void ShowEbooksgratuits()
        {
            _navigationService.UriFor<EbooksgratuitsViewModel>().Navigate();
        }


        public void ShowDropbox()
        {
            _navigationService.UriFor<DropboxViewModel>().Navigate();
        }

        public void ShowSkydrive()
        {
            _navigationService.UriFor<SkydriveViewModel>().Navigate();
        }
        
        #region Overrides of LocalizableScreen

        public override string DisplayName
        {
            get { return AppResources.StoragesViewModel_DisplayName; }
        }

        #endregion
       
        /// <summary>
        /// The whole body is dispatched to the UI thread. The collection is bound to the view, and
        /// BitmapImage must be created there.
        /// </summary>
        protected override void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            DispatcherHelper.SafeDispatch(() =>
                                              {
                                                  PopulateItems();
                                                  NotifyOfPropertyChange(() => DisplayName);
                                              });
        }

        /// <summary>
        /// _backgroundWorker belongs to LocalizableScreen. MainPageViewModel calls this after
        /// loading and after a FillCompletedEvent.
        /// </summary>
        public override void ShowItems()
        {
            _backgroundWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Strings are updated before the list is rebuilt, so the new captions pick up a language
        /// change made while away.
        /// </summary>
        protected override async Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            await base.OnActivatedAsync(cancellationToken);
            UpdateUiStrings();
            PopulateItems();
        }

    }
}
