/*
 * User control whose progress bar is switched to indeterminate mode right after its XAML loads.
 */
using System.Windows;
using System.Windows.Controls;

namespace RaccoonReader
{
    public partial class PopupSplash : UserControl
    {
        public PopupSplash()
        {
            InitializeComponent();
            progressBar1.IsIndeterminate = true;
        }
    }
}
