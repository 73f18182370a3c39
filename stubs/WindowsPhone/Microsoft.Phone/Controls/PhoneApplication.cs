// Stand-in for the Windows Phone 8 SDK's Microsoft.Phone.Controls pages and frame:
// PhoneApplicationPage (ApplicationBar, orientation, OnBackKeyPress), PhoneApplicationFrame (a Frame of
// the phone's 480x800 screen with the hardware back key, raised by the host through PressBackKey),
// PageOrientation, SupportedPageOrientation and OrientationChangedEventArgs. The namespace
// Microsoft.Phone itself holds no type the app uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone
{
    /// <summary>
    /// Marks the namespace, which the app imports without using a type from it.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation
    {
        None = 0,
        Portrait = 1,
        Landscape = 2,
        PortraitUp = 5,
        PortraitDown = 9,
        LandscapeLeft = 18,
        LandscapeRight = 34
    }

    public enum SupportedPageOrientation
    {
        Portrait = 1,
        Landscape = 2,
        PortraitOrLandscape = 3
    }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation)
        {
            Orientation = orientation;
        }

        public PageOrientation Orientation { get; private set; }
    }

    public class PhoneApplicationPage : Page
    {
        public static readonly DependencyProperty ApplicationBarProperty =
            DependencyProperty.Register("ApplicationBar", typeof(IApplicationBar), typeof(PhoneApplicationPage), new PropertyMetadata(null));

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(PageOrientation), typeof(PhoneApplicationPage), new PropertyMetadata(PageOrientation.PortraitUp));

        public static readonly DependencyProperty SupportedOrientationsProperty =
            DependencyProperty.Register("SupportedOrientations", typeof(SupportedPageOrientation), typeof(PhoneApplicationPage), new PropertyMetadata(SupportedPageOrientation.Portrait));

        private readonly Dictionary<string, object> _state = new Dictionary<string, object>();

        public IApplicationBar ApplicationBar
        {
            get { return (IApplicationBar)GetValue(ApplicationBarProperty); }
            set { SetValue(ApplicationBarProperty, value); }
        }

        public PageOrientation Orientation
        {
            get { return (PageOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public SupportedPageOrientation SupportedOrientations
        {
            get { return (SupportedPageOrientation)GetValue(SupportedOrientationsProperty); }
            set { SetValue(SupportedOrientationsProperty, value); }
        }

        public IDictionary<string, object> State
        {
            get { return _state; }
        }

        public event EventHandler<CancelEventArgs> BackKeyPress;
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        /// <summary>
        /// Turns the page to the orientation (if it supports it) and raises OrientationChanged.
        /// </summary>
        public void ChangeOrientation(PageOrientation orientation)
        {
            var landscape = (orientation & PageOrientation.Landscape) != 0;
            var supported = landscape
                ? (SupportedOrientations & SupportedPageOrientation.Landscape) != 0
                : (SupportedOrientations & SupportedPageOrientation.Portrait) != 0;
            if (!supported || Orientation == orientation)
            {
                return;
            }
            Orientation = orientation;
            OnOrientationChanged(new OrientationChangedEventArgs(orientation));
        }

        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            var handler = OrientationChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
            var handler = BackKeyPress;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal void CallBackKeyPress(CancelEventArgs e)
        {
            OnBackKeyPress(e);
        }
    }

    public class PhoneApplicationFrame : Frame
    {
        public PhoneApplicationFrame()
        {
            Width = 480;
            Height = 800;
        }

        public PageOrientation Orientation
        {
            get
            {
                var page = Content as PhoneApplicationPage;
                return page == null ? PageOrientation.PortraitUp : page.Orientation;
            }
        }

        public event EventHandler<CancelEventArgs> BackKeyPress;

        /// <summary>
        /// The hardware back key: the page and the frame may cancel it, otherwise the frame goes
        /// back; false when there was nothing to go back to (the app ends).
        /// </summary>
        public bool PressBackKey()
        {
            var args = new CancelEventArgs();
            var page = Content as PhoneApplicationPage;
            if (page != null)
            {
                page.CallBackKeyPress(args);
            }
            var handler = BackKeyPress;
            if (!args.Cancel && handler != null)
            {
                handler(this, args);
            }
            if (args.Cancel)
            {
                return true;
            }
            if (!CanGoBack)
            {
                return false;
            }
            GoBack();
            return true;
        }
    }
}
