/*
 * Backs the application settings page. Each option setter writes straight through to IAppSettings,
 * then redraws the option boxes: every border is reset to the thin thickness, the selected one
 * gets the thick thickness, and a change is raised for each border. A language change also
 * rebuilds the localized option lists, publishes CultureChangedEvent through the event aggregator
 * on the UI thread, and raises CultureChanged. A skin choice maps onto IsRaccoonBackground, which
 * raises BackgroundChanged. OnViewLoaded runs the three redraws once the view exists.
 */
using System;
using System.Globalization;
using Microsoft.Phone.Shell;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.Windows.Controls;
using System.Windows.Resources;
using Caliburn.Micro;
using RaccoonReader.Services;
using RaccoonCore.Events;
using RaccoonCore.Settings;
using RaccoonReader.Localization;
using RaccoonReader.Properties;

namespace RaccoonReader.Screens
{
	/// <summary>
	/// ViewModel of the application settings page
	/// </summary>
	public class AppSettingsViewModel : LocalizableScreen
	{
        #region Events
		/// <summary>
		/// CultureChanged is raised at the end of every culture redraw, including the one that
		/// OnViewLoaded runs on each load.
		/// </summary>
		public event EventHandler<CultureChangedEventArgs> CultureChanged;       // Culture change event

        /// <summary>
        /// BackgroundChanged is raised on every IsRaccoonBackground assignment, even when the value
        /// is unchanged.
        /// </summary>
        public event EventHandler<EventArgs> BackgroundChanged;  // Background change event
        #endregion

        #region Fields
        private readonly IAppSettings _appSettings;
	    private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// A thickness of 5 marks the chosen box, and a thickness of 1 marks every other box.
        /// </summary>
        private readonly Thickness _selectedButtonThickness = new Thickness(5);
        private readonly Thickness _notSelectedButtonThickness = new Thickness(1);
        /// <summary>
        /// This holds the localized display text of the skin rather than an index, so it must be
        /// re-resolved whenever the resource language changes.
        /// </summary>
        private string _selectedSkin;
        private string _selectedCatalog;

        /// <summary>
        /// The order of each array must follow the numbering of its enum, because the getters index
        /// the array with the enum value cast to int and the setters store the array position back
        /// as the enum. The arrays are filled at construction and rebuilt on each culture change.
        /// </summary>
        private string[] _pageOrientations = new[] { AppResources.TextSettingsView_PageOrientationPortrait, AppResources.TextSettingsView_PageOrientationLandscape, AppResources.TextSettingsView_PageOrientationAuto }; 
        private string[] _pageChanges = new[] { AppResources.TextSettingsView_PageChangeCurlePages, AppResources.TextSettingsView_PageChangeSlidingPages, AppResources.TextSettingsView_PageChangeNonePages }; 
        private string[] _skins = new[] { AppResources.TextSettingsView_SkinRaccoon, AppResources.TextSettingsView_SkinBlue };
        /// <summary>
        /// The catalog names are not localized, so this array is never rebuilt.
        /// </summary>
        private string[] _catalogs = new[] { "Flibusta.net", "Feedbooks.com" };
        #endregion

        #region Ctor
        /// <summary>
        /// Create an instance of the ViewModel of the application settings page
        /// </summary>
        /// <param name="appSettings">Service settings</param>
        /// <param name="eventAggregator">Events collection</param>
		public AppSettingsViewModel(IAppSettings appSettings, IEventAggregator eventAggregator)
		{
		    _appSettings = appSettings;
		    _eventAggregator = eventAggregator;
            // The initial skin text is chosen from the stored flag, using the same resource
            // strings as _skins.
            _selectedSkin = _appSettings.IsRaccoonBackground ? AppResources.TextSettingsView_SkinRaccoon : AppResources.TextSettingsView_SkinBlue;
            // Only a stored value of 1 reads as Feedbooks.com; any other value shows Flibusta.net.
            _selectedCatalog = _appSettings.CurrentCatalog == 1 ? "Feedbooks.com" : "Flibusta.net";
		}
		#endregion

        #region Public methods and properties

		#region Text alignment
        // A border for the button-box with a horizontal alignment of the text, "Left"
        public Thickness AlignLeftBorder { get; set; }
        
