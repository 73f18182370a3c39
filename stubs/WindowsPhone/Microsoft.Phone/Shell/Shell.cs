// Stand-in for the Windows Phone 8 SDK's Microsoft.Phone.Shell: the application bar (ApplicationBar,
// its icon buttons, clicked by the shell or a test through RaiseClick), ShellTile as a
// registry of pinned tiles with the tile data, and SystemTray.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using WindowsPhone;

namespace Microsoft.Phone.Shell
{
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
        IList Buttons { get; }
    }

    [ContentProperty("Buttons")]
    public sealed class ApplicationBar : IApplicationBar
    {
        private readonly ArrayList _buttons = new ArrayList();

        public ApplicationBar()
        {
            IsVisible = true;
        }

        public bool IsVisible { get; set; }

        public IList Buttons
        {
            get { return _buttons; }
        }
    }

    public class ApplicationBarMenuItem : IApplicationBarMenuItem
    {
        public ApplicationBarMenuItem()
        {
            IsEnabled = true;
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
        public Uri IconUri { get; set; }
    }

    public abstract class ShellTileData
    {
        public string Title { get; set; }
        public Uri BackgroundImage { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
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

    public static class SystemTray
    {
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(SystemTray), new PropertyMetadata(true));

        private static volatile bool _isVisible = true;

        /// <summary>
        /// Whether the status bar shows (for the page shown now).
        /// </summary>
        public static bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; }
        }

        public static void SetIsVisible(DependencyObject element, bool isVisible)
        {
            element.SetValue(IsVisibleProperty, isVisible);
            IsVisible = isVisible;
        }
    }
}
