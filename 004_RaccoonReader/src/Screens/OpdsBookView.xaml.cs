/*
 * User control code-behind whose constructor only builds the control from its XAML markup.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using System.Windows.Controls;
using RaccoonCore.ViewModels;
using RaccoonReader.Services;
using Microsoft.Phone.Shell;
using FB2Library;
using FB2Library.Elements;

namespace RaccoonReader.Screens
{
    public partial class OpdsBookView : UserControl
    {
        public OpdsBookView()
        {
            // Named parts of the markup are set up by this call.
            InitializeComponent();
        }
    }
}
