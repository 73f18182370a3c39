// Stand-in for the Windows Phone 8 SDK's Microsoft.Phone.Controls pages and frame:
// PhoneApplicationPage (ApplicationBar, orientation), PhoneApplicationFrame (a Frame of
// the phone's 480x800 screen with the hardware back key, raised by the host through PressBackKey),
// PageOrientation and SupportedPageOrientation. The namespace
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
        Portrait = 1
    }

    public class PhoneApplicationPage : Page
    {
        public static readonly DependencyProperty ApplicationBarProperty =
            DependencyProperty.Register("ApplicationBar", typeof(IApplicationBar), typeof(PhoneApplicationPage), new PropertyMetadata(null));

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(PageOrientation), typeof(PhoneApplicationPage), new PropertyMetadata(PageOrientation.PortraitUp));

        public static readonly DependencyProperty SupportedOrientationsProperty =
            DependencyProperty.Register("SupportedOrientations", typeof(SupportedPageOrientation), typeof(PhoneApplicationPage), new PropertyMetadata(SupportedPageOrientation.Portrait));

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

        /// <summary>
        /// The hardware back key: the frame goes back; false when there was nothing to go back to
        /// (the app ends).
        /// </summary>
        public bool PressBackKey()
        {
            if (!CanGoBack)
            {
                return false;
            }
            GoBack();
            return true;
        }
    }
}
