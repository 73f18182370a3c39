/*
 * Code-behind for the go-to-page dialog; its constructor only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using RaccoonCore.Infrastructure;

namespace RaccoonReader.Screens
{
    public partial class GoToPageDialogView : UserControl
    {
        public GoToPageDialogView()
        {
     
            InitializeComponent();
        }
    }
} 
