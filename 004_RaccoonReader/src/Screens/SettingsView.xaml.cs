/*
 * Settings phone page whose code-behind only loads its markup.
 */
using Microsoft.Phone.Controls;

namespace RaccoonReader.Screens
{
    public partial class SettingsView : PhoneApplicationPage
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
