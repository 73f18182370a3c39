// Stand-in for the Windows Phone 8 SDK's Microsoft.Phone.Shell: the application bar (ApplicationBar,
// its icon buttons, clicked by the shell or a test through RaiseClick), ShellTile as the registry
// of pinned tiles, kept across runs, and SystemTray.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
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
    /// A tile on the start screen: the app's own tile ("/") is always there; Create pins another.
    /// The pinned tiles are the phone's, not the app's: their addresses are kept in a file beside
    /// the isolated store, so they stay across runs until deleted.
    /// </summary>
    public sealed class ShellTile
    {
        private const string AppTileAddress = "/";
        private static readonly object SyncRoot = new object();

        private ShellTile(string address)
        {
            NavigationUri = new Uri(address, UriKind.RelativeOrAbsolute);
        }

        public Uri NavigationUri { get; private set; }

        public static IEnumerable<ShellTile> ActiveTiles
        {
            get
            {
                lock (SyncRoot)
                {
                    return Addresses().Select(a => new ShellTile(a)).ToArray();
                }
            }
        }

        /// <summary>
        /// Pins a tile that opens the address; one address holds one tile.
        /// </summary>
        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            lock (SyncRoot)
            {
                var addresses = Addresses();
                if (addresses.Contains(navigationUri.OriginalString))
                {
                    throw new InvalidOperationException("Tiles can only be created when the application is in the foreground and a tile for this address does not exist.");
                }
                addresses.Add(navigationUri.OriginalString);
                Save(addresses);
            }
            PhoneLog.Write("ShellTile", "created " + navigationUri.OriginalString + (initialData == null ? string.Empty : " \"" + initialData.Title + "\""));
        }

        public void Delete()
        {
            if (NavigationUri.OriginalString == AppTileAddress)
            {
                throw new InvalidOperationException("The application's own tile cannot be deleted.");
            }
            lock (SyncRoot)
            {
                var addresses = Addresses();
                addresses.Remove(NavigationUri.OriginalString);
                Save(addresses);
            }
            PhoneLog.Write("ShellTile", "deleted " + NavigationUri.OriginalString);
        }

        /// <summary>
        /// The file of the pinned tiles' addresses, one a line, in the user's data folder that holds
        /// the isolated store.
        /// </summary>
        private static string PinnedFile
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ShellTiles.txt"); }
        }

        /// <summary>
        /// The app's own tile's address, then the pinned ones in the order they were pinned.
        /// </summary>
        private static List<string> Addresses()
        {
            var addresses = new List<string> { AppTileAddress };
            if (File.Exists(PinnedFile))
            {
                addresses.AddRange(File.ReadAllLines(PinnedFile).Where(a => a.Length > 0));
            }
            return addresses;
        }

        private static void Save(List<string> addresses)
        {
            File.WriteAllLines(PinnedFile, addresses.Skip(1));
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
