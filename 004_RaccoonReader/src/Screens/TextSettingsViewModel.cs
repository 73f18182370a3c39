/*
 * Backs a text settings view whose properties read and write the shared IAppSettings directly
 * instead of keeping their own copies. Changing the alignment recomputes two button border
 * thicknesses, where the selected alignment gets a 5-unit border and the other gets 1. It then
 * raises change notifications for both. Font and size choices are kept as indices into the Fonts
 * arrays and mapped back to names and sizes when read. When the view loads, the borders and font
 * bindings are refreshed, and each activation refreshes the localized strings.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using RaccoonCore.Settings;
using RaccoonReader.Localization;

namespace RaccoonReader.Screens
{
    /// <summary>
    /// Contains logic for text settings view.
    /// </summary>
    public class TextSettingsViewModel : LocalizableScreen
    {
        private readonly IAppSettings _appSettings;
        private readonly Thickness _selectedButtonThickness = new Thickness(5);
        private readonly Thickness _notSelectedButtonThickness = new Thickness(1);

        public TextSettingsViewModel(IAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        /// <summary>
        /// Left aligned text button border.
        /// </summary>
        public Thickness AlignLeftBorder
        {
            get;
            set;
        }

        /// <summary>
        /// Aligned text button border.
        /// </summary>
        public Thickness AlignStretchBorder
        {
            get;
            set;
        }

        /// <summary>
        /// Aligns text to left.
        /// </summary>
        public void AlignLeft()
        {
            // The TextAlignment setter already calls UpdateUiWithAlignment, so the borders refresh
            // here too.
            TextAlignment = HorizontalAlignment.Left;
        }

        /// <summary>
        /// Aligns text.
        /// </summary>
        public void AlignStretch()
        {
            TextAlignment = HorizontalAlignment.Stretch;
            // The setter has already refreshed the borders; this second refresh produces the same
            // values.
            UpdateUiWithAlignment();
        }

        public override string DisplayName
        {
            get { return Properties.AppResources.TextSettingsView_DisplayName; }
        }


        /// <summary>
        /// Raises notifications once the view exists, so its controls read the current borders,
        /// font and font list.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            UpdateUiWithAlignment();
            NotifyOfPropertyChange(() => SelectedFont);
            NotifyOfPropertyChange(() => AllFonts);
        }

        public HorizontalAlignment TextAlignment
        {
            get { return _appSettings.TextAlignment; }
            set
            {
                _appSettings.TextAlignment = value;
                UpdateUiWithAlignment();
            }
        }

        public string[] AllFonts
        {
            get { return Fonts.FontNames; }
        }

        public int[] AllFontSizes
        {
            get { return Fonts.FontSizes; }
        }

        public string SelectedFont
        {
            get
            {
                // Uses the stored index directly; an index outside FontNames throws
                // IndexOutOfRangeException.
                return Fonts.FontNames[_appSettings.CurrentFontIndex];
            }
            set
            {
                // Array.IndexOf gives -1 for a name that is not in FontNames, and that -1 is
                // stored as it is.
                _appSettings.CurrentFontIndex = Array.IndexOf(Fonts.FontNames, value);
                NotifyOfPropertyChange(() => SelectedFont);
                NotifyOfPropertyChange(()=> AllFontSizes);
            }
        }

        public int SelectedFontSize
        {
            get
            {
                return Fonts.FontSizes[_appSettings.CurrentFontSizeIndex];
            }
            set
            {
                // For example, if FontSizes were {10, 12, 14}, setting 14 stores index 2; a size
                // not in the array stores -1.
                _appSettings.CurrentFontSizeIndex = Array.IndexOf(Fonts.FontSizes, value);
                NotifyOfPropertyChange(() => SelectedFontSize);
                NotifyOfPropertyChange(() => AllFontSizes);
            }
        }

        /// <summary>
        /// Resets both borders to the thin width, then thickens the one matching the stored
        /// alignment. Any alignment other than Stretch or Left leaves both borders thin.
        /// </summary>
        private void UpdateUiWithAlignment()
        {
            AlignLeftBorder = _notSelectedButtonThickness;
            AlignStretchBorder = _notSelectedButtonThickness;

            if (_appSettings.TextAlignment == HorizontalAlignment.Stretch)
            {
                AlignStretchBorder = _selectedButtonThickness;
            }
            else if (_appSettings.TextAlignment == HorizontalAlignment.Left)
            {
                AlignLeftBorder = _selectedButtonThickness;
            }

            // Auto-properties raise no change events themselves, so both borders are announced
            // here after they are assigned.
            NotifyOfPropertyChange(() => AlignLeftBorder);
            NotifyOfPropertyChange(() => AlignStretchBorder);
        }

        protected override async Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            // The base activation runs first, and the localized strings are refreshed after it.
            await base.OnActivatedAsync(cancellationToken);
            UpdateUiStrings();
        }
    }
}
