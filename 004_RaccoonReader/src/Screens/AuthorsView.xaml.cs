/*
 * Phone page code-behind whose only work is building the page from its XAML markup in the
 * constructor.
 */
using Microsoft.Phone.Controls;
using RaccoonReader.Screens;
using HtmlAgilityPack;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using RaccoonCore.ViewModels;
using Microsoft.Phone.Shell;
using System.Windows.Threading;
using System.IO.IsolatedStorage;

namespace RaccoonReader.Screens
{
    public partial class AuthorsView : PhoneApplicationPage
    {
        public AuthorsView()
        {
            // Named elements from the markup stay null until this call returns.
            InitializeComponent();
        }
    }
}
