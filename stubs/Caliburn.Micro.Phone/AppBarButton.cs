// Stand-in for Caliburn.Micro's phone AppBarButton (Caliburn.Micro.Extensions): an application bar
// button whose click sends a message (the name of a view model method) to the page's view model.
using Microsoft.Phone.Shell;

namespace Caliburn.Micro
{
    /// <summary>
    /// An application bar icon button that invokes the view model method named by Message when it
    /// is clicked; ViewModelBinder joins it to the page's view model.
    /// </summary>
    public class AppBarButton : ApplicationBarIconButton
    {
        /// <summary>
        /// The name of the view model method to invoke, e.g. "GoToSettings".
        /// </summary>
        public string Message { get; set; }
    }
}
