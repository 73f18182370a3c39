/*
 * Phone page code-behind for an author's books; it only loads its markup.
 */
using Microsoft.Phone.Controls;

namespace RaccoonReader.Screens
{
    public partial class AuthorBooksView:PhoneApplicationPage
    {
        #region Constructors

        public AuthorBooksView() { InitializeComponent(); }

        #endregion
    }
}
