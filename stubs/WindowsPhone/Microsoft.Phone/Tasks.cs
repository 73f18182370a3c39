// Stand-in for the Windows Phone 8 SDK's Microsoft.Phone.Tasks launchers (EmailComposeTask,
// WebBrowserTask, MarketplaceDetailTask, MarketplaceReviewTask) and Microsoft.Phone.Marketplace's
// LicenseInformation. A launcher prints and logs in PhoneLog what the phone would open. The licence
// is a trial; only a test may change that, through SetTrialForTests. The namespace
// Microsoft.Phone.Net.NetworkInformation holds no type the app uses.
using System;
using WindowsPhone;

namespace Microsoft.Phone.Tasks
{
    public sealed class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        public void Show()
        {
            PhoneLog.Write("EmailComposeTask", "to=" + To + " subject=" + Subject + " body=" + Body);
        }
    }

    public sealed class WebBrowserTask
    {
        public string URL { get; set; }

        public void Show()
        {
            PhoneLog.Write("WebBrowserTask", "url=" + URL);
        }
    }

    public sealed class MarketplaceDetailTask
    {
        public void Show()
        {
            PhoneLog.Write("MarketplaceDetailTask", "app=this app");
        }
    }

    public sealed class MarketplaceReviewTask
    {
        public void Show()
        {
            PhoneLog.Write("MarketplaceReviewTask", "review this app");
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    public sealed class LicenseInformation
    {
        private static volatile bool _isTrial = true;

        /// <summary>
        /// True: the app runs as a trial (no licence is bought on the stand-in).
        /// </summary>
        public bool IsTrial()
        {
            return _isTrial;
        }

        /// <summary>
        /// For tests only: makes IsTrial answer the value given.
        /// </summary>
        public static void SetTrialForTests(bool isTrial)
        {
            _isTrial = isTrial;
        }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    /// <summary>
    /// Marks the namespace, which the app imports without using a type from it.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
