// Stand-in for the Windows Phone 8 SDK's System.Windows.Controls text elements: TextBlock, TextBox,
// PasswordBox and their events. A TextBlock measures its text by a fixed rule (an advance per
// character from its class, size, style and weight, and a line height of 4/3 of the size), which
// stands in for the phone's font metrics.
using System;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    [ContentProperty("Text")]
    public sealed class TextBlock : FrameworkElement
    {
        /// <summary>
        /// The phone's normal font size (PhoneFontSizeNormal).
        /// </summary>
        internal const double DefaultFontSize = 20.0;

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof(double), typeof(TextBlock), new PropertyMetadata(DefaultFontSize));

        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), new PropertyMetadata(null));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value ?? string.Empty); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        /// <summary>
        /// FontFamily, FontStyle and FontWeight are plain properties in this stub, unlike
        /// Silverlight's TextBlock, where they are dependency properties. Styles, bindings and
        /// SetValue therefore cannot reach them here. FontFamily has no effect on size, because
        /// AdvanceFor reads only the style and weight.
        /// </summary>
        public FontFamily FontFamily { get; set; } = new FontFamily("Segoe WP");
        public FontStyle FontStyle { get; set; } = FontStyles.Normal;
        public FontWeight FontWeight { get; set; } = FontWeights.Normal;

        /// <summary>
        /// The widest line's advance and the height of all lines.
        /// </summary>
        internal override Size MeasureContent()
        {
            var lines = Text.Split('\n');
            double width = 0;
            foreach (var line in lines)
            {
                double lineWidth = 0;
                foreach (var c in line)
                {
                    if (c != '\r')
                    {
                        lineWidth += AdvanceFor(c, FontSize, FontStyle, FontWeight);
                    }
                }
                width = Math.Max(width, lineWidth);
            }
            var height = lines.Length * LineHeightFor(FontSize);
            return new Size(width, height);
        }

        /// <summary>
        /// The advance of one character: narrow signs and letters 0.3 of the size, wide letters
        /// 0.85, capitals 0.65, digits 0.55, others 0.5; bold is a tenth wider, italic a twentieth.
        /// </summary>
        internal static double AdvanceFor(char c, double fontSize, FontStyle style, FontWeight weight)
        {
            double factor;
            if (char.IsWhiteSpace(c) || "iljtfrI!|.,:;'`\"()[]".IndexOf(c) >= 0)
            {
                factor = 0.3;
            }
            else if ("mwMW@Шшщ".IndexOf(c) >= 0)
            {
                factor = 0.85;
            }
            else if (char.IsUpper(c))
            {
                factor = 0.65;
            }
            else if (char.IsDigit(c))
            {
                factor = 0.55;
            }
            else
            {
                factor = 0.5;
            }
            if (weight == FontWeights.Bold)
            {
                factor *= 1.1;
            }
            if (style == FontStyles.Italic)
            {
                factor *= 1.05;
            }
            return factor * fontSize;
        }

        internal static double LineHeightFor(double fontSize)
        {
            return fontSize * 4 / 3;
        }
    }

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata(string.Empty, OnTextChanged));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value ?? string.Empty); }
        }

        public event TextChangedEventHandler TextChanged;

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var handler = ((TextBox)d).TextChanged;
            if (handler != null)
            {
                handler(d, new TextChangedEventArgs { OriginalSource = d });
            }
        }
    }

    public sealed class PasswordBox : Control
    {
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof(string), typeof(PasswordBox), new PropertyMetadata(string.Empty, OnPasswordChanged));

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value ?? string.Empty); }
        }

        public event RoutedEventHandler PasswordChanged;

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var handler = ((PasswordBox)d).PasswordChanged;
            if (handler != null)
            {
                handler(d, new RoutedEventArgs { OriginalSource = d });
            }
        }
    }
}
