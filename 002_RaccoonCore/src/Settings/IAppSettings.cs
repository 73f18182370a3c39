using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using DropNet.Models;

namespace RaccoonCore.Settings
{
    /// <summary>
    /// The application's stored settings: per-book reading state, cloud logins, text, page and
    /// theme choices, and the counters used by the trial proposals.
    /// </summary>
    public interface IAppSettings
    {
        Dictionary<string, BookInfoSettings> RaccoonBooks { get; set; }

        UserLogin DropboxUserLogin { get; set; }

        SkyDriveUserLogin SkyDriveUserLogin { get; set; }

        HorizontalAlignment TextAlignment { get; set; }

        ReadPageOrientation ReadPageOrientation { get; set; }

        ReadPageTransition ReadPageTransition { get; set; }

        /// <summary>
        /// Index into Fonts.FontSizes and Fonts.FontLineIntervals.
        /// </summary>
        int CurrentFontSizeIndex { get; set; }

        /// <summary>
        /// Index into Fonts.FontNames.
        /// </summary>
        int CurrentFontIndex { get; set; }

        /// <summary>
        /// Index into the arrays of Themes.
        /// </summary>
        int CurrentThemeIndex { get; set; }

        int CurrentCatalog { get; set; }

        int AppRunCount { get; set; }

        bool IsAppReviewed { get; set; }

        bool IsRaccoonBackground { get; set; }

        string DropboxUserName { get; set; }

        string SkydriveUserName { get; set; }

        CultureInfo UsedCulture { get; set; }

        double CurrentPageOpacity { get; set; }
    }
}
