// Stand-in for Caliburn.Micro's phone window manager (IWindowManager, WindowManager): a dialog's
// view is located and bound, the view model activated and the view shown in a Popup; the popup
// closes when the view model is closed (deactivated with WasClosed).
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Caliburn.Micro
{
    /// <summary>
    /// Shows view models as dialogs.
    /// </summary>
    public interface IWindowManager
    {
        /// <summary>
        /// Shows the view model's view in a popup until the view model is closed.
        /// </summary>
        void ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    /// <summary>
    /// The window manager that hosts dialogs in a Popup.
    /// </summary>
    public class WindowManager : IWindowManager
    {
        public virtual void ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var view = ViewLocator.LocateForModel(rootModel, null, context);
            var popup = new Popup();
            ViewModelBinder.Bind(rootModel, view, context);

            var deactivator = rootModel as IDeactivate;
            if (deactivator != null)
            {
                AsyncEventHandler<DeactivationEventArgs> closed = null;
                closed = (sender, e) =>
                {
                    if (e.WasClosed)
                    {
                        deactivator.Deactivated -= closed;
                        popup.IsOpen = false;
                        popup.Child = null;
                    }
                    return Task.CompletedTask;
                };
                deactivator.Deactivated += closed;
            }

            View.Observe(ScreenExtensions.TryActivateAsync(rootModel));
            popup.Child = view;
            popup.IsOpen = true;
            View.ShowLoaded(view);
        }
    }
}
