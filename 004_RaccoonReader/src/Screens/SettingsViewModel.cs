/*
 * Hosts the settings screen as a conductor over two child screens, one for text settings and one
 * for application settings. When the view loads, both children are added to Items and the
 * application settings screen is made active. Events of that screen are subscribed while this
 * screen is active and unsubscribed on deactivation. A culture change refreshes the UI strings of
 * this screen and of the text settings. A background change refreshes only the background brush.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using System.Threading;
using System.Threading.Tasks;
using RaccoonCore.Settings;
using RaccoonCore.SLUtils;
using RaccoonReader.Localization;
using Microsoft.Xna.Framework.Media;
using RaccoonReader.Services;

namespace RaccoonReader.Screens
{
	public class SettingsViewModel : LocalizableConductor
	{
		private SettingsView _view;
		private readonly TextSettingsViewModel _textSettingsViewModel;
		private readonly AppSettingsViewModel _appSettingsViewModel;
		private readonly IAppSettings _appSettings;

		public SettingsViewModel(IBookService bookService, TextSettingsViewModel textSettingsViewModel,
		                         AppSettingsViewModel appSettingViewModel, IAppSettings appSettings)
			: base(bookService)
		{
			_textSettingsViewModel = textSettingsViewModel;
			_appSettingsViewModel = appSettingViewModel;
			_appSettings = appSettings;
		}

		protected override void OnViewLoaded(object view)
		{
			// The cast throws if this view model is bound to any view other than SettingsView.
			_view = (SettingsView) view;

			Items.Add(_textSettingsViewModel);
			Items.Add(_appSettingsViewModel);
			base.OnViewLoaded(view);
            NotifyOfPropertyChange(() => Items);
			ActivateItemAsync(_appSettingsViewModel);
		}

		protected override async Task OnActivatedAsync(CancellationToken cancellationToken)
		{
			await base.OnActivatedAsync(cancellationToken);
			// These handlers are detached in OnDeactivateAsync, so each activation adds exactly
			// one subscription.
			_appSettingsViewModel.CultureChanged += CultureChanged;
            _appSettingsViewModel.BackgroundChanged += BackgroundChanged;
            // Raised on each activation so that a background changed elsewhere is picked up.
            NotifyOfPropertyChange(() => PanoramaBackground);
        }

		private void CultureChanged(object sender, CultureChangedEventArgs e)
		{
			UpdateUiStrings();

			_textSettingsViewModel.UpdateUiStrings();
		}

        private void BackgroundChanged(object sender, EventArgs e)
		{
            NotifyOfPropertyChange(() => PanoramaBackground);
		}

		protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
		{
			await base.OnDeactivateAsync(close, cancellationToken);
			_appSettingsViewModel.CultureChanged -= CultureChanged;
			_appSettingsViewModel.BackgroundChanged -= BackgroundChanged;
		}

        public ImageBrush PanoramaBackground
        {
            get
            {
                // The raccoon setting picks panoramaBackground.jpg, and otherwise the blue image
                // is used. A new brush is created on every read.
                var imagePath = _appSettings.IsRaccoonBackground ? "../Icons/panoramaBackground.jpg" : "../Icons/panoramaBackgroundBlue.jpg";

                return new ImageBrush
                {
                    // Get the image
                    ImageSource =
                        new BitmapImage(new Uri(imagePath, UriKind.Relative)),
                    Stretch = Stretch.None
                };
            }
        }
	}
}
