// Stand-in for the Windows Phone 8 SDK's System.Windows.Shapes Shape and Polygon (plain holders; not
// drawn), and the namespace System.Windows.Ink, which holds no type the app uses.
using System;
using System.Windows.Media;

namespace System.Windows.Shapes
{
    public abstract class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public Stretch Stretch { get; set; }
    }

    public sealed class Polygon : Shape
    {
        private PointCollection _points = new PointCollection();

        public PointCollection Points
        {
            get { return _points; }
            set { _points = value; }
        }
    }
}

namespace System.Windows.Ink
{
    /// <summary>
    /// Marks the namespace, which the app imports without using a type from it.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
