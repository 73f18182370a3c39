/*
 * Code-behind of AllBooksView; its constructor only builds the controls declared in XAML.
 */
namespace RaccoonReader.Screens
{
    public partial class AllBooksView
    {
        #region Constructors

        public AllBooksView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
