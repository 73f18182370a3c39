/*
 * Code-behind for the book page, which only loads its XAML.
 */
using Microsoft.Phone.Controls;

namespace RaccoonReader.Screens
{
    public partial class PageBookView : PhoneApplicationPage
    {
        public PageBookView()
        {
            InitializeComponent();
        }
    }
}
