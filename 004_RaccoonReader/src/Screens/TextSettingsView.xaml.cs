/*
 * Code-behind for the text settings view; it only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace RaccoonReader.Screens
{
	public partial class TextSettingsView : UserControl
	{
		public TextSettingsView()
		{
			InitializeComponent();
		}
	}
}
