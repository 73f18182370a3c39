/*
 * Per-theme visual settings held in parallel arrays. Each index constant selects the background
 * color, ink color and optional page image at the same position.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RaccoonCore.Settings
{
    public class Themes
    {

        public const int NightThemeIndex = 0;

        public const int PaperThemeIndex = 1;

        public const int WhiteThemeIndex = 2;

        public const int ChildThemeIndex = 3;

        public const int GreenThemeIndex = 4;

        /// <summary>
        /// All three arrays need five entries in index order. Adding a theme means extending each
        /// array and adding its constant.
        /// </summary>
        public static readonly Color[] BackgroundColors = new[]
        {
            Color.FromArgb(0xff, 0, 0, 0),
            Colors.White,
            Colors.White,
            Color.FromArgb(0xff, 0, 0, 0x75),
            Color.FromArgb(0xff, 0xb8, 0xbc, 0xa5)
        };

        public static readonly Color[] InkColors = new[]
        {
            Color.FromArgb(0xff, 0xff, 0xff, 0xff),
            Colors.Black,
            Colors.Black,
            Color.FromArgb(0xff, 0x4d, 0x1d, 0x94),
            Color.FromArgb(0xff, 0x20, 0x40, 0x40),
        };

        /// <summary>
        /// A null entry means the theme has no page image. Paper and White share colors and differ
        /// only here.
        /// </summary>
        public static readonly BitmapImage[] PageImageUrls = new[]
        {
            null as BitmapImage,
            new BitmapImage(new System.Uri("/RaccoonReader;component/Icons/PaperPage.png", System.UriKind.RelativeOrAbsolute)),
            null as BitmapImage,
            new BitmapImage(new System.Uri("/RaccoonReader;component/Icons/ChildPage.png", System.UriKind.RelativeOrAbsolute)),
            null as BitmapImage
        };

    }
}