        // A border button-box for the text alignment, "Fill"
        public Thickness AlignStretchBorder { get; set; }

        // Sets the text align left
        public void AlignLeft()
        {
            // The TextAlignment setter persists the value and redraws the alignment borders.
            TextAlignment = HorizontalAlignment.Left;
        }

        // Defines the text alignment as "Fill"
        public void AlignStretch()
        {
            TextAlignment = HorizontalAlignment.Stretch;
            // The TextAlignment setter has already redrawn the borders, so this second redraw
            // gives the same result.
            UpdateUiWithAlignment();
        }
		#endregion

		#region Language selection
        // Border of Russian-box
        public Thickness RussianBorder { get; set; }

        // Border of English-box
        public Thickness EnglishBorder { get; set; }

        // Border of German-box
        public Thickness GermanBorder { get; set; }

        // Border of Spanish-box
        public Thickness SpanishBorder { get; set; }

        // Border of French-box
        public Thickness FrenchBorder { get; set; }

        // Define the Russian language
        public void Russian()
        {
            // The UsedCulture setter persists the culture and runs the full string and border
            // refresh in UpdateUiWithCulture.
            UsedCulture = new CultureInfo("ru-RU");
        }

        // Define the English language
        public void English()
        {
            UsedCulture = new CultureInfo("en-US");
        }

        // Define the German language
        public void German()
        {
            UsedCulture = new CultureInfo("de-DE");
        }

        // Define the Spanish language
        public void Spanish()
        {
            UsedCulture = new CultureInfo("es-ES");
        }

        // Define the French language
        public void French()
        {
            UsedCulture = new CultureInfo("fr-FR");
        }
		#endregion

		#region Themes selection
        // Border of theme 0-box
        public Thickness Theme0Border { get; set; }
        // Border of theme 1-box
        public Thickness Theme1Border { get; set; }
        // Border of theme 2-box
        public Thickness Theme2Border { get; set; }
        // Border of theme 3-box
        public Thickness Theme3Border { get; set; }
        // Border of theme 4-box
        public Thickness Theme4Border { get; set; }

        // Selects theme #0
		public void Theme0()
		{
			// Theme indexes 0 to 4 each have a box in UpdateUiWithTheme; the value is stored as
			// given.
			CurrentThemeIndex = 0;
		}
        
        // Selects theme #1
		public void Theme1()
		{
			CurrentThemeIndex = 1;
		}

        // Selects theme #2
		public void Theme2()
		{
			CurrentThemeIndex = 2;
		}

        // Selects theme #3
		public void Theme3()
		{
			CurrentThemeIndex = 3;
		}

        // Selects theme #4
		public void Theme4()
		{
			CurrentThemeIndex = 4;
		}
        
		#endregion

		// Text strings for the settings
        public override string DisplayName
        {
            get
            {
                // The title is read from resources on every get, so raising its change after a
                // language switch shows the new text.
                return AppResources.AppSettingsView_DisplayName;
            }
        }
        
        // Called after the page loading
        protected override void OnViewLoaded(Object view)
        {
            // The three redraws are independent of each other. The culture redraw also publishes
            // CultureChangedEvent and raises CultureChanged, so both fire on every load of the
            // page.
            UpdateUiWithAlignment();
            UpdateUiWithCulture();
            UpdateUiWithTheme();
        }

        // Text alignment
        public HorizontalAlignment TextAlignment
        {
            // This is a pass-through to IAppSettings and keeps no local copy.
            get { return _appSettings.TextAlignment; }
            set
            {
                _appSettings.TextAlignment = value;
                UpdateUiWithAlignment();
            }
        }

        // Language selection
        public CultureInfo UsedCulture
        {
            get { return _appSettings.UsedCulture; }
            set
            {
                _appSettings.UsedCulture = value;
                UpdateUiWithCulture();
            }
        }
        // Theme selection
        public int CurrentThemeIndex
        {
            get { return _appSettings.CurrentThemeIndex; }
            set
            {
                _appSettings.CurrentThemeIndex = value;
                UpdateUiWithTheme();
            }
        }
        #endregion

        #region Private methods

