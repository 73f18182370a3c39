/*
 * Application class whose constructor only loads the XAML-defined application components.
 */
using Microsoft.Phone.Controls;
using System.Windows;

namespace RaccoonReader
{
    public partial class App : Application
    {
        public App()
        {
            this.InitializeComponent();
        }
    }
}
