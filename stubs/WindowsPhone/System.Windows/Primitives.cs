// Stand-in for the Windows Phone 8 SDK's System.Windows value types and enums: Size, Rect, Point,
// Thickness, Duration, GridLength, FontStyle/FontStyles, FontWeight/FontWeights, Visibility,
// HorizontalAlignment and VerticalAlignment. Plain values with value equality; enum names as on the
// phone, since settings keep them by name.
using System;
using System.Globalization;

namespace System.Windows
{
    public struct Size
    {
        /// <summary>
        /// Unlike the phone's Size, which throws on a negative width or height, this constructor
        /// and the setters store any value.
        /// </summary>
        public Size(double width, double height)
            : this()
        {
            Width = width;
            Height = height;
        }

        public static Size Empty
        {
            get { return new Size(double.NegativeInfinity, double.NegativeInfinity); }
        }

        public double Width { get; set; }
        public double Height { get; set; }

        public static bool operator ==(Size a, Size b)
        {
            return a.Width == b.Width && a.Height == b.Height;
        }

        public static bool operator !=(Size a, Size b)
        {
            return !(a == b);
        }

        public override bool Equals(object o)
        {
            return o is Size && (Size)o == this;
        }

        public override int GetHashCode()
        {
            return Width.GetHashCode() ^ Height.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1}", Width, Height);
        }
    }

    public struct Point
    {
        public Point(double x, double y)
            : this()
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        public static bool operator ==(Point a, Point b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(Point a, Point b)
        {
            return !(a == b);
        }

        public override bool Equals(object o)
        {
            return o is Point && (Point)o == this;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y);
        }
    }

    public struct Rect
    {
        /// <summary>
        /// Unlike the phone's Rect, which throws on a negative width or height, any value is stored
        /// here.
        /// </summary>
        public Rect(double x, double y, double width, double height)
            : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public double Left
        {
            get { return X; }
        }

        public double Top
        {
            get { return Y; }
        }

        public double Right
        {
            get { return X + Width; }
        }

        public double Bottom
        {
            get { return Y + Height; }
        }

        public static bool operator ==(Rect a, Rect b)
        {
            return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
        }

        public static bool operator !=(Rect a, Rect b)
        {
            return !(a == b);
        }

        public override bool Equals(object o)
        {
            return o is Rect && (Rect)o == this;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode() ^ Width.GetHashCode() ^ Height.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", X, Y, Width, Height);
        }
    }

    public struct Thickness
    {
        public Thickness(double uniformLength)
            : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
            : this()
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public static bool operator ==(Thickness a, Thickness b)
        {
            return a.Left == b.Left && a.Top == b.Top && a.Right == b.Right && a.Bottom == b.Bottom;
        }

        public static bool operator !=(Thickness a, Thickness b)
        {
            return !(a == b);
        }

        public override bool Equals(object o)
        {
            return o is Thickness && (Thickness)o == this;
        }

        public override int GetHashCode()
        {
            return Left.GetHashCode() ^ Top.GetHashCode() ^ Right.GetHashCode() ^ Bottom.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Right, Bottom);
        }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan)
            : this()
        {
            TimeSpan = timeSpan;
        }

        /// <summary>
        /// Automatic is just the default struct, so its TimeSpan reads as zero and it looks the
        /// same as a zero-length Duration. On the phone, reading TimeSpan from Automatic throws and
        /// Automatic is a distinct value.
        /// </summary>
        public static Duration Automatic
        {
            get { return new Duration(); }
        }

        public TimeSpan TimeSpan { get; private set; }

        public static implicit operator Duration(TimeSpan timeSpan)
        {
            return new Duration(timeSpan);
        }
    }

    public enum GridUnitType
    {
        Auto,
        Pixel,
        Star
    }

    public struct GridLength
    {
        public GridLength(double pixels)
            : this(pixels, GridUnitType.Pixel)
        {
        }

        public GridLength(double value, GridUnitType type)
            : this()
        {
            Value = value;
            GridUnitType = type;
        }

        public static GridLength Auto
        {
            get { return new GridLength(1, GridUnitType.Auto); }
        }

        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }

        public bool IsStar
        {
            get { return GridUnitType == GridUnitType.Star; }
        }

        public bool IsAuto
        {
            get { return GridUnitType == GridUnitType.Auto; }
        }

        public override string ToString()
        {
            if (IsAuto)
            {
                return "Auto";
            }
            var value = Value.ToString(CultureInfo.InvariantCulture);
            return IsStar ? (Value == 1 ? "*" : value + "*") : value;
        }
    }

    /// <summary>
    /// A font style; two styles are equal when they are the same style.
    /// </summary>
    public struct FontStyle
    {
        private readonly int _style;

        internal FontStyle(int style)
        {
            _style = style;
        }

        public static bool operator ==(FontStyle left, FontStyle right)
        {
            return left._style == right._style;
        }

        public static bool operator !=(FontStyle left, FontStyle right)
        {
            return !(left == right);
        }

        public override bool Equals(object o)
        {
            return o is FontStyle && (FontStyle)o == this;
        }

        public override int GetHashCode()
        {
            return _style;
        }

        public override string ToString()
        {
            return _style == 0 ? "Normal" : _style == 1 ? "Oblique" : "Italic";
        }
    }

    public static class FontStyles
    {
        public static FontStyle Normal
        {
            get { return new FontStyle(0); }
        }

        public static FontStyle Italic
        {
            get { return new FontStyle(2); }
        }
    }

    /// <summary>
    /// A font weight (its OpenType weight); two weights are equal when the numbers are.
    /// </summary>
    public struct FontWeight
    {
        private readonly int _weight;

        internal FontWeight(int weight)
        {
            _weight = weight;
        }

        internal int Weight
        {
            get { return _weight == 0 ? 400 : _weight; }
        }

        public static bool operator ==(FontWeight left, FontWeight right)
        {
            return left.Weight == right.Weight;
        }

        public static bool operator !=(FontWeight left, FontWeight right)
        {
            return !(left == right);
        }

        public override bool Equals(object o)
        {
            return o is FontWeight && (FontWeight)o == this;
        }

        public override int GetHashCode()
        {
            return Weight;
        }

        public override string ToString()
        {
            return Weight == 700 ? "Bold" : Weight == 400 ? "Normal" : Weight.ToString(CultureInfo.InvariantCulture);
        }
    }

    public static class FontWeights
    {
        public static FontWeight Normal
        {
            get { return new FontWeight(400); }
        }

        public static FontWeight Bold
        {
            get { return new FontWeight(700); }
        }
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        Stretch
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch
    }
}
