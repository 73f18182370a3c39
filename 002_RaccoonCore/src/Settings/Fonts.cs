namespace RaccoonCore.Settings
{
    /// <summary>
    /// The fonts and sizes the reader offers. FontLineIntervals runs parallel to FontSizes: the
    /// space in pixels added below a line of that size.
    /// </summary>
    public static class Fonts
    {
        /// <summary>
        /// Index of the size used until the user picks another (24).
        /// </summary>
        public const int FontSizeMediumIndex = 3;

        public static readonly string[] FontNames = new[]
        {
            "Segoe WP",
            "Georgia",
            "Times New Roman",
            "Arial",
            "Verdana",
            "Tahoma",
            "Courier New"
        };

        public static readonly int[] FontSizes = new[] { 18, 20, 22, 24, 26, 28, 32, 36 };

        public static readonly int[] FontLineIntervals = new[] { 4, 5, 5, 6, 6, 7, 8, 9 };
    }
}
