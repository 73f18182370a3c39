/*
 * Code-behind for a dialog view that only loads its markup.
 */
using System.Windows.Controls;

namespace RaccoonReader.Screens
{
    public partial class DeleteDialogView : UserControl
    {
        public DeleteDialogView()
        {
            InitializeComponent();
        }
    }
}
