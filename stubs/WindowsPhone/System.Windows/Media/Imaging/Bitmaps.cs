// Stand-in for the Windows Phone 8 SDK's System.Windows.Media.Imaging: BitmapSource, BitmapImage
// and WriteableBitmap. A BitmapImage reads only its size from the PNG, JPEG or
// GIF header of its stream (or of the app resource its relative URI names); a WriteableBitmap keeps
// premultiplied ARGB pixels, and Render places an element's images, text boxes and backgrounds on them.
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        private int _pixelWidth;
        private int _pixelHeight;

        public virtual int PixelWidth
        {
            get { return _pixelWidth; }
        }

        public virtual int PixelHeight
        {
            get { return _pixelHeight; }
        }

        internal void SetSize(int width, int height)
        {
            _pixelWidth = width;
            _pixelHeight = height;
        }

        /// <summary>
        /// Reads the picture's size from the stream's header; throws when the data is no PNG, JPEG
        /// or GIF.
        /// </summary>
        public virtual void SetSource(Stream streamSource)
        {
            int width, height;
            if (!ImageHeader.TryReadSize(streamSource, out width, out height))
            {
                throw new Exception("The image data could not be read.");
            }
            SetSize(width, height);
        }
    }

    public sealed class BitmapImage : BitmapSource
    {
        private Uri _uriSource;
        private bool _resolved;

        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource
        {
            get { return _uriSource; }
            set
            {
                _uriSource = value;
                _resolved = false;
            }
        }

        /// <summary>
        /// The width from the stream set, or from the app resource the relative UriSource names
        /// (read at first use); 0 for web addresses, which are not fetched.
        /// </summary>
        public override int PixelWidth
        {
            // The resource is read synchronously on the first size query, and no ImageOpened or
            // ImageFailed event is ever raised. On the phone, a BitmapImage decodes its picture
            // and reports the outcome through those events.
            get
            {
                Resolve();
                return base.PixelWidth;
            }
        }

        public override int PixelHeight
        {
            get
            {
                Resolve();
                return base.PixelHeight;
            }
        }

        /// <summary>
        /// Reads the size from the stream (0 x 0 when it cannot be read).
        /// </summary>
        public override void SetSource(Stream streamSource)
        {
            _resolved = true;
            int width, height;
            if (ImageHeader.TryReadSize(streamSource, out width, out height))
            {
                SetSize(width, height);
            }
            else
            {
                SetSize(0, 0);
            }
        }

        private void Resolve()
        {
            if (_resolved || _uriSource == null)
            {
                return;
            }
            _resolved = true;
            if (_uriSource.IsAbsoluteUri && !_uriSource.IsFile)
            {
                return;
            }
            try
            {
                var info = Application.GetResourceStream(_uriSource);
                if (info != null && info.Stream != null)
                {
                    using (info.Stream)
                    {
                        int width, height;
                        if (ImageHeader.TryReadSize(info.Stream, out width, out height))
                        {
                            SetSize(width, height);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A picture that cannot be found stays empty, as on the phone.
            }
        }
    }

    /// <summary>
    /// A bitmap of premultiplied ARGB pixels.
    /// </summary>
    public class WriteableBitmap : BitmapSource
    {
        private int[] _pixels;

        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            SetSize(pixelWidth, pixelHeight);
            _pixels = new int[Math.Max(0, pixelWidth) * Math.Max(0, pixelHeight)];
        }

        /// <summary>
        /// A bitmap of the element's size with the element rendered on it.
        /// </summary>
        public WriteableBitmap(UIElement element, Transform transform)
            : this(SizeOf(element, true), SizeOf(element, false))
        {
            Render(element, transform);
        }

        public int[] Pixels
        {
            get { return _pixels; }
        }

        public override void SetSource(Stream streamSource)
        {
            base.SetSource(streamSource);
            // Only the size comes from the stream. The new pixels are all zero (transparent),
            // unlike Silverlight, where SetSource decodes the picture into Pixels.
            _pixels = new int[PixelWidth * PixelHeight];
        }

        /// <summary>
        /// Does nothing here: Pixels is the only state, so edits to it take effect at once. In
        /// Silverlight, Invalidate is what makes changed Pixels show on screen.
        /// </summary>
        public void Invalidate()
        {
        }

        private static int SizeOf(UIElement element, bool width)
        {
            var fe = element as FrameworkElement;
            if (fe == null)
            {
                return 0;
            }
            var size = width ? fe.ActualWidth : fe.ActualHeight;
            return double.IsNaN(size) ? 0 : (int)Math.Ceiling(size);
        }

        /// <summary>
        /// Places the element on the pixels: panel and border backgrounds, images that carry pixels,
        /// and text as one box of the foreground color per visible character; the transform's
        /// translation and rotation apply.
        /// </summary>
        public void Render(UIElement element, Transform transform)
        {
            var painter = new Painter(this, transform);
            painter.Draw(element, 0, 0, true);
        }

        internal void BlendPixel(int x, int y, int color)
        {
            if (x < 0 || y < 0 || x >= PixelWidth || y >= PixelHeight)
            {
                return;
            }
            var index = y * PixelWidth + x;
            _pixels[index] = Blend(color, _pixels[index]);
        }

        internal static int Blend(int source, int destination)
        {
            var sa = (source >> 24) & 0xff;
            if (sa == 255)
            {
                return source;
            }
            if (sa == 0)
            {
                return destination;
            }
            var inverse = 255 - sa;
            var a = sa + (((destination >> 24) & 0xff) * inverse) / 255;
            var r = ((source >> 16) & 0xff) + (((destination >> 16) & 0xff) * inverse) / 255;
            var g = ((source >> 8) & 0xff) + (((destination >> 8) & 0xff) * inverse) / 255;
            var b = (source & 0xff) + ((destination & 0xff) * inverse) / 255;
            return (a << 24) | (r << 16) | (g << 8) | b;
        }

        internal static int Premultiplied(Color color)
        {
            var a = color.A;
            return (a << 24) | ((color.R * a / 255) << 16) | ((color.G * a / 255) << 8) | (color.B * a / 255);
        }

        /// <summary>
        /// Draws an element tree through a transform.
        /// </summary>
        private sealed class Painter
        {
            private readonly WriteableBitmap _target;
            private readonly double _cos = 1, _sin, _cx, _cy, _tx, _ty;

            public Painter(WriteableBitmap target, Transform transform)
            {
                _target = target;
                var translate = transform as TranslateTransform;
                var composite = transform as CompositeTransform;
                // Only a TranslateTransform and a CompositeTransform's rotation, center and
                // translation are honoured. A CompositeTransform's scale and skew, and every other
                // Transform type, leave the identity here, while Silverlight's Render applies any
                // transform.
                if (translate != null)
                {
                    _tx = translate.X;
                    _ty = translate.Y;
                }
                else if (composite != null)
                {
                    var angle = composite.Rotation * Math.PI / 180;
                    _cos = Math.Round(Math.Cos(angle), 12);
                    _sin = Math.Round(Math.Sin(angle), 12);
                    _cx = composite.CenterX;
                    _cy = composite.CenterY;
                    _tx = composite.TranslateX;
                    _ty = composite.TranslateY;
                }
            }

            public void Draw(UIElement element, double x, double y, bool root)
            {
                // An element is either skipped or drawn at full strength. Opacity between 0 and 1
                // is not applied, unlike Silverlight, which blends it in.
                if (element == null || element.Visibility != Visibility.Visible || element.Opacity <= 0)
                {
                    return;
                }
                var fe = element as FrameworkElement;
                // A child's place is only its parent's place plus Canvas.Left, Canvas.Top and
                // Margin. Alignment and the arrangement done by Grid or StackPanel are not
                // applied, as they would be in Silverlight, and a child's RenderTransform is
                // ignored.
                if (!root)
                {
                    var left = (double)element.GetValue(Canvas.LeftProperty);
                    var top = (double)element.GetValue(Canvas.TopProperty);
                    x += double.IsNaN(left) ? 0 : left;
                    y += double.IsNaN(top) ? 0 : top;
                    if (fe != null)
                    {
                        x += fe.Margin.Left;
                        y += fe.Margin.Top;
                    }
                }
                var width = fe != null ? fe.ActualWidth : 0;
                var height = fe != null ? fe.ActualHeight : 0;

                var panel = element as Panel;
                var border = element as Border;
                var background = panel != null ? panel.Background : border != null ? border.Background : null;
                // Only a SolidColorBrush background is drawn, over the element's whole ActualWidth
                // by ActualHeight. Gradient and image brushes and a Border's BorderBrush leave
                // nothing, where Silverlight paints them.
                var solid = background as SolidColorBrush;
                if (solid != null)
                {
                    Fill(x, y, width, height, Premultiplied(solid.Color));
                }

                var image = element as Image;
                if (image != null)
                {
                    DrawImage(image, x, y, width, height);
                }

                var text = element as TextBlock;
                if (text != null)
                {
                    DrawText(text, x, y);
                }

                var children = panel != null
                    ? panel.Children.OrderBy(c => (int)c.GetValue(Canvas.ZIndexProperty)).ToList()
                    : element.ChildElements.ToList();
                foreach (var child in children)
                {
                    Draw(child, x, y, false);
                }
            }

            private void DrawImage(Image image, double x, double y, double width, double height)
            {
                // A BitmapImage source draws nothing, because it carries no pixels in this stub.
                // On the phone the decoded picture would be rendered.
                var source = image.Source as WriteableBitmap;
                if (source == null || source.PixelWidth == 0 || source.PixelHeight == 0)
                {
                    return;
                }
                double w = source.PixelWidth, h = source.PixelHeight;
                if (image.Stretch != Stretch.None && width > 0 && height > 0)
                {
                    var sx = width / w;
                    var sy = height / h;
                    if (image.Stretch == Stretch.Uniform)
                    {
                        sx = sy = Math.Min(sx, sy);
                    }
                    else if (image.Stretch == Stretch.UniformToFill)
                    {
                        sx = sy = Math.Max(sx, sy);
                    }
                    w *= sx;
                    h *= sy;
                }
                for (var j = 0; j < (int)h; j++)
                {
                    var v = (int)(j * source.PixelHeight / h);
                    for (var i = 0; i < (int)w; i++)
                    {
                        var u = (int)(i * source.PixelWidth / w);
                        Plot(x + i, y + j, source._pixels[v * source.PixelWidth + u]);
                    }
                }
            }

            private void DrawText(TextBlock text, double x, double y)
            {
                var brush = text.Foreground as SolidColorBrush;
                if (brush == null || string.IsNullOrEmpty(text.Text))
                {
                    return;
                }
                var color = Premultiplied(brush.Color);
                var lineHeight = TextBlock.LineHeightFor(text.FontSize);
                var penY = y;
                foreach (var line in text.Text.Split('\n'))
                {
                    var penX = x;
                    foreach (var c in line)
                    {
                        var advance = TextBlock.AdvanceFor(c, text.FontSize, text.FontStyle, text.FontWeight);
                        if (!char.IsWhiteSpace(c))
                        {
                            // The ink of a character: the middle of its cell, from the x-height to
                            // the baseline.
                            Fill(penX + advance * 0.1, penY + lineHeight * 0.3, advance * 0.8, lineHeight * 0.5, color);
                        }
                        penX += advance;
                    }
                    penY += lineHeight;
                }
            }

            private void Fill(double x, double y, double width, double height, int color)
            {
                for (var j = 0; j < (int)Math.Ceiling(height); j++)
                {
                    for (var i = 0; i < (int)Math.Ceiling(width); i++)
                    {
                        Plot(x + i, y + j, color);
                    }
                }
            }

            private void Plot(double x, double y, int color)
            {
                // Rotation about the center, then the translation (CompositeTransform's order).
                var dx = x - _cx;
                var dy = y - _cy;
                var px = _cx + dx * _cos - dy * _sin + _tx;
                var py = _cy + dx * _sin + dy * _cos + _ty;
                _target.BlendPixel((int)Math.Floor(px), (int)Math.Floor(py), color);
            }
        }
    }

    /// <summary>
    /// The blit, fill and clear operations of the WriteableBitmapEx library, on the pixels.
    /// </summary>
    public static class WriteableBitmapExtensions
    {
        /// <summary>
        /// Only Alpha and None are offered. WriteableBitmapEx's BlendMode also has modes such as
        /// Additive, Subtractive, Multiply and Mask.
        /// </summary>
        public enum BlendMode
        {
            Alpha,
            None
        }

        public static void Clear(this WriteableBitmap bmp, Color color)
        {
            var value = WriteableBitmap.Premultiplied(color);
            var pixels = bmp.Pixels;
            for (var i = 0; i < pixels.Length; i++)
            {
                pixels[i] = value;
            }
        }

        /// <summary>
        /// Sets the pixels from (x1, y1) up to, not including, (x2, y2) to the color.
        /// </summary>
        public static void FillRectangle(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, Color color)
        {
            var value = WriteableBitmap.Premultiplied(color);
            var w = bmp.PixelWidth;
            x1 = Math.Max(0, x1);
            y1 = Math.Max(0, y1);
            x2 = Math.Min(w, x2);
            y2 = Math.Min(bmp.PixelHeight, y2);
            for (var y = y1; y < y2; y++)
            {
                for (var x = x1; x < x2; x++)
                {
                    bmp.Pixels[y * w + x] = value;
                }
            }
        }

        /// <summary>
        /// Copies sourceRect of source into destRect of bmp (scaled to fit), each source pixel
        /// tinted by the color (white leaves it as is), blended as the mode says.
        /// </summary>
        public static void Blit(this WriteableBitmap bmp, Rect destRect, WriteableBitmap source, Rect sourceRect, Color color, BlendMode blendMode)
        {
            if (source == null || destRect.Width <= 0 || destRect.Height <= 0 || sourceRect.Width <= 0 || sourceRect.Height <= 0)
            {
                return;
            }
            var tinted = color != Colors.White;
            var sw = source.PixelWidth;
            for (var j = 0; j < (int)destRect.Height; j++)
            {
                var dy = (int)destRect.Y + j;
                var sy = (int)(sourceRect.Y + j * sourceRect.Height / destRect.Height);
                if (dy < 0 || dy >= bmp.PixelHeight || sy < 0 || sy >= source.PixelHeight)
                {
                    continue;
                }
                for (var i = 0; i < (int)destRect.Width; i++)
                {
                    var dx = (int)destRect.X + i;
                    var sx = (int)(sourceRect.X + i * sourceRect.Width / destRect.Width);
                    if (dx < 0 || dx >= bmp.PixelWidth || sx < 0 || sx >= sw)
                    {
                        continue;
                    }
                    var pixel = source.Pixels[sy * sw + sx];
                    if (tinted)
                    {
                        var a = ((pixel >> 24) & 0xff) * color.A / 255;
                        var r = ((pixel >> 16) & 0xff) * color.R / 255 * color.A / 255;
                        var g = ((pixel >> 8) & 0xff) * color.G / 255 * color.A / 255;
                        var b = (pixel & 0xff) * color.B / 255 * color.A / 255;
                        pixel = (a << 24) | (r << 16) | (g << 8) | b;
                    }
                    var index = dy * bmp.PixelWidth + dx;
                    bmp.Pixels[index] = blendMode == BlendMode.None ? pixel : WriteableBitmap.Blend(pixel, bmp.Pixels[index]);
                }
            }
        }
    }

    /// <summary>
    /// Reads the width and height from a PNG, GIF or JPEG header.
    /// </summary>
    internal static class ImageHeader
    {
        public static bool TryReadSize(Stream stream, out int width, out int height)
        {
            width = height = 0;
            if (stream == null)
            {
                return false;
            }
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            var head = new byte[26];
            var read = ReadFully(stream, head, 0, head.Length);
            if (read >= 24 && head[0] == 0x89 && head[1] == (byte)'P' && head[2] == (byte)'N' && head[3] == (byte)'G')
            {
                width = (head[16] << 24) | (head[17] << 16) | (head[18] << 8) | head[19];
                height = (head[20] << 24) | (head[21] << 16) | (head[22] << 8) | head[23];
                return true;
            }
            if (read >= 10 && head[0] == (byte)'G' && head[1] == (byte)'I' && head[2] == (byte)'F')
            {
                width = head[6] | (head[7] << 8);
                height = head[8] | (head[9] << 8);
                return true;
            }
            if (read >= 4 && head[0] == 0xFF && head[1] == 0xD8)
            {
                return TryReadJpeg(stream, head, read, out width, out height);
            }
            return false;
        }

        private static bool TryReadJpeg(Stream stream, byte[] head, int read, out int width, out int height)
        {
            width = height = 0;
            var rest = new MemoryStream();
            rest.Write(head, 0, read);
            stream.CopyTo(rest);
            var data = rest.ToArray();
            var i = 2;
            while (i + 9 < data.Length)
            {
                if (data[i] != 0xFF)
                {
                    i++;
                    continue;
                }
                var marker = data[i + 1];
                if (marker == 0xFF)
                {
                    i++;
                    continue;
                }
                if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
                {
                    i += 2;
                    continue;
                }
                var length = (data[i + 2] << 8) | data[i + 3];
                var isFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                if (isFrame)
                {
                    height = (data[i + 5] << 8) | data[i + 6];
                    width = (data[i + 7] << 8) | data[i + 8];
                    return true;
                }
                i += 2 + length;
            }
            return false;
        }

        private static int ReadFully(Stream stream, byte[] buffer, int offset, int count)
        {
            var total = 0;
            while (total < count)
            {
                var n = stream.Read(buffer, offset + total, count - total);
                if (n <= 0)
                {
                    break;
                }
                total += n;
            }
            return total;
        }
    }
}
