// Stand-in for the Windows Phone Toolkit's Microsoft.Phone.Controls types the app uses:
// GestureListener and GestureService (the gesture events, raised by the shell or a test through the
// listener's Raise... methods and the Tap/Drag helpers), the gesture event arguments, ListPicker and
// PerformanceProgressBar.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Microsoft.Phone.Controls
{
    public class GestureEventArgs : EventArgs
    {
        private readonly UIElement _source;
        private readonly Point _position;

        public GestureEventArgs(UIElement source, Point position)
        {
            _source = source;
            _position = position;
        }

        public object OriginalSource
        {
            get { return _source; }
        }

        public bool Handled { get; set; }

        /// <summary>
        /// Where the touch was, relative to the element given (or to the root when null).
        /// </summary>
        public Point GetPosition(UIElement relativeTo)
        {
            return System.Windows.Input.MouseEventArgs.Relative(_source, _position, relativeTo);
        }

    }

    public class DragStartedGestureEventArgs : GestureEventArgs
    {
        public DragStartedGestureEventArgs(UIElement source, Point position)
            : base(source, position)
        {
        }
    }

    public class DragDeltaGestureEventArgs : GestureEventArgs
    {
        public DragDeltaGestureEventArgs(UIElement source, Point position, double horizontalChange)
            : base(source, position)
        {
            HorizontalChange = horizontalChange;
        }

        public double HorizontalChange { get; private set; }
    }

    public class DragCompletedGestureEventArgs : GestureEventArgs
    {
        public DragCompletedGestureEventArgs(UIElement source, Point position)
            : base(source, position)
        {
        }
    }

    public class FlickGestureEventArgs : GestureEventArgs
    {
        public FlickGestureEventArgs(UIElement source, Point position, double horizontalVelocity, double verticalVelocity)
            : base(source, position)
        {
            HorizontalVelocity = horizontalVelocity;
            VerticalVelocity = verticalVelocity;
        }

        public double HorizontalVelocity { get; private set; }
        public double VerticalVelocity { get; private set; }

        /// <summary>
        /// The flick's direction in degrees, 0 to the right, 90 downwards.
        /// </summary>
        public double Angle
        {
            get
            {
                var angle = Math.Atan2(VerticalVelocity, HorizontalVelocity) * 180 / Math.PI;
                return angle < 0 ? angle + 360 : angle;
            }
        }
    }

    /// <summary>
    /// The toolkit's gesture events of one element.
    /// </summary>
    public class GestureListener : DependencyObject
    {
        /// <summary>
        /// The element the listener is attached to.
        /// </summary>
        public UIElement Element { get; internal set; }

        public event EventHandler<GestureEventArgs> GestureBegin;
        public event EventHandler<GestureEventArgs> GestureCompleted;
        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<DragStartedGestureEventArgs> DragStarted;
        public event EventHandler<DragDeltaGestureEventArgs> DragDelta;
        public event EventHandler<DragCompletedGestureEventArgs> DragCompleted;

        public void RaiseGestureBegin(double x, double y)
        {
            Raise(GestureBegin, new GestureEventArgs(Element, new Point(x, y)));
        }

        public void RaiseGestureCompleted(double x, double y)
        {
            Raise(GestureCompleted, new GestureEventArgs(Element, new Point(x, y)));
        }

        public void RaiseTap(double x, double y)
        {
            Raise(Tap, new GestureEventArgs(Element, new Point(x, y)));
        }

        public void RaiseDragStarted(double x, double y)
        {
            Raise(DragStarted, new DragStartedGestureEventArgs(Element, new Point(x, y)));
        }

        public void RaiseDragDelta(double x, double y, double horizontalChange)
        {
            Raise(DragDelta, new DragDeltaGestureEventArgs(Element, new Point(x, y), horizontalChange));
        }

        public void RaiseDragCompleted(double x, double y)
        {
            Raise(DragCompleted, new DragCompletedGestureEventArgs(Element, new Point(x, y)));
        }

        /// <summary>
        /// A whole tap at (x, y): GestureBegin, Tap, GestureCompleted.
        /// </summary>
        public void PerformTap(double x, double y)
        {
            RaiseGestureBegin(x, y);
            RaiseTap(x, y);
            RaiseGestureCompleted(x, y);
        }

        /// <summary>
        /// A whole drag from (x, y) by (dx, dy): GestureBegin, DragStarted, DragDelta,
        /// DragCompleted, GestureCompleted.
        /// </summary>
        public void PerformDrag(double x, double y, double dx, double dy)
        {
            RaiseGestureBegin(x, y);
            RaiseDragStarted(x, y);
            RaiseDragDelta(x + dx, y + dy, dx);
            RaiseDragCompleted(x + dx, y + dy);
            RaiseGestureCompleted(x + dx, y + dy);
        }

        private void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null)
            {
                handler(Element, args);
            }
        }
    }

    public static class GestureService
    {
        public static readonly DependencyProperty GestureListenerProperty =
            DependencyProperty.RegisterAttached("GestureListener", typeof(GestureListener), typeof(GestureService), new PropertyMetadata(null));

        /// <summary>
        /// The element's listener, made and attached when it has none yet.
        /// </summary>
        public static GestureListener GetGestureListener(DependencyObject obj)
        {
            var listener = (GestureListener)obj.GetValue(GestureListenerProperty);
            if (listener == null)
            {
                listener = new GestureListener();
                SetGestureListener(obj, listener);
            }
            return listener;
        }

        public static void SetGestureListener(DependencyObject obj, GestureListener value)
        {
            if (value != null)
            {
                value.Element = obj as UIElement;
            }
            obj.SetValue(GestureListenerProperty, value);
        }
    }

    /// <summary>
    /// A drop-down list: Items or ItemsSource with a selected item kept in step with its index.
    /// </summary>
    public class ListPicker : Selector
    {
        public object Header { get; set; }

        internal override void KeepSelection()
        {
            // A picker always shows a choice: an item that left the list is replaced by the one now
            // at its place (a relabelled list keeps its choice), else by the first.
            var selected = SelectedItem;
            if (Items.Count == 0)
            {
                SelectedItem = null;
            }
            else if (selected == null || Items.IndexOf(selected) < 0)
            {
                SelectedItem = Items[SelectedIndex >= 0 && SelectedIndex < Items.Count ? SelectedIndex : 0];
            }
            SelectedIndex = Items.IndexOf(SelectedItem);
        }
    }

    public class PerformanceProgressBar : ProgressBar
    {
    }
}
