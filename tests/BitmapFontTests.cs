using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RaccoonCore.Fonts;
using Xunit;

namespace RaccoonReader.Tests
{
    /// <summary>
    /// Job 26, the bitmap font: glyphs are measured once and drawn tinted where the pen is.
    /// </summary>
    [Collection("Phone")]
    public class BitmapFontTests
    {
        [Fact]
        public void MeasuresAndDrawsGlyphByGlyph()
        {
            // The test thread is the UI thread here, so the glyph rendering runs at once.
            Deployment.Current.Dispatcher.BindToCurrentThread();
            BitmapFont.EnsureFont("Georgia", 20);

            var a = BitmapFont.MeasureString("a", "Georgia", 20, FontStyles.Normal, FontWeights.Normal);
            var space = BitmapFont.MeasureString(" ", "Georgia", 20, FontStyles.Normal, FontWeights.Normal);
            var text = BitmapFont.MeasureString("a a", "Georgia", 20, FontStyles.Normal, FontWeights.Normal);
            Assert.True(a.Width > 0 && a.Height > 0);
            Assert.Equal(2 * a.Width + space.Width, text.Width);

            var bitmap = new WriteableBitmap(100, 40);
            bitmap.DrawString("a a", 0, 0, "Georgia", 20, Colors.Red, FontStyles.Normal, FontWeights.Normal);

            var red = Colors.Red;
            var inked = Enumerable.Range(0, bitmap.Pixels.Length).Where(i => bitmap.Pixels[i] != 0).Select(i => i % 100).ToList();
            Assert.NotEmpty(inked);
            Assert.All(inked, x => Assert.True(x < text.Width));
            // The space advances the pen without ink.
            Assert.DoesNotContain(inked, x => x >= a.Width && x < a.Width + space.Width);
            Assert.Contains(bitmap.Pixels, p => ((p >> 16) & 0xff) == red.R && (p & 0xff) == 0 && ((p >> 24) & 0xff) > 0);
        }
    }
}
