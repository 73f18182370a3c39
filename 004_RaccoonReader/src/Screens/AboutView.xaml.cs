using Microsoft.Phone.Controls;
using System.Windows;
using RaccoonReader.Strings.Resources;
using System.Windows.Threading;
using System.Windows.Controls;
using Microsoft.Advertising.Mobile.UI;
using RaccoonReader.Utils;

namespace RaccoonReader.Screens
{
    public partial class AboutView : PhoneApplicationPage
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        public AboutView()
        {
        }
    }
}
