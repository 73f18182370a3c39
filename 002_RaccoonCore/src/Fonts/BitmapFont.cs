/*
 * Measures and draws text by keeping one bitmap per character for each style and weight of a
 * single font, rendered from a TextBlock. EnsureFont must run before MeasureString or DrawString,
 * because both look up a FontInfo in the shared Font list and GetFont throws when none matches.
 * Glyphs are made on demand. The first time a character is measured or drawn, GetFontMetricsRect
 * renders it on the dispatcher and stores its bitmap and size in that FontInfo's Metrics
 * dictionary for later reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RaccoonCore.Infrastructure;

namespace RaccoonCore.Fonts
{
    public static class BitmapFont
    {
        #region Fields

        /// <summary>
        /// RegisterFont replaces this list as a whole, which drops every glyph cached for the
        /// previous font.
        /// </summary>
        public static List<FontInfo> Font = new List<FontInfo>();
        /// <summary>
        /// Extra horizontal advance added after each character, in both measuring and drawing; at
        /// 0, glyphs sit edge to edge.
        /// </summary>
        private const double SpaceBetweenLetters = 0;
        /// <summary>
        /// Name and size last registered. They start as null and 0, so the first EnsureFont call
        /// with a real name always registers.
        /// </summary>
        private static string _fontName;
        private static int _fontSize;

        #endregion

        /// <summary>
        /// Registers again only when the name or size differs from the last call, so repeated calls
        /// keep the glyph cache; any change resets it.
        /// </summary>
        public static void EnsureFont(string fontName, int fontSize)
        {
            if (_fontName != fontName || _fontSize != fontSize)
                RegisterFont(fontName, new[] { FontStyles.Normal, FontStyles.Italic }, new[] { FontWeights.Bold, FontWeights.Normal }, fontSize);
        }

        #region Methods: Public

        /// <summary>
        /// Creates one empty FontInfo per style and weight pair, four when called from EnsureFont;
        /// glyph metrics are filled in later as characters are used.
        /// </summary>
        private static void RegisterFont(string name, IEnumerable<FontStyle> styles, IEnumerable<FontWeight> weights, int size)
        {
            Font = new List<FontInfo>();

            _fontName = name;
            _fontSize = size;

            foreach (var fontStyle in styles)
            foreach (var weight in weights)
            {
                var metrics = new Dictionary<char, FontMetrics>();
                var font = new FontInfo(null, name, metrics, size, fontStyle, weight);

                Font.Add(font);
            }
        }

        /// <summary>
        /// Matches on style and weight only, not name or size. First throws if that pair was never
        /// registered, for example before EnsureFont runs.
        /// </summary>
        private static FontInfo GetFont(FontStyle fontStyle, FontWeight weight)
        {
            return Font.Where(y => y.Style == fontStyle && y.Weight == weight).First();
        }

        /// <summary>
        /// Width is the sum of each character's advance and height is the tallest glyph; glyphs of
        /// 5x10 and 6x12 give 11x12, and empty text gives 0x0. The font comes from the last
        /// registration, not from fontName or size.
        /// </summary>
        public static Size MeasureString(string text, string fontName, int size, FontStyle fontStyle,
            FontWeight weight)
        {
            var font = GetFont(fontStyle, weight);
            double width = 0;
            double height = 0;

            for (int i = 0; i < text.Length; i++)
            {
                FontMetrics metrics;
                var hasMetrics = font.Metrics.TryGetValue(text[i], out metrics);

                if (hasMetrics)
                {
                    width += metrics.Rect.Width + SpaceBetweenLetters;

                    if (metrics.Rect.Height > height)
                        height = metrics.Rect.Height;
                }
                else
                {
                    // An uncached character is rendered and cached here, so later calls take the
                    // branch above.
                    var fontMetricsRect = GetFontMetricsRect(text[i], font);

                    width += fontMetricsRect.Width + SpaceBetweenLetters;

                    if (fontMetricsRect.Height > height)
                        height = fontMetricsRect.Height;
                }
            }

            return new Size(width, height);
        }

        /// <summary>
        /// Returns the cached size if there is one; otherwise builds the glyph through the
        /// dispatcher, waits for the result, then caches it.
        /// </summary>
        private static Rect GetFontMetricsRect(char c, FontInfo font)
        {
            FontMetrics value;
            if (font.Metrics.TryGetValue(c, out value))
                return value.Rect;

            // A one-element array lets the dispatched lambda hand the new FontMetrics back to this
            // method.
            var rect = new[] { new FontMetrics() };

            var rectangle = rect[0].Rect;

            DispatcherHelper.SafeDispatch(() =>
            {
                rect = GetSymbolRectangle(c, font, rect);

                rectangle = rect[0].Rect;
            });

            // rectangle starts as the empty default Rect and is set inside the dispatched lambda,
            // so this waits for that work to store its value.
            DispatcherHelper.AwaitNonDefault(ref rectangle);

            FontMetrics cachedMetrics;

            // Checked again because the character may have been cached since the first lookup, and
            // Dictionary.Add throws on a duplicate key.
            if (!font.Metrics.TryGetValue(c, out cachedMetrics))
            {
                font.Metrics.Add(c, rect[0]);
            }

            return rectangle;
        }

        /// <summary>
        /// Lays out a white TextBlock holding only c and captures it as a bitmap. The bitmap's
        /// pixel size becomes the glyph rect at origin 0,0, which DrawString uses as the blit
        /// source.
        /// </summary>
        private static FontMetrics[] GetSymbolRectangle(char c, FontInfo font, FontMetrics[] rect)
        {
            var fontFamily = new FontFamily(font.Name);
            var text = new TextBlock()
            {
                FontFamily = fontFamily,
                FontSize = font.Size,
                FontStyle = font.Style,
                FontWeight = font.Weight,
                Text = c.ToString(System.Globalization.CultureInfo.InvariantCulture),
                Foreground = new SolidColorBrush(Colors.White)
            };

            WriteableBitmap bitmap;

            // Rounded up so partial pixels are kept, e.g. 7.2 becomes 8; zero is raised to 1 so
            // the blank bitmaps below have a size.
            var width = (int)Math.Ceiling(text.ActualWidth);
            if (width == 0) width = 1;

            var height = (int)Math.Ceiling(text.ActualHeight);
            if (height == 0) height = 1;

            // Whitespace gets a blank bitmap of the measured size, so it has a width to advance
            // by.
            if (Char.IsWhiteSpace(c))
            {
                bitmap = new WriteableBitmap(width, height);
                bitmap.Invalidate();
            }
            else
            {
                try
                {
                    bitmap = new WriteableBitmap(text, null);
                    bitmap.Invalidate();
                }
                catch (Exception)
                {
                    // If rendering the TextBlock throws, a blank bitmap of the measured size takes
                    // its place and the character still advances.
                    bitmap = new WriteableBitmap(width, height);
                    bitmap.Invalidate();
                }
            }

            var metricsWidth = bitmap.PixelWidth;
            var metricsHeight = bitmap.PixelHeight;

            rect[0] = new FontMetrics
            {
                Image = bitmap,
                Rect = new Rect(0, 0, metricsWidth, metricsHeight)
            };

            return rect;
        }

        /// <summary>
        /// Draws characters left to right from (x, y) inside the dispatcher, tinting each white
        /// glyph with color through alpha blending.
        /// </summary>
        public static void DrawString(this WriteableBitmap bmp, string text, int x, int y, string fontName, int size,
            Color color, FontStyle fontStyle, FontWeight weight)
        {
            DispatcherHelper.SafeDispatch(() =>
            {
                var font = GetFont(fontStyle, weight);
                double px = x;

                foreach (var c in text)
                {
                    // Whitespace only moves the pen forward; nothing is blitted.
                    if (Char.IsWhiteSpace(c))
                    {
                        var fontMetrics = GetFontMetricsRect(c, font);
                        px += fontMetrics.Width +
                              SpaceBetweenLetters;
                        continue;
                    }

                    // In the uncached branch, GetFontMetricsRect runs before font.Metrics[c] is
                    // read for the height, since C# evaluates arguments left to right.
                    var destRect = font.Metrics.ContainsKey(c)
                        ? new Rect(px, y, font.Metrics[c].Rect.Width, font.Metrics[c].Rect.Height)
                        : new Rect(px, y, GetFontMetricsRect(c, font).Width, font.Metrics[c].Rect.Height);

                    bmp.Blit(destRect, font.Metrics[c].Image, font.Metrics[c].Rect, color, WriteableBitmapExtensions.BlendMode.Alpha);

                    px += destRect.Width + SpaceBetweenLetters;
                }
            });
        }

        #endregion

        /// <summary>
        /// One registered style and weight pair, with its per-character glyph cache.
        /// </summary>
        public class FontInfo
        {
            #region Constructors: Public

            public FontInfo(WriteableBitmap image, string name, Dictionary<char, FontMetrics> metrics, int size,
                FontStyle style, FontWeight weight)
            {
                Image = image;
                Metrics = metrics;
                Size = size;
                Style = style;
                Weight = weight;
                Name = name;
            }

            #endregion

            #region Properties: Public

            public WriteableBitmap Image { get; private set; }
            /// <summary>
            /// Keyed by character and filled by GetFontMetricsRect as characters are first used.
            /// </summary>
            public Dictionary<char, FontMetrics> Metrics { get; private set; }
            public int Size { get; private set; }
            public FontStyle Style { get; private set; }
            public FontWeight Weight { get; private set; }
            public string Name { get; private set; }

            #endregion
        }
    }
}
