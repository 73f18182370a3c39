// Stand-in for the Windows Phone 8 SDK's Microsoft.Phone.Shell: the application bar (ApplicationBar,
// its icon buttons and menu items, clicked by the shell or a test through RaiseClick), ShellTile as a
// registry of pinned tiles with the tile data, SystemTray, ProgressIndicator and
// PhoneApplicationService.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using WindowsPhone;

namespace Microsoft.Phone.Shell
{
    public enum ApplicationBarMode
    {
        Default,
        Minimized
    }

    public interface IApplicationBarMenuItem
    {
        bool IsEnabled { get; set; }
        string Text { get; set; }
        event EventHandler Click;
    }

    public interface IApplicationBarIconButton : IApplicationBarMenuItem
    {
        Uri IconUri { get; set; }
    }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        double Opacity { get; set; }
        bool IsMenuEnabled { get; set; }
        Color BackgroundColor { get; set; }
        Color ForegroundColor { get; set; }
        ApplicationBarMode Mode { get; set; }
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    [ContentProperty("Buttons")]
    public sealed class ApplicationBar : IApplicationBar
    {
        private readonly ArrayList _buttons = new ArrayList();
        private readonly ArrayList _menuItems = new ArrayList();

        public ApplicationBar()
        {
            IsVisible = true;
            IsMenuEnabled = true;
            Opacity = 1.0;
        }

        public bool IsVisible { get; set; }
        public double Opacity { get; set; }
        public bool IsMenuEnabled { get; set; }
        public Color BackgroundColor { get; set; }
        public Color ForegroundColor { get; set; }
        public ApplicationBarMode Mode { get; set; }

        public IList Buttons
        {
            get { return _buttons; }
        }

        public IList MenuItems
        {
            get { return _menuItems; }
        }
    }

    public class ApplicationBarMenuItem : IApplicationBarMenuItem
    {
        public ApplicationBarMenuItem()
        {
            IsEnabled = true;
        }

        public ApplicationBarMenuItem(string text)
            : this()
        {
            Text = text;
        }

        public bool IsEnabled { get; set; }
        public string Text { get; set; }

        public event EventHandler Click;

        /// <summary>
        /// Taps the item (or button), if it is enabled.
        /// </summary>
        public void RaiseClick()
        {
            var handler = Click;
            if (IsEnabled && handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// A menu item with an icon: it is enabled, clicked and raised as the menu item is.
    /// </summary>
    public class ApplicationBarIconButton : ApplicationBarMenuItem, IApplicationBarIconButton
    {
        public ApplicationBarIconButton()
        {
        }

        public ApplicationBarIconButton(Uri iconUri)
        {
            IconUri = iconUri;
        }

        public Uri IconUri { get; set; }
    }

    public abstract class ShellTileData
    {
        public string Title { get; set; }
        public Uri BackgroundImage { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public int? Count { get; set; }
        public string BackTitle { get; set; }
        public Uri BackBackgroundImage { get; set; }
        public string BackContent { get; set; }
    }

    /// <summary>
    /// A tile on the start screen: the app's own tile is always there; Create pins another.
    /// </summary>
    public sealed class ShellTile
    {
        private static readonly List<ShellTile> Tiles = new List<ShellTile> { new ShellTile(new Uri("/", UriKind.Relative), null) };

        private ShellTile(Uri navigationUri, ShellTileData data)
        {
            NavigationUri = navigationUri;
            Data = data;
        }

        public Uri NavigationUri { get; private set; }

        /// <summary>
        /// What the tile shows, as last created or updated.
        /// </summary>
        public ShellTileData Data { get; private set; }

        public static IEnumerable<ShellTile> ActiveTiles
        {
            get
            {
                lock (Tiles)
                {
                    return Tiles.ToArray();
                }
            }
        }

        /// <summary>
        /// Pins a tile that opens the address; one address holds one tile.
        /// </summary>
        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            lock (Tiles)
            {
                if (Tiles.Any(t => t.NavigationUri.OriginalString == navigationUri.OriginalString))
                {
                    throw new InvalidOperationException("Tiles can only be created when the application is in the foreground and a tile for this address does not exist.");
                }
                Tiles.Add(new ShellTile(navigationUri, initialData));
            }
            PhoneLog.Write("ShellTile", "created " + navigationUri.OriginalString + (initialData == null ? string.Empty : " \"" + initialData.Title + "\""));
        }

        public void Update(ShellTileData data)
        {
            Data = data;
        }

        public void Delete()
        {
            lock (Tiles)
            {
                if (Tiles.IndexOf(this) == 0)
                {
                    throw new InvalidOperationException("The application's own tile cannot be deleted.");
                }
                Tiles.Remove(this);
            }
            PhoneLog.Write("ShellTile", "deleted " + NavigationUri.OriginalString);
        }
    }

    public class ProgressIndicator : DependencyObject
    {
        public bool IsVisible { get; set; }
        public bool IsIndeterminate { get; set; }
        public string Text { get; set; }
    }

    public static class SystemTray
    {
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(SystemTray), new PropertyMetadata(true));

        public static readonly DependencyProperty ProgressIndicatorProperty =
            DependencyProperty.RegisterAttached("ProgressIndicator", typeof(ProgressIndicator), typeof(SystemTray), new PropertyMetadata(null));

        private static volatile bool _isVisible = true;

        /// <summary>
        /// Whether the status bar shows (for the page shown now).
        /// </summary>
        public static bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; }
        }

        public static ProgressIndicator ProgressIndicator { get; set; }

        public static bool GetIsVisible(DependencyObject element)
        {
            return (bool)element.GetValue(IsVisibleProperty);
        }

        public static void SetIsVisible(DependencyObject element, bool isVisible)
        {
            element.SetValue(IsVisibleProperty, isVisible);
            IsVisible = isVisible;
        }

        public static ProgressIndicator GetProgressIndicator(DependencyObject element)
        {
            return (ProgressIndicator)element.GetValue(ProgressIndicatorProperty);
        }

        public static void SetProgressIndicator(DependencyObject element, ProgressIndicator progressIndicator)
        {
            element.SetValue(ProgressIndicatorProperty, progressIndicator);
        }
    }

    /// <summary>
    /// The app's lifetime service: the state kept while the app runs.
    /// </summary>
    public class PhoneApplicationService
    {
        private readonly Dictionary<string, object> _state = new Dictionary<string, object>();

        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public IDictionary<string, object> State
        {
            get { return _state; }
        }
    }
}
