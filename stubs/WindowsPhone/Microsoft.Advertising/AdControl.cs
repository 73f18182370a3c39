// Stand-in for the Microsoft Advertising SDK's AdControl (Microsoft.Advertising.Mobile.UI) and
// AdErrorEventArgs (Microsoft.Advertising): a control that shows no ad and never raises
// ErrorOccurred.
using System;
using System.Windows.Controls;

namespace Microsoft.Advertising
{
    public class AdErrorEventArgs : EventArgs
    {
    }
}

namespace Microsoft.Advertising.Mobile.UI
{
    public sealed class AdControl : Control
    {
        public AdControl(string applicationId, string adUnitId, bool isAutoRefreshEnabled)
        {
        }

        public event EventHandler<Microsoft.Advertising.AdErrorEventArgs> ErrorOccurred
        {
            add { }
            remove { }
        }
    }
}