        #region Languages
        // Synchronize the UI
        private void UpdateUiWithCulture()
        {
            #region Border update

            // Set the boxes
            RussianBorder = _notSelectedButtonThickness; 
            EnglishBorder = _notSelectedButtonThickness;
            GermanBorder = _notSelectedButtonThickness;
            SpanishBorder = _notSelectedButtonThickness;
            FrenchBorder = _notSelectedButtonThickness;

            // Draw the frame on the selected option
            switch (_appSettings.UsedCulture.Name)
            {
               case "ru-RU":
                    RussianBorder = _selectedButtonThickness;
                    break;
                case "en-US":
                    EnglishBorder = _selectedButtonThickness;
                    break;
               case "de-DE":
                   GermanBorder = _selectedButtonThickness;
                   break;
               case "es-ES":
                    SpanishBorder = _selectedButtonThickness;
                    break;
                case "fr-FR":
                    FrenchBorder = _selectedButtonThickness;
                    break;
                  default:
                   break;
            }
            
            // The border properties are plain auto-properties that raise no change themselves, so
            // each one is announced here.
            NotifyOfPropertyChange(() => RussianBorder);
            NotifyOfPropertyChange(() => EnglishBorder);
            NotifyOfPropertyChange(() => GermanBorder);
            NotifyOfPropertyChange(() => SpanishBorder);
            NotifyOfPropertyChange(() => FrenchBorder);
            #endregion

            #region Completer strings update

            // Recreate the Resources strings, 
            NotifyOfPropertyChange(() => Resources);        // The strings on the settings pages, taskbar
            // AppTitle and DisplayName read resources on every get, so these notifications are
            // enough to re-render them.
            NotifyOfPropertyChange(() => AppTitle);
            NotifyOfPropertyChange(() => DisplayName);

            #endregion

            // The index is taken before _skins is rebuilt, because _selectedSkin still holds text
            // in the old language. For example, if the raccoon skin sits at index 0, SelectedSkin
            // becomes the new-language text at Skins[0].
            int selectedSkin = Array.IndexOf(_skins, _selectedSkin);
            _pageOrientations = new[] { AppResources.TextSettingsView_PageOrientationPortrait, AppResources.TextSettingsView_PageOrientationLandscape, AppResources.TextSettingsView_PageOrientationAuto };
            _pageChanges = new[] { AppResources.TextSettingsView_PageChangeCurlePages, AppResources.TextSettingsView_PageChangeSlidingPages, AppResources.TextSettingsView_PageChangeNonePages };
            _skins = new[] { AppResources.TextSettingsView_SkinRaccoon, AppResources.TextSettingsView_SkinBlue };
            NotifyOfPropertyChange(() => Orientations);
            NotifyOfPropertyChange(() => SelectedOrientation);
            NotifyOfPropertyChange(() => PageChanges);
            NotifyOfPropertyChange(() => SelectedPageChange);
            NotifyOfPropertyChange(() => Skins);
            // Assigning through the setter also rewrites IsRaccoonBackground and raises
            // BackgroundChanged.
            SelectedSkin = Skins[selectedSkin];
            
            // Recreate the main page strings (about, books, authors)
            _eventAggregator.PublishAsync(new CultureChangedEvent(), Execute.OnUIThreadAsync);
            
            // Recreate the app settings page strings (align, theme, culture, page shift, orientation, color scheme)
            OnCultureChanged();
        }

        // Changes events for the app settings page
        public void OnCultureChanged()
        {
			// The null check covers the case of no subscribers.
			if (CultureChanged != null)
			{
				CultureChanged(this, new CultureChangedEventArgs());
			}
        }

		/// <summary>
		/// The arrays are replaced rather than edited in place, so a binding sees new text only
		/// after this property's change is raised.
		/// </summary>
		public string[] Orientations
		{
			get { return _pageOrientations; }
		}

		public string[] PageChanges
		{
			get { return _pageChanges; }
		}

	    public string[] Skins
	    {
	        get { return _skins; }
	    }

        public string[] Catalogs
        {
            get { return _catalogs; }
        }

        public string SelectedOrientation
		{
			// The enum value indexes the array. Following the array order Portrait, Landscape,
			// Auto, a stored value of 2 shows the Auto text.
			get { return _pageOrientations[(int)_appSettings.ReadPageOrientation]; }
			set
			{
                // The reverse mapping uses the item's position in the current-language array as
                // the enum value, so the setter only works with text from the live array.
                _appSettings.ReadPageOrientation = (ReadPageOrientation)Array.IndexOf(_pageOrientations, value);
				NotifyOfPropertyChange(() => SelectedOrientation);
			}
		}

