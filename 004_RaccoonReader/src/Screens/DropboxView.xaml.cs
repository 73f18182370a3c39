/*
 * Phone page whose constructor only loads its XAML-defined content.
 */
using Microsoft.Phone.Controls;

namespace RaccoonReader.Screens
{
    public partial class DropboxView : PhoneApplicationPage
    {
        // Constructor
        public DropboxView()
        {
            InitializeComponent();
        }
	}
}
