using System.Windows;
using System.Windows.Controls;

namespace RaccoonBusyControl
{
    /// <summary>
    /// Shows that the reader is busy laying out pages: visible while IsWaiting is true, collapsed
    /// otherwise.
    /// </summary>
    public class BusyIndicator : Control
    {
        public bool IsWaiting
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }
    }
}
