/*
 * Code-behind for the SkyDrive page, which only loads its markup in the constructor.
 */
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Threading;
using Microsoft.Phone.Shell;
using RaccoonCore.SLUtils;
using RaccoonReader.Properties;
using SkyDrive;
using DropNet;
using RaccoonCore.Settings;

namespace RaccoonReader.Screens
{
    public partial class SkydriveView : PhoneApplicationPage
    {
        public SkydriveView()
        {
            InitializeComponent();
        }
    }

    
}
