/*
 * Partial view class whose constructor only loads the components declared in its XAML.
 */
using Microsoft.Phone.Controls;

namespace RaccoonReader.Screens
{
    public partial class BookTitleView
    {
        public BookTitleView()
        {
            InitializeComponent();
        }
    }
}
