// Stand-in for the Microsoft Advertising SDK's AdControl (Microsoft.Advertising.Mobile.UI) and
// AdErrorEventArgs (Microsoft.Advertising): a control that shows no ad and raises ErrorOccurred only
// when the shell or a test calls RaiseError.
using System;
using System.Windows.Controls;

namespace Microsoft.Advertising
{
    public class AdErrorEventArgs : EventArgs
    {
        public AdErrorEventArgs(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; private set; }
    }
}

namespace Microsoft.Advertising.Mobile.UI
{
    public sealed class AdControl : Control
    {
        public AdControl()
        {
        }

        public AdControl(string applicationId, string adUnitId, bool isAutoRefreshEnabled)
        {
            ApplicationId = applicationId;
            AdUnitId = adUnitId;
            IsAutoRefreshEnabled = isAutoRefreshEnabled;
        }

        public string ApplicationId { get; set; }
        public string AdUnitId { get; set; }
        public bool IsAutoRefreshEnabled { get; set; }

        public event EventHandler<Microsoft.Advertising.AdErrorEventArgs> ErrorOccurred;

        public void RaiseError(Exception error)
        {
            var handler = ErrorOccurred;
            if (handler != null)
            {
                handler(this, new Microsoft.Advertising.AdErrorEventArgs(error));
            }
        }
    }
}
