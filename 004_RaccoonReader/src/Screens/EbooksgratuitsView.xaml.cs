/*
 * Code-behind for a phone page whose constructor only loads its XAML markup.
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
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Shell;
using System.Windows.Threading;
using RaccoonReader.Localization;
using System.Linq.Expressions;
using Microsoft.Phone.Tasks;

namespace RaccoonReader.Screens
{
    public partial class EbooksgratuitsView : PhoneApplicationPage
    {
        public EbooksgratuitsView()
        {
            // InitializeComponent creates the elements declared in the markup and links them to
            // their named fields, so any code that uses those fields must run after this call.
            InitializeComponent();
        }
    }
}
