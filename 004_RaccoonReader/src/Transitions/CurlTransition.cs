/*
 * Draws a page-curl effect across three rotating page containers. The page being turned is clipped
 * to its unfolded part, and a gray polygon on top draws the folded-back flap. Attach wires the
 * containers, the shared clip geometry and the polygon into the panel, and ShowPageTransition does
 * nothing until it has run; Detach undoes this. Each ShowPageTransition call restacks the pages by
 * drag direction, derives the folded corner from fraction, and rebuilds the clip and flap points
 * in place.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace RaccoonReader.Transitions
{
    // This transition only supports showing one page at a time, and assumes that the rendering is synchronous.
    public class CurlTransition : PageTransition
    {
        private const bool CurlFromTop = true;

        // R1 = Page width / Page height
        private const double R1 = 5.0/15.0;

        // R = Page height / Radius of page curl arc
        private const double R = 25.0 / 15.0;

        /// <summary>
        /// Set by Attach and cleared by Detach; ShowPageTransition returns early while it is false.
        /// </summary>
        private bool _isAttached;
        private Panel _containerPanel;
        /// <summary>
        /// Three slots indexed modulo 3 from baseIndex, so pages rotate through them.
        /// </summary>
        private readonly FrameworkElement[] _pageContainers = new FrameworkElement[3];
        /// <summary>
        /// One clip geometry reused every frame; _clipGeometryOwner tracks which container holds
        /// it.
        /// </summary>
        private readonly PathGeometry _pathGeometry = new PathGeometry();
        private readonly PathFigure _pathFigure = new PathFigure { IsClosed = true };
        private readonly PolyLineSegment _polylineSegment = new PolyLineSegment();
        private readonly Polygon _polygon = new Polygon
        {
            Stroke = new SolidColorBrush(Colors.Black),
            Fill = new SolidColorBrush(Color.FromArgb(255, 0xE0, 0xE0, 0xE0)),
            Visibility = Visibility.Collapsed,
        };
        /// <summary>
        /// Index of the container currently clipped by _pathGeometry, or -1 for none.
        /// </summary>
        private int _clipGeometryOwner = -1;

        public override void Attach(Panel containerPanel, FrameworkElement pageContainer0, FrameworkElement pageContainer1, FrameworkElement pageContainer2)
        {
            _containerPanel = containerPanel;
            _pageContainers[0] = pageContainer0;
            _pageContainers[1] = pageContainer1;
            _pageContainers[2] = pageContainer2;

            // Chaining segment to figure to geometry lets later point edits reshape the clip
            // without rebuilding it.
            _pathFigure.Segments.Add(_polylineSegment);
            _pathGeometry.Figures.Add(_pathFigure);
            // Keeps the flap above the pages, which get z-indexes 1 to 3.
            Canvas.SetZIndex(_polygon, 4);
            containerPanel.Children.Add(_polygon);
            _isAttached = true;
        }

        public override void Detach()
        {
            if (_isAttached)
            {
                for (int i = 0; i < _pageContainers.Length; i++)
                {
                    _pageContainers[i].Clip = null;
                }
                _containerPanel.Children.Remove(_polygon);
                _isAttached = false;
            }
            
        }

        private double Width { get; set; }
        private double Height { get; set; }


        /// <summary>
        /// Reads Width, so it must be set for the current frame before this is called.
        /// </summary>
        private double GetRightX(double x)
        {
            return IsXInverted ? Width - x : x;
        }

        private double GetRightY(double y)
        {
            return IsYInverted ? Height - y : y;
        }
        protected override void ShowPageTransition(int baseIndex, double fraction)
        {
            int rightIndex = (baseIndex + 1) % 3;
            int nextIndex = (baseIndex + 2) % 3;

            int offsetPageIndex = 0;

            // Fraction 0.25 gives asin(0.6)·0.5; fraction -0.25 gives asin(0.6)·(-0.5), the same
            // angle as forward fraction 0.75.
            double angle = Math.Asin(0.6);

            if (!_isAttached)
                return;

            // Stack pages to hide one behind of the other while transition.
            if (fraction >= 0)
            {
                // Forward drag: the current page sits on top and is the one curled.
                Canvas.SetZIndex(_pageContainers[nextIndex], 1);
                Canvas.SetZIndex(_pageContainers[rightIndex], 2);
                Canvas.SetZIndex(_pageContainers[baseIndex], 3);

                offsetPageIndex = baseIndex;

                angle *= (1 - 2 * fraction);
            }
            else
            {
                // Backward drag: the page at (baseIndex + 2) % 3 goes on top and is curled
                // instead.
                Canvas.SetZIndex(_pageContainers[rightIndex], 1);
                Canvas.SetZIndex(_pageContainers[baseIndex], 2);
                Canvas.SetZIndex(_pageContainers[nextIndex], 3);

                offsetPageIndex = nextIndex;

                angle *= (-1 - 2 * fraction);
            }

            // Hide polygon and remove pathGeometry
            if (fraction == 0)
            {
                if (_clipGeometryOwner != -1)
                {
                    _pageContainers[_clipGeometryOwner].Clip = null;
                    _clipGeometryOwner = -1;
                }

                _polygon.Visibility = Visibility.Collapsed;
                return;
            }

            double W = _pageContainers[offsetPageIndex].ActualWidth;
            double H = _pageContainers[offsetPageIndex].ActualHeight;
            // Stored before any GetRightX/GetRightY call below, since those read them.
            Width = W;
            Height = H;

            // (X_r, Y_r) - coordinates of point which radius of page curl arc depends on.
            double x_r = W * R*Math.Sin(angle);
            // At angle asin(0.6) (sin 0.6, cos 0.8) this gives (W, H), the corner itself; at angle
            // 0 (fraction 0.5) it gives (0, 2H/3).
            double y_r = H * (7.0 / 3.0 - R * Math.Cos(angle));

            // Perpendicular to the page edge "from the top".
            // a*X + b*Y + c = 0
            double c1 = (W * W - x_r * x_r - Math.Pow(H - y_r, 2)) / (2 * (W - x_r));

            // Perpendicular to the page edge "from the left".
            // a*X + b*Y + c = 0
            double c2 = (H * H - y_r * y_r - Math.Pow(W - x_r, 2)) / (2 * (H - y_r));

            // Y coordinate for curl origin point.
            double y = H;

            // Inverted Y axis which direction vector.
            double yMul = -1;

            // Clear all path items
            _polylineSegment.Points.Clear();

            // Add points to curve path.
            // If we consider user's dragging "from the top" we must inverse all Points by Y-axe.
            _pathFigure.StartPoint = new Point(GetRightX(0), GetRightY(y));

            // Create curl polygon
            _polygon.Points.Clear();

            // c1 is the x on edge y = H, and c2 the y on edge x = W, equidistant from corner (W,
            // H) and folded point (x_r, y_r), i.e. where the fold line crosses those edges. When
            // y_r equals H with a nonzero numerator, c2 is infinite and this block is skipped.
            if (!double.IsInfinity(c2))
            {
                // Fold line meets edge x = W inside the page, so the flap is a triangle.
                if (c2 > 0)
                {
                    // Page y is drawn as H - y, so page y = 0 lands on the bottom edge and y = H
                    // on the top.
                    _polylineSegment.Points.Add(new Point(GetRightX(W), GetRightY(y)));
                    _polylineSegment.Points.Add(new Point(GetRightX(W), GetRightY(y + yMul * c2)));

                    _polygon.Points.Add(new Point(GetRightX(W), GetRightY(y + yMul * c2)));
                }
                else
                {
                    // Extends the line through (c1, H) and (W, c2) to page y = 0 by similar
                    // triangles.
                    double k3 = (W - c1) * c2 / (H - c2);

                    double pointX = k3 + W;
                    _polylineSegment.Points.Add(new Point(GetRightX(pointX), GetRightY(y)));

                    // (W, c2) lies on the fold line, so edge x = W reflects to a line from (x_r,
                    // y_r) through it; stepping H along that gives (x, yy), the folded image of
                    // corner (W, 0).
                    Point d = new Point(W - x_r, c2 - y_r);
                    double length = Math.Sqrt(d.X * d.X + d.Y * d.Y);

                    double x = x_r + H * d.X / length;
                    double yy = y_r + H * d.Y / length;

                    _polygon.Points.Add(new Point(GetRightX(pointX), GetRightY(y)));
                    _polygon.Points.Add(new Point(GetRightX(x), GetRightY(y + yMul * yy)));
                }

                // Closes the clip along edge y = H back to x = 0, keeping the unfolded part.
                _polylineSegment.Points.Add(new Point(GetRightX(c1), GetRightY(y + yMul * H)));
                _polylineSegment.Points.Add(new Point(GetRightX(0), GetRightY(y + yMul * H)));

                // When drag direction flips, the geometry moves to another container, so the old
                // owner's clip is removed.
                if (_clipGeometryOwner != -1 && _clipGeometryOwner != offsetPageIndex)
                {
                    _pageContainers[_clipGeometryOwner].Clip = null;
                }

                _pageContainers[offsetPageIndex].Clip = _pathGeometry;
                _clipGeometryOwner = offsetPageIndex;

                // The flap ends with the folded corner and the fold point c1.
                _polygon.Points.Add(new Point(GetRightX(x_r), GetRightY(y + yMul * y_r)));
                _polygon.Points.Add(new Point(GetRightX(c1), GetRightY(y + yMul * H)));
                _polygon.Visibility = Visibility.Visible;
            }
        }
    }
}
