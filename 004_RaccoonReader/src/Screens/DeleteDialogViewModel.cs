using System.Windows;
using Caliburn.Micro;
using RaccoonReader.Localization;

namespace RaccoonReader.Screens
{
    /// <summary>
    /// Contains logic for DeleteDialogView.
    /// </summary>
    public class DeleteDialogViewModel : LocalizableScreen
    {
        public DeleteDialogViewModel()
        {

        }

        /// <summary>
        /// Invokes when delete button tapped.
        /// </summary>
        public void Delete()
        {
            // Callers tell a confirmed delete from a cancel by this string; Cancel sets it to
            // null.
            Result = "Success";
            TryCloseAsync();
        }

        /// <summary>
        /// Invokes when cancel button tapped.
        /// </summary>
        public void Cancel()
        {
            // Cleared so a dialog that is shown again does not report an earlier confirmation.
            Result = null;
            TryCloseAsync();
        }

        public string Result { get; set; }
    }
}
