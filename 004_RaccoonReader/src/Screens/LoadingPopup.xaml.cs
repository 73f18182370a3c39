/*
 * Code-behind for the loading popup: it builds the XAML layout, sets the progress bar to
 * indeterminate, and starts the "flippingAnimation" storyboard if that resource exists.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace RaccoonReader.Screens
{
    public partial class LoadingPopup 
    {
        public LoadingPopup()
        {
            InitializeComponent();

            progressBar1.IsIndeterminate = true;

            // The `as` cast gives null when the resource is not a Storyboard, and the null check
            // then skips the animation.
            var animation = Resources["flippingAnimation"] as Storyboard;
            if (animation != null)
            {
                animation.Begin();
            }
        }
    }
}
