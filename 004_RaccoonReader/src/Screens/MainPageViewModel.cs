/*
 * Main panorama conductor. On construction it opens a splash popup and loads every book through
 * IBookService on a background worker. When loading completes, the UI thread closes the splash,
 * adds the four child screens in panorama order and has each IContainItems show its items. A
 * FillCompletedEvent only sets a flag, so the children are refreshed at the next activation. A
 * NeedStringChangeEvent relabels the app bar buttons.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using System.Threading;
using System.Threading.Tasks;
using DropNet.Models;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using RaccoonCore.Atom;
using RaccoonCore.Events;
using RaccoonCore.Infrastructure;
using RaccoonCore.Settings;
using RaccoonReader.Properties;
using RaccoonReader.Services;
using RaccoonReader.Localization;

namespace RaccoonReader.Screens
{
    public class MainPageViewModel : LocalizableConductor,
                                     IHandle<FillCompletedEvent>,
                                     IHandle<NeedStringChangeEvent>
    {
        private Popup _popup;
        private readonly RecentBooksViewModel _recentBooksViewModel;
        private readonly AllBooksViewModel _allBooksViewModel;
        private readonly AuthorsViewModel _authorsViewModel;
        private readonly StoragesViewModel _storagesViewModel;
        private readonly INavigationService _navigationService;
        private readonly MarketingService _marketingService;
        private readonly IAppSettings _appSettings;
        private object _view;
        private BackgroundWorker _backgroundWorker;
        private BackgroundWorker _repopulateWorker;

        public MainPageViewModel(IBookService bookService,
                                 StoragesViewModel storagesViewModel,
                                 RecentBooksViewModel recentBooksViewModel,
                                 AllBooksViewModel allBooksViewModel, 
                                 AuthorsViewModel authorsViewModel,
                                 INavigationService navigationService,
                                 MarketingService marketingService,
                                 IAppSettings appSettings)
            : base(bookService)
        {
            // The handlers are wired before ShowPopup because ShowPopup starts the worker at once.
            _backgroundWorker = new BackgroundWorker();
            _backgroundWorker.DoWork += BackgroundWorkerDoWork;
            _backgroundWorker.RunWorkerCompleted += BackgroundWorkerRunWorkerCompleted;

            _repopulateWorker = new BackgroundWorker();
            _repopulateWorker.DoWork += DoRepopulate;

            _recentBooksViewModel = recentBooksViewModel;
            _allBooksViewModel = allBooksViewModel;
            _authorsViewModel = authorsViewModel;
            _storagesViewModel = storagesViewModel;
            _navigationService = navigationService;
            _marketingService = marketingService;
            _appSettings = appSettings;

            // The subscription lets the event aggregator deliver the two handled event types to
            // this instance.
            IoC.Get<IEventAggregator>().Subscribe(this);

            // Loading begins while the view model is still being constructed, before any view is
            // attached.
            ShowPopup();

        }
        private void ShowPopup()
        {
            _popup = new Popup { Child = new PopupSplash(), IsOpen = true };
            StartLoadingData();
        }

        private void StartLoadingData()
        {
          _backgroundWorker.RunWorkerAsync(); 
        }

        private void BackgroundWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The completion handler marshals CompleteLoadingData onto the UI dispatcher, because
            // it touches the popup and the Items collection.
            Deployment.Current.Dispatcher.BeginInvoke(CompleteLoadingData);
        }

        private void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // LoadAll runs off the UI thread. The children are shown only after it returns,
            // through the completion handler.
            _bookService.LoadAll();
        }

        private void DoRepopulate(object sender, DoWorkEventArgs e)
        {
            // The refresh is dispatched straight back to the UI thread, so this worker only moves
            // the call off the activation path.
            DispatcherHelper.SafeDispatch(() =>
                {
                    foreach (var item in Items.OfType<IContainItems>())
                    {
                        item.ShowItems();
                    }

                    // Clearing the flag after the refresh means later activations skip
                    // repopulating until another FillCompletedEvent arrives.
                    _needViewsUpdate = false;
                });
        }

        public bool IsAdShowed { get; set; }
        public ImageBrush PanoramaBackground
        {
            get
            {
                // A new brush is built on each read from the current setting. Raising the change
                // on activation therefore picks up a background changed in settings.
                string source = _appSettings.IsRaccoonBackground ? "../Icons/panoramaBackground.jpg" : "../Icons/panoramaBackgroundBlue.jpg";
                return new ImageBrush
                {
                    ImageSource = new BitmapImage(new Uri(source, UriKind.Relative)),
                    Stretch = Stretch.None
                };
            }
        }

        private bool _needViewsUpdate = false;
        public Task HandleAsync(FillCompletedEvent message, CancellationToken cancellationToken)
        {
            // Only the flag is set here, and the actual refresh is deferred to OnActivatedAsync.
            _needViewsUpdate = true;
            return Task.CompletedTask;
        }


        protected override async Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            if (_needViewsUpdate)
            {
                // The repopulate worker is started before base activation. RunWorkerAsync requires
                // the worker to be idle, and the flag stays true until the dispatched refresh has
                // run.
                _repopulateWorker.RunWorkerAsync();
            }

            await base.OnActivatedAsync(cancellationToken);
            // The trial state is reread on every activation, so the ad disappears after a purchase
            // without restarting.
            IsAdShowed = MarketingService.IsTrial;
            NotifyOfPropertyChange(() => IsAdShowed);
            NotifyOfPropertyChange(() => PanoramaBackground);
        }

        protected override void OnViewLoaded(object view)
        {
            // The view is kept so that later string changes can reach its application bar.
            _view = view;
            base.OnViewLoaded(view);
            // HandleAppRun runs on each view load.
            _marketingService.HandleAppRun();
            UpdateAppBarButtons();
        }

        public void GoToSettings()
        {
            _navigationService.UriFor<SettingsViewModel>().Navigate();
        }

        public void GoToAbout()
        {
            _navigationService.UriFor<AboutViewModel>().Navigate();
        }
        public Task HandleAsync(NeedStringChangeEvent message, CancellationToken cancellationToken)
        {
            UpdateAppBarButtons();
            return Task.CompletedTask;
        }
        /// <summary>
        /// This does nothing until a PhoneApplicationPage view has loaded. Button 0 must be
        /// Settings and button 1 About, because the lookup is by index.
        /// </summary>
        private void UpdateAppBarButtons()
        {
            if (_view == null)
            {
                return;
            }
            var page = _view as PhoneApplicationPage;
            if (page == null)
            {
                return;
            }

            var settingsButton = page.ApplicationBar.Buttons[0] as AppBarButton;
            if (settingsButton != null)
            {
                settingsButton.Text = AppResources.MainPageItem_Settings;
            }

            var aboutButton = page.ApplicationBar.Buttons[1] as AppBarButton;
            if (aboutButton != null)
            {
                aboutButton.Text = AppResources.MainPageItem_About;
            }
        }


        /// <summary>
        /// This runs on the UI thread through the dispatcher call in the worker's completion
        /// handler.
        /// </summary>
        private void CompleteLoadingData()
        {
            // The progress bar is made determinate before the popup is hidden, which stops its
            // animation.
            var popupSplash = (PopupSplash)_popup.Child;
            popupSplash.progressBar1.IsIndeterminate = false;
            _popup.IsOpen = false;

            // The order of these adds is the panorama order: recent, all books, authors and
            // storages.
            Items.Add(_recentBooksViewModel);
            Items.Add(_allBooksViewModel);
            Items.Add(_authorsViewModel);
            Items.Add(_storagesViewModel);

            // Only children that implement IContainItems are asked to show items. For
            // StoragesViewModel this starts its own background worker.
            foreach (var item in Items)
            {
                if (item is IContainItems)
                {
                    ((IContainItems)item).ShowItems();
                }
            }

            IsAdShowed = MarketingService.IsTrial;
            NotifyOfPropertyChange(() => IsAdShowed);
      
            // The loader is used once. After this line StartLoadingData can no longer run, and
            // later refreshes use the repopulate worker.
            _backgroundWorker = null;
        }
    }
}