		public string SelectedPageChange
		{
            // The mapping is the same as for orientation: the ReadPageTransition value indexes
            // _pageChanges.
            get { return _pageChanges[(int)_appSettings.ReadPageTransition]; }
			set
			{
                _appSettings.ReadPageTransition = (ReadPageTransition)Array.IndexOf(_pageChanges, value);
				NotifyOfPropertyChange(() => SelectedPageChange);
			}
		}

        public string SelectedSkin
        {
            get { return _selectedSkin; }
            set
            {
                _selectedSkin = value;
                // The comparison is against the raccoon text of the current language, so any other
                // skin text means the blue background.
                IsRaccoonBackground = value == AppResources.TextSettingsView_SkinRaccoon;
                NotifyOfPropertyChange(() => SelectedSkin);
            }
        }
        #region Catalog settings

        public string SelectedCatalog
        {
            get { return _selectedCatalog; }
            set
            {
                _selectedCatalog = value;
                // Feedbooks.com is stored as 1 and anything else as 2, and the constructor reads
                // back only 1 as Feedbooks.com.
                _appSettings.CurrentCatalog = value == "Feedbooks.com" ? 1 : 2;
                NotifyOfPropertyChange(() => SelectedCatalog);
            }
        }
        #endregion

		public bool IsRaccoonBackground
		{
            get { return _appSettings.IsRaccoonBackground; }
			set
			{
                // The setting is persisted before the change is raised and before
                // BackgroundChanged fires, so handlers read the new value.
                _appSettings.IsRaccoonBackground = value;
				
                NotifyOfPropertyChange(() => IsRaccoonBackground);

                if (BackgroundChanged != null)
                {
                    BackgroundChanged(this, new EventArgs());
                }
			}
		}

        // Change the text alignment
		private void UpdateUiWithAlignment()
		{
            // An alignment other than Stretch or Left leaves both boxes at the thin thickness.
            AlignLeftBorder = _notSelectedButtonThickness;
            AlignStretchBorder = _notSelectedButtonThickness;
			// Highlight the selected option frame
			if (_appSettings.TextAlignment == HorizontalAlignment.Stretch)
			{
				AlignStretchBorder = _selectedButtonThickness;
			}
			else if (_appSettings.TextAlignment == HorizontalAlignment.Left)
			{
				AlignLeftBorder = _selectedButtonThickness;
			}

            NotifyOfPropertyChange(() => AlignLeftBorder);
            NotifyOfPropertyChange(() => AlignStretchBorder);
        }
        #endregion

        #region Themes
        // Highlight the frame around the selected theme
		private void UpdateUiWithTheme()
		{
            Theme0Border = _notSelectedButtonThickness;
            Theme1Border = _notSelectedButtonThickness;
            Theme2Border = _notSelectedButtonThickness;
            Theme3Border = _notSelectedButtonThickness;
            Theme4Border = _notSelectedButtonThickness;

			// An index outside 0 to 4 leaves all five theme boxes at the thin thickness.
			switch (_appSettings.CurrentThemeIndex)
			{
				case 0:
                    Theme0Border = _selectedButtonThickness;
					break;
				case 1:
                    Theme1Border = _selectedButtonThickness;
					break;
				case 2:
                    Theme2Border = _selectedButtonThickness;
					break;
				case 3:
                    Theme3Border = _selectedButtonThickness;
					break;
				case 4:
                    Theme4Border = _selectedButtonThickness;
					break;
				default:
					break;
			}

            NotifyOfPropertyChange(() => Theme0Border);
            NotifyOfPropertyChange(() => Theme1Border);
            NotifyOfPropertyChange(() => Theme2Border);
            NotifyOfPropertyChange(() => Theme3Border);
            NotifyOfPropertyChange(() => Theme4Border);
		}
        #endregion
        #endregion
    }

    /// <summary>
    /// The event args carry no data; subscribers re-read the resources themselves.
    /// </summary>
    public class CultureChangedEventArgs : EventArgs
	{
		public CultureChangedEventArgs()
		{
		}
	}
}
