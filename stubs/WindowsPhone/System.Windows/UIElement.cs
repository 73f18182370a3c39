// Stand-in for the Windows Phone 8 SDK's System.Windows.UIElement: visibility, opacity, transforms,
// clip, layout calls, and the mouse and manipulation events, which bubble up the Parent chain and are
// raised by the shell or a test through the public Raise... methods.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty OpacityProperty =
            DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));

        public static readonly DependencyProperty RenderTransformProperty =
            DependencyProperty.Register("RenderTransform", typeof(Transform), typeof(UIElement), new PropertyMetadata(null));

        public static readonly DependencyProperty ProjectionProperty =
            DependencyProperty.Register("Projection", typeof(Projection), typeof(UIElement), new PropertyMetadata(null));

        public static readonly DependencyProperty ClipProperty =
            DependencyProperty.Register("Clip", typeof(Geometry), typeof(UIElement), new PropertyMetadata(null));

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public Transform RenderTransform
        {
            get { return (Transform)GetValue(RenderTransformProperty); }
            set { SetValue(RenderTransformProperty, value); }
        }

        public Projection Projection
        {
            get { return (Projection)GetValue(ProjectionProperty); }
            set { SetValue(ProjectionProperty, value); }
        }

        public Geometry Clip
        {
            get { return (Geometry)GetValue(ClipProperty); }
            set { SetValue(ClipProperty, value); }
        }

        public Size RenderSize { get; internal set; }

        internal bool IsArranged { get; private set; }

        /// <summary>
        /// The element this one is placed in (Panel.Children, Border.Child, Content...).
        /// </summary>
        internal virtual UIElement ParentElement
        {
            get { return null; }
        }

        /// <summary>
        /// The elements placed in this one, in order.
        /// </summary>
        internal virtual IEnumerable<UIElement> ChildElements
        {
            get { yield break; }
        }

        /// <summary>
        /// The size MeasureCore returns is dropped, and no DesiredSize is kept for parents to read,
        /// unlike the phone's layout pass.
        /// </summary>
        public void Measure(Size availableSize)
        {
            MeasureCore(availableSize);
        }

        internal virtual Size MeasureCore(Size availableSize)
        {
            return new Size(0, 0);
        }

        /// <summary>
        /// RenderSize becomes the given rectangle's size as it stands, with no margin, alignment or
        /// child layout applied. The size-change callback runs at once, inside this call, instead
        /// of after a layout pass as on the phone.
        /// </summary>
        public void Arrange(Rect finalRect)
        {
            var old = RenderSize;
            RenderSize = new Size(finalRect.Width, finalRect.Height);
            IsArranged = true;
            if (old != RenderSize)
            {
                OnRenderSizeChanged(old, RenderSize);
            }
        }

        internal virtual void OnRenderSizeChanged(Size oldSize, Size newSize)
        {
        }

        #region Events

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseLeave;
        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        /// <summary>
        /// Raises MouseLeftButtonDown at the point (x, y) of this element; it bubbles to the
        /// parents until a handler sets Handled.
        /// </summary>
        public void RaiseMouseLeftButtonDown(double x, double y)
        {
            var args = new MouseButtonEventArgs(this, new Point(x, y));
            Bubble(e => e.MouseLeftButtonDown, args);
        }

        public void RaiseMouseLeftButtonUp(double x, double y)
        {
            var args = new MouseButtonEventArgs(this, new Point(x, y));
            Bubble(e => e.MouseLeftButtonUp, args);
        }

        public void RaiseMouseMove(double x, double y)
        {
            var args = new MouseEventArgs(this, new Point(x, y));
            BubbleMouse(e => e.MouseMove, args);
        }

        private void Bubble(Func<UIElement, MouseButtonEventHandler> select, MouseButtonEventArgs args)
        {
            for (var e = this; e != null && !args.Handled; e = e.ParentElement)
            {
                var handler = select(e);
                if (handler != null)
                {
                    handler(e, args);
                }
            }
        }

        private void BubbleMouse(Func<UIElement, MouseEventHandler> select, MouseEventArgs args)
        {
            for (var e = this; e != null && !args.Handled; e = e.ParentElement)
            {
                var handler = select(e);
                if (handler != null)
                {
                    handler(e, args);
                }
            }
        }

        /// <summary>
        /// Where this element's top left corner lies in its root: the sum of the Canvas.Left/Top and
        /// Margin offsets up the Parent chain.
        /// </summary>
        internal Point OffsetInRoot()
        {
            double x = 0, y = 0;
            for (var e = this; e != null; e = e.ParentElement)
            {
                var left = (double)e.GetValue(System.Windows.Controls.Canvas.LeftProperty);
                var top = (double)e.GetValue(System.Windows.Controls.Canvas.TopProperty);
                x += double.IsNaN(left) ? 0 : left;
                y += double.IsNaN(top) ? 0 : top;
                var fe = e as FrameworkElement;
                if (fe != null)
                {
                    x += fe.Margin.Left;
                    y += fe.Margin.Top;
                }
            }
            return new Point(x, y);
        }

        #endregion
    }
}
