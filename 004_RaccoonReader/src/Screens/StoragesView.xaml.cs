/*
 * User control code-behind whose constructor only builds the control from its XAML markup.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using System.Net.NetworkInformation;
using System.Windows.Controls;
using RaccoonReader.Properties;
using RaccoonReader.Services;
using RaccoonReader.SLUtils;
using RaccoonCore.ViewModels;
using RaccoonCore;

namespace RaccoonReader.Screens
{
    public partial class StoragesView : UserControl
    {
        public StoragesView()
        {
            // Named elements in the markup become usable only after this call.
            InitializeComponent();
        }
    }
}
