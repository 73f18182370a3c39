/*
 * Code-behind whose constructor only loads the control's XAML-defined layout; it adds no behaviour
 * of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using RaccoonCore.Settings;

namespace RaccoonReader.Screens
{
    public partial class ProposalToReviewDialogView : UserControl
    {
        public ProposalToReviewDialogView()
        {
            InitializeComponent();
        }
    }
}
