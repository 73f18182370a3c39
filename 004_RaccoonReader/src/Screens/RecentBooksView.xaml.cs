/*
 * Code-behind for the recent books view; the constructor only loads its markup.
 */
using Microsoft.Phone.Shell;

namespace RaccoonReader.Screens
{
    public partial class RecentBooksView
    {
        #region Constructors

        public RecentBooksView()
        {
            InitializeComponent();
        }
        
        #endregion

    }
}
