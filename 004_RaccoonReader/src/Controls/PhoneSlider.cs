/*
 * Turns a ProgressBar into a touch slider: a starting manipulation sets Value from the touch X
 * position, and each resize widens the clip and applies the PhoneHorizontalMargin resource as the
 * margin.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RaccoonReader.Controls
{
    public class PhoneSlider : ProgressBar
	{
		public PhoneSlider()
		{
			SizeChanged += PhoneSlider_SizeChanged;
			ManipulationStarted += PhoneSlider_ManipulationStarted;
			ManipulationCompleted += PhoneSlider_ManipulationCompleted;
		}

		private void PhoneSlider_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (e.NewSize.Width > 0 && e.NewSize.Height > 0)
			{
				// A 456-wide control gets a clip from X = -12 with width 480.
				var rect = new Rect(0, 0, e.NewSize.Width, e.NewSize.Height);
				rect.X -= 12; // Negative margin for PhoneHorizontalMargin
				rect.Width += 24; // Two times margin

				var margin = Resources["PhoneHorizontalMargin"];
				if (margin != null)
				{
					Margin = (Thickness)margin;
				}

				Clip = new RectangleGeometry() { Rect = rect };
			}
		}

		private void PhoneSlider_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
		{
			if (e.ManipulationOrigin.X > 0.0)
			{
				// A touch at X = 240 gives Value 0.5; an X of 0 or less leaves Value unchanged.
				Value = e.ManipulationOrigin.X / 480;
			}
			e.Handled = true;
		}

		private void PhoneSlider_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
		{
		}
	}
}
