/*
 * Code-behind for the choice dialog view; the constructor only loads the XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Caliburn.Micro;
using Microsoft.Phone.Controls;

namespace RaccoonReader.Screens
{
    public partial class ChoiceDialogView 
    {
        public ChoiceDialogView()
        {
            InitializeComponent();
        }
    }
}
