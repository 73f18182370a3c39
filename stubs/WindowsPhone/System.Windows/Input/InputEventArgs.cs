// Stand-in for the Windows Phone 8 SDK's System.Windows.Input event arguments: MouseEventArgs,
// MouseButtonEventArgs, the Manipulation*EventArgs and their handler delegates. A position is kept
// relative to the element the event was raised on; GetPosition converts it by the elements' offsets.
using System;

namespace System.Windows.Input
{
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class MouseEventArgs : RoutedEventArgs
    {
        private readonly UIElement _source;
        private readonly Point _position;

        public MouseEventArgs(UIElement source, Point position)
        {
            _source = source;
            _position = position;
            OriginalSource = source;
        }

        public bool Handled { get; set; }

        /// <summary>
        /// The position relative to the element given, or to the root when null.
        /// </summary>
        public Point GetPosition(UIElement relativeTo)
        {
            return Relative(_source, _position, relativeTo);
        }

        internal static Point Relative(UIElement source, Point position, UIElement relativeTo)
        {
            if (source == null || relativeTo == source)
            {
                return position;
            }
            var from = source.OffsetInRoot();
            var x = position.X + from.X;
            var y = position.Y + from.Y;
            if (relativeTo != null)
            {
                var to = relativeTo.OffsetInRoot();
                x -= to.X;
                y -= to.Y;
            }
            return new Point(x, y);
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public MouseButtonEventArgs(UIElement source, Point position)
            : base(source, position)
        {
        }
    }

    public sealed class ManipulationStartedEventArgs : RoutedEventArgs
    {
        public Point ManipulationOrigin { get; private set; }
        public bool Handled { get; set; }
    }

    public sealed class ManipulationCompletedEventArgs : RoutedEventArgs
    {
    }
}
