/*
 * Code-behind for a phone page whose constructor does nothing but build the page from its XAML
 * markup.
 */
using Microsoft.Phone.Controls;
using System.Windows;
using RaccoonReader.Properties;
using System.Windows.Threading;
using System.Windows.Controls;
using Microsoft.Advertising.Mobile.UI;
using RaccoonReader.SLUtils;

namespace RaccoonReader.Screens
{
    public partial class AboutView : PhoneApplicationPage
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        public AboutView()
        {
            // InitializeComponent must run before any element named in the markup is touched.
            InitializeComponent();
        }
    }
}
