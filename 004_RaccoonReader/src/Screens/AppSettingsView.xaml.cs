/*
 * Code-behind for the app settings page; the constructor only loads the components defined in
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace RaccoonReader.Screens
{
    public partial class AppSettingsView
    {
        #region Constructors

        public AppSettingsView()
        {
            InitializeComponent();
        }
        
        #endregion
    }
}
