/*
 * Holds one cached glyph: its bitmap and its size as a rect.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace RaccoonCore.Fonts
{
	public class FontMetrics
	{
		#region Properties: Public

		public Rect Rect { get; set; }
		public WriteableBitmap Image { get; set; }

		#endregion
	}
}
