// Stand-in for the Windows Phone 8 SDK's System.Windows.Media: Color, Colors, brushes, FontFamily,
// ImageSource, Stretch, transforms, geometries, projections and VisualTreeHelper. Plain holders of
// what is set; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Markup;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public static bool operator ==(Color x, Color y)
        {
            return x.A == y.A && x.R == y.R && x.G == y.G && x.B == y.B;
        }

        public static bool operator !=(Color x, Color y)
        {
            return !(x == y);
        }

        public override bool Equals(object o)
        {
            return o is Color && (Color)o == this;
        }

        public override int GetHashCode()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    public static class Colors
    {
        public static Color Black
        {
            get { return Color.FromArgb(0xff, 0, 0, 0); }
        }

        public static Color White
        {
            get { return Color.FromArgb(0xff, 0xff, 0xff, 0xff); }
        }

        public static Color Red
        {
            get { return Color.FromArgb(0xff, 0xff, 0, 0); }
        }

        public static Color Transparent
        {
            get { return Color.FromArgb(0, 0xff, 0xff, 0xff); }
        }
    }

    public enum Stretch
    {
        None,
        Fill,
        Uniform,
        UniformToFill
    }

    public class FontFamily
    {
        public FontFamily(string familyName)
        {
            Source = familyName;
        }

        public string Source { get; private set; }

        public override bool Equals(object o)
        {
            var other = o as FontFamily;
            return other != null && other.Source == Source;
        }

        public override int GetHashCode()
        {
            return Source == null ? 0 : Source.GetHashCode();
        }

        public override string ToString()
        {
            return Source;
        }
    }

    public abstract class ImageSource : DependencyObject
    {
    }

    /// <summary>
    /// Brush can be created directly in this stub, while on the phone Brush is abstract and only
    /// its subclasses are made.
    /// </summary>
    public class Brush : DependencyObject
    {
        public double Opacity { get; set; } = 1.0;
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public abstract class TileBrush : Brush
    {
        public Stretch Stretch { get; set; } = Stretch.Fill;
    }

    public sealed class ImageBrush : TileBrush
    {
        public ImageSource ImageSource { get; set; }
    }

    #region Transforms

    public abstract class Transform : DependencyObject
    {
    }

    public sealed class TranslateTransform : Transform
    {
        public static readonly DependencyProperty XProperty =
            DependencyProperty.Register("X", typeof(double), typeof(TranslateTransform), new PropertyMetadata(0.0));

        public static readonly DependencyProperty YProperty =
            DependencyProperty.Register("Y", typeof(double), typeof(TranslateTransform), new PropertyMetadata(0.0));

        public double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }

        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }
    }

    public sealed class CompositeTransform : Transform
    {
        /// <summary>
        /// These are plain properties here, not dependency properties as on the phone, so GetValue,
        /// SetValue and animations cannot reach them.
        /// </summary>
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double Rotation { get; set; }
        public double TranslateX { get; set; }
        public double TranslateY { get; set; }
    }

    #endregion

    #region Projections

    public abstract class Projection : DependencyObject
    {
    }

    public sealed class PlaneProjection : Projection
    {
        public static readonly DependencyProperty RotationYProperty =
            DependencyProperty.Register("RotationY", typeof(double), typeof(PlaneProjection), new PropertyMetadata(0.0));

        public double RotationY
        {
            get { return (double)GetValue(RotationYProperty); }
            set { SetValue(RotationYProperty, value); }
        }
    }

    #endregion

    #region Geometry

    public abstract class Geometry : DependencyObject
    {
    }

    public sealed class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }
    }

    public sealed class PathGeometry : Geometry
    {
        private readonly PathFigureCollection _figures = new PathFigureCollection();

        public PathFigureCollection Figures
        {
            get { return _figures; }
        }
    }

    [ContentProperty("Segments")]
    public sealed class PathFigure : DependencyObject
    {
        private readonly PathSegmentCollection _segments = new PathSegmentCollection();

        public PathSegmentCollection Segments
        {
            get { return _segments; }
        }

        public Point StartPoint { get; set; }
        public bool IsClosed { get; set; }
    }

    public abstract class PathSegment : DependencyObject
    {
    }

    public sealed class PolyLineSegment : PathSegment
    {
        private readonly PointCollection _points = new PointCollection();

        public PointCollection Points
        {
            get { return _points; }
        }
    }

    public sealed class PathFigureCollection : List<PathFigure>
    {
    }

    public sealed class PathSegmentCollection : List<PathSegment>
    {
    }

    public sealed class PointCollection : List<Point>
    {
    }

    #endregion

    /// <summary>
    /// Walks the element tree: the children of an element are what it holds (panel children,
    /// border child, content, items that are elements, popup child).
    /// </summary>
    public static class VisualTreeHelper
    {
        /// <summary>
        /// The phone's VisualTreeHelper returns visual children, including the elements a control
        /// template builds. Here the index runs straight over ChildElements instead, so a control's
        /// content comes back without any template parts. A reference that is not a UIElement fails
        /// the cast.
        /// </summary>
        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return ((UIElement)reference).ChildElements.ElementAt(childIndex);
        }
    }
}
