/*
 * Code-behind for the SkyDrive dialog, which only loads its XAML.
 */
using System.Windows.Controls;

namespace RaccoonReader.Screens
{
    public partial class SkydriveDialogView : UserControl
    {
        public SkydriveDialogView()
        {
            InitializeComponent();

        }
    }
}
