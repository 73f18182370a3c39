using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace RaccoonReader.Transitions
{
    /// <summary>
    /// Moves three page containers side by side with one translate transform each. The indices wrap
    /// modulo 3, so the three pages rotate as the user swipes.
    /// </summary>
    public class SlideTransition : PageTransition
    {
        /// <summary>
        /// Container for pages.
        /// </summary>
        private readonly FrameworkElement[] _pageContainers = new FrameworkElement[3];

        /// <summary>
        /// Transforms for pages.
        /// </summary>
        private readonly TranslateTransform[] _translateTransforms = new TranslateTransform[3];

        /// <summary>
        /// Specifies the duration of the animation in milliseconds.
        /// </summary>
        public override double AnimationDuration
        {
            get { return 500.0; }
        }

        /// <summary>
        /// Attaches specified <see cref="PageTransition"/> to the <see cref="PivotPager" />.
        /// </summary>
        public override void Attach(Panel containerPanel, FrameworkElement pageContainer0, FrameworkElement pageContainer1, FrameworkElement pageContainer2)
        {
            this._pageContainers[0] = pageContainer0;
            this._pageContainers[1] = pageContainer1;
            this._pageContainers[2] = pageContainer2;
            // Each container gets its own fresh transform, replacing any RenderTransform it had.
            for (int i = 0; i < 3; i++)
            {
                this._translateTransforms[i] = new TranslateTransform();
                this._pageContainers[i].RenderTransform = this._translateTransforms[i];
            }
        }

        /// <summary>
        /// Detaches <see cref="PageTransition"/> to the <see cref="PivotPager" />.
        /// </summary>
        public override void Detach()
        {
            // Detach clears the transforms and assumes Attach has filled all three slots;
            // otherwise an entry is null.
            foreach (var pageContainer in this._pageContainers)
            {
                pageContainer.RenderTransform = null;
            }
        }

        /// <summary>
        /// Animates a shifting to the right-hand or left-hand item while the user is dragging.
        /// </summary>
        protected override void ShowPageTransition(int baseIndex, double fraction)
        {
            // Neighbours of the base page: base 2 gives left 0 and right 1.
            int leftSideIndex = (baseIndex + 1) % 3;
            int rightSideIndex = (baseIndex + 2) % 3;

            int inverter = this.IsXInverted ? -1 : 1;

            // Animate the transition.
            this._translateTransforms[baseIndex].X = inverter * -fraction * this._pageContainers[rightSideIndex].ActualWidth;
            // The left-side page sits one width to the right of the base page. With the base at
            // -240 and a width of 480, it is at +240.
            this._translateTransforms[leftSideIndex].X = this._translateTransforms[baseIndex].X + this._pageContainers[baseIndex].ActualWidth;
            // The right-side page sits one width to the left of the base page: -240 - 480 = -720.
            this._translateTransforms[rightSideIndex].X = this._translateTransforms[baseIndex].X - this._pageContainers[rightSideIndex].ActualWidth;
        }
    }
}
