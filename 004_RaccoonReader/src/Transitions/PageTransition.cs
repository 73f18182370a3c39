using System;
using System.Windows;
using System.Windows.Controls;

namespace RaccoonReader.Transitions
{
    /// <summary>
    /// Base of the page-turn transitions of the BookViewer. It drives three page containers that
    /// form a ring: FractionalBaseIndex is the index of the page on show plus how far the turn to
    /// the next one has gone, e.g. 1.25 shows container 1 turned a quarter of the way to container 2.
    /// </summary>
    public abstract class PageTransition : DependencyObject
    {
        /// <summary>
        /// Animated by the BookViewer's storyboards; each change shows the transition.
        /// </summary>
        public static readonly DependencyProperty FractionalBaseIndexProperty =
            DependencyProperty.Register(
                "FractionalBaseIndex", typeof(double), typeof(PageTransition), new PropertyMetadata(0.0, OnFractionalBaseIndexChanged));

        /// <summary>
        /// Index of the page on show with the fraction of the turn to the next page. Below 0 or
        /// above 2 it wraps round the ring of three containers: -0.25 is 2.75.
        /// </summary>
        public double FractionalBaseIndex
        {
            get
            {
                return (double)GetValue(FractionalBaseIndexProperty);
            }
            set
            {
                SetValue(FractionalBaseIndexProperty, value);
            }
        }

        /// <summary>
        /// Duration in milliseconds of a whole page turn.
        /// </summary>
        public virtual double AnimationDuration
        {
            get { return 500.0; }
        }

        /// <summary>
        /// Mirrors the transition horizontally, for pages shown turned round (landscape left,
        /// portrait down).
        /// </summary>
        public bool IsXInverted { get; set; }

        /// <summary>
        /// Mirrors the transition vertically, for pages shown upside down.
        /// </summary>
        public bool IsYInverted { get; set; }

        /// <summary>
        /// Takes over the three page containers inside the container panel.
        /// </summary>
        public abstract void Attach(Panel containerPanel, FrameworkElement pageContainer0, FrameworkElement pageContainer1, FrameworkElement pageContainer2);

        /// <summary>
        /// Gives the page containers back as they were before Attach.
        /// </summary>
        public abstract void Detach();

        /// <summary>
        /// Shows container baseIndex (0 to 2) turned by fraction (0 to 1) towards the next one.
        /// </summary>
        protected abstract void ShowPageTransition(int baseIndex, double fraction);

        private static void OnFractionalBaseIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var transition = (PageTransition)obj;
            var fractionalBaseIndex = (double)args.NewValue;
            var floor = Math.Floor(fractionalBaseIndex);
            var baseIndex = (((int)floor % 3) + 3) % 3;
            transition.ShowPageTransition(baseIndex, fractionalBaseIndex - floor);
        }
    }
}
