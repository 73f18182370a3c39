/*
 * Code-behind for the Dropbox dialog, which only loads its XAML.
 */
using System.Windows.Controls;

namespace RaccoonReader.Screens
{
    public partial class DropboxDialogView : UserControl
    {
        public DropboxDialogView()
        {
            InitializeComponent();

        }
    }
}
