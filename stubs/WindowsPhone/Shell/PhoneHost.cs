// Part of the phone stand-in itself (no SDK type): the host that runs an app as the phone would (the
// UI thread and its dispatcher loop, the app object made on it, Startup) and the text-mode shell on
// top: it reads commands one a line, runs each on the UI thread, waits until the app is idle and
// prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Devices.Sensors;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace WindowsPhone
{
    /// <summary>
    /// Runs an app on the stand-in and drives it with the shell's commands.
    /// </summary>
    public sealed class PhoneHost
    {
        /// <summary>
        /// How long the dispatcher must stay empty for the app to count as idle, and the longest
        /// wait for it.
        /// </summary>
        private static readonly TimeSpan QuietPeriod = TimeSpan.FromMilliseconds(300);
        private static readonly TimeSpan IdleCap = TimeSpan.FromSeconds(30);

        private const string Commands = "show | tap NAME [INDEX] | type NAME TEXT | gesture NAME tap X Y | gesture NAME drag DX DY | mouse NAME down|move|up X Y | tilt X Y Z | tile [INDEX] | back | quit";

        private readonly Dispatcher _dispatcher = Deployment.Current.Dispatcher;
        private readonly TextWriter _output;
        private readonly List<string> _errors = new List<string>();
        private Thread _thread;
        private volatile bool _stopping;

        private PhoneHost(TextWriter output)
        {
            _output = output;
        }

        /// <summary>
        /// The app running on the host.
        /// </summary>
        public Application App { get; private set; }

        /// <summary>
        /// True once the app has ended (quit, or back with nothing to go back to).
        /// </summary>
        public bool HasExited { get; private set; }

        /// <summary>
        /// Starts the app and runs the shell on standard input and output until quit or the end of
        /// the input.
        /// </summary>
        public static void Run(Func<Application> createApp)
        {
            var host = Start(createApp, Console.Out);
            Console.Out.WriteLine("Phone started: " + host.App.GetType().FullName + ". Commands: " + Commands);
            host.Execute("show");
            string line;
            while (!host.HasExited && (line = Console.In.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                {
                    host.Execute(line);
                }
            }
            if (!host.HasExited)
            {
                host.Execute("quit");
            }
        }

        /// <summary>
        /// Starts the UI thread, makes the app on it, raises Startup (the app opens its first page)
        /// and returns once the app is idle.
        /// </summary>
        public static PhoneHost Start(Func<Application> createApp, TextWriter output)
        {
            var host = new PhoneHost(output);
            host._thread = new Thread(host.Loop) { IsBackground = true, Name = "UI" };
            host._thread.Start();
            host.OnUIThread(() =>
            {
                host.App = createApp();
                host.App.RaiseStartup();
            });
            host.WaitForIdle();
            host.FlushErrors();
            return host;
        }

        /// <summary>
        /// Runs one shell command and prints its outcome; "show" prints the screen.
        /// </summary>
        public void Execute(string line)
        {
            _output.WriteLine("> " + line.Trim());
            var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var command = words.Length == 0 ? string.Empty : words[0].ToLowerInvariant();
            if (command != "show")
            {
                PhoneLog.Clear();
            }
            string message = null;
            try
            {
                switch (command)
                {
                    case "show":
                        break;
                    case "tilt":
                        // The readings arrive on a worker thread, as the sensor's do.
                        Accelerometer.PublishReading(Number(words, 1), Number(words, 2), Number(words, 3)).Wait();
                        break;
                    case "quit":
                        OnUIThread(() => App.RaiseExit());
                        Stop();
                        message = "The app has exited (settings saved).";
                        break;
                    default:
                        OnUIThread(() => message = RunCommand(command, words, line));
                        break;
                }
            }
            catch (FormatException)
            {
                message = "Bad numbers in: " + line.Trim();
            }
            catch (IndexOutOfRangeException)
            {
                message = "Missing arguments in: " + line.Trim();
            }
            if (!HasExited)
            {
                WaitForIdle();
            }
            if (message != null)
            {
                _output.WriteLine(message);
            }
            FlushErrors();
            if (command == "show")
            {
                string screen = null;
                OnUIThread(() => screen = Screen());
                _output.Write(screen);
            }
            _output.Flush();
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it (a test looks at the app this way).
        /// </summary>
        public void Invoke(Action action)
        {
            OnUIThread(action);
        }

        /// <summary>
        /// Ends the UI thread's loop.
        /// </summary>
        public void Stop()
        {
            HasExited = true;
            _stopping = true;
            _dispatcher.Shutdown();
            _thread.Join(TimeSpan.FromSeconds(5));
        }

        #region UI thread

        /// <summary>
        /// The dispatcher loop; an exception that no handler of the app handled is printed and the
        /// loop goes on.
        /// </summary>
        private void Loop()
        {
            while (!_stopping)
            {
                try
                {
                    _dispatcher.Run();
                }
                catch (Exception e)
                {
                    lock (_errors)
                    {
                        _errors.Add("Unhandled exception: " + e.GetType().Name + ": " + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it; an exception in it goes to the app's
        /// UnhandledException and is printed.
        /// </summary>
        private void OnUIThread(Action action)
        {
            var operation = _dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    var error = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    lock (_errors)
                    {
                        _errors.Add("Exception: " + error.GetType().Name + ": " + error.Message);
                    }
                    Application.RaiseUnhandledException(error);
                }
            }));
            while (!operation.IsCompleted && _thread.IsAlive)
            {
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Waits until the dispatcher has stayed empty for the quiet period (background work posts
        /// back to it), at most the cap.
        /// </summary>
        private void WaitForIdle()
        {
            var end = DateTime.UtcNow + IdleCap;
            var quietSince = DateTime.UtcNow;
            while (DateTime.UtcNow < end)
            {
                if (_dispatcher.HasPendingWork)
                {
                    quietSince = DateTime.UtcNow;
                }
                else if (DateTime.UtcNow - quietSince >= QuietPeriod)
                {
                    return;
                }
                Thread.Sleep(10);
            }
        }

        private void FlushErrors()
        {
            lock (_errors)
            {
                foreach (var error in _errors)
                {
                    _output.WriteLine(error);
                }
                _errors.Clear();
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Runs a command other than show, tilt and quit on the UI thread; returns what to print,
        /// or null.
        /// </summary>
        private string RunCommand(string command, string[] words, string line)
        {
            switch (command)
            {
                case "back":
                    if (!Frame.PressBackKey())
                    {
                        App.RaiseExit(NavigationMode.Back);
                        HasExited = true;
                        _stopping = true;
                        _dispatcher.Shutdown();
                        return "Nothing to go back to: the app has exited.";
                    }
                    return null;
                case "tap":
                    return Tap(words[1], words.Length > 2 ? (int?)int.Parse(words[2], CultureInfo.InvariantCulture) : null);
                case "type":
                    return Type(words[1], TextAfter(line, 2));
                case "gesture":
                    return Gesture(words);
                case "mouse":
                    return Mouse(words);
                case "tile":
                    return Tile(words.Length > 1 ? (int?)int.Parse(words[1], CultureInfo.InvariantCulture) : null);
                default:
                    return "Unknown command: " + line.Trim() + ". Commands: " + Commands;
            }
        }

        private string Tap(string name, int? index)
        {
            var menuItem = FindAppBarItem(name);
            if (menuItem != null)
            {
                if (!menuItem.IsEnabled)
                {
                    return name + " is disabled.";
                }
                ((ApplicationBarMenuItem)menuItem).RaiseClick();
                return null;
            }
            var element = Find(name);
            if (element == null)
            {
                return "No element named " + name + ".";
            }
            if (index.HasValue)
            {
                var items = element as ItemsControl;
                var selectedIndex = element.GetType().GetProperty("SelectedIndex");
                if (items == null || selectedIndex == null)
                {
                    return name + " is not a list to pick from.";
                }
                if (index.Value < 0 || index.Value >= items.Items.Count)
                {
                    return name + " has no item " + index.Value + ".";
                }
                selectedIndex.SetValue(element, index.Value);
                return null;
            }
            var control = element as Control;
            if (control != null && !control.IsEnabled)
            {
                return name + " is disabled.";
            }
            var button = element as ButtonBase;
            if (button != null)
            {
                button.RaiseClick();
                return null;
            }
            double x = element.ActualWidth / 2, y = element.ActualHeight / 2;
            if (element.GetValue(GestureService.GestureListenerProperty) != null)
            {
                GestureService.GetGestureListener(element).PerformTap(x, y);
                return null;
            }
            element.RaiseMouseLeftButtonDown(x, y);
            element.RaiseMouseLeftButtonUp(x, y);
            return null;
        }

        private string Type(string name, string text)
        {
            var element = Find(name);
            var textBox = element as TextBox;
            var passwordBox = element as PasswordBox;
            if (textBox != null)
            {
                textBox.Text = text;
            }
            else if (passwordBox != null)
            {
                passwordBox.Password = text;
            }
            else
            {
                return element == null ? "No element named " + name + "." : name + " is not a text box.";
            }
            return null;
        }

        private string Gesture(string[] words)
        {
            var element = Find(words[1]);
            if (element == null)
            {
                return "No element named " + words[1] + ".";
            }
            var listener = GestureService.GetGestureListener(element);
            switch (words[2].ToLowerInvariant())
            {
                case "tap":
                    listener.PerformTap(Number(words, 3), Number(words, 4));
                    return null;
                case "drag":
                    listener.PerformDrag(element.ActualWidth / 2, element.ActualHeight / 2, Number(words, 3), Number(words, 4));
                    return null;
                default:
                    return "Unknown gesture: " + words[2] + " (tap X Y or drag DX DY).";
            }
        }

        private string Mouse(string[] words)
        {
            var element = Find(words[1]);
            if (element == null)
            {
                return "No element named " + words[1] + ".";
            }
            double x = Number(words, 3), y = Number(words, 4);
            switch (words[2].ToLowerInvariant())
            {
                case "down":
                    element.RaiseMouseLeftButtonDown(x, y);
                    return null;
                case "move":
                    element.RaiseMouseMove(x, y);
                    return null;
                case "up":
                    element.RaiseMouseLeftButtonUp(x, y);
                    return null;
                default:
                    return "Unknown mouse action: " + words[2] + " (down, move or up).";
            }
        }

        /// <summary>
        /// Lists the app's tiles on the start screen, or taps tile INDEX: the frame navigates to its
        /// address, as the phone opens the app there; the app's own tile finds the app open as it is.
        /// </summary>
        private string Tile(int? index)
        {
            var tiles = ShellTile.ActiveTiles.ToList();
            if (!index.HasValue)
            {
                return string.Join(Environment.NewLine, tiles.Select((t, i) => "[" + i + "] " + t.NavigationUri.OriginalString));
            }
            if (index.Value < 0 || index.Value >= tiles.Count)
            {
                return "No tile " + index.Value + ".";
            }
            if (index.Value > 0)
            {
                Frame.Navigate(tiles[index.Value].NavigationUri);
            }
            return null;
        }

        private static float Number(string[] words, int index)
        {
            return float.Parse(words[index], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The rest of the line after the first count words.
        /// </summary>
        private static string TextAfter(string line, int count)
        {
            var rest = line.TrimStart();
            for (var i = 0; i < count; i++)
            {
                var space = rest.IndexOf(' ');
                rest = space < 0 ? string.Empty : rest.Substring(space + 1).TrimStart();
            }
            return rest;
        }

        #endregion

        #region Screen

        private PhoneApplicationFrame Frame
        {
            get { return App == null ? null : App.RootVisual as PhoneApplicationFrame; }
        }

        private PhoneApplicationPage Page
        {
            get { return Frame == null ? null : Frame.Content as PhoneApplicationPage; }
        }

        /// <summary>
        /// The roots of what is on the screen, topmost first: the open popups, then the page.
        /// </summary>
        private IEnumerable<UIElement> Roots()
        {
            foreach (var popup in Popup.OpenPopups.Reverse())
            {
                yield return popup;
            }
            if (Page != null)
            {
                yield return Page;
            }
        }

        /// <summary>
        /// The first visible element of the name, searched from the topmost root down; "A/B" is the
        /// first B inside the first A (names repeat in item views).
        /// </summary>
        private FrameworkElement Find(string path)
        {
            FrameworkElement found = null;
            var roots = Roots().ToList();
            foreach (var name in path.Split('/'))
            {
                found = Find(roots, name);
                if (found == null)
                {
                    return null;
                }
                roots = Shown(found).ToList();
            }
            return found;
        }

        private static FrameworkElement Find(IEnumerable<UIElement> roots, string name)
        {
            var queue = new Queue<UIElement>(roots);
            while (queue.Count > 0)
            {
                var element = queue.Dequeue();
                if (element.Visibility == Visibility.Collapsed)
                {
                    continue;
                }
                var frameworkElement = element as FrameworkElement;
                if (frameworkElement != null && string.Equals(frameworkElement.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return frameworkElement;
                }
                foreach (var child in Shown(element))
                {
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>
        /// The children on the screen: of a Pivot or Panorama only the selected page.
        /// </summary>
        private static IEnumerable<UIElement> Shown(UIElement element)
        {
            var items = element as ItemsControl;
            if (items is Pivot || items is Panorama)
            {
                var selected = items.ItemContainerGenerator.ContainerFromIndex(SelectedIndex(items)) as UIElement;
                return selected == null ? Enumerable.Empty<UIElement>() : new[] { selected };
            }
            return element.ChildElements;
        }

        /// <summary>
        /// An app bar button or menu item of the page, by its x:Name or its text.
        /// </summary>
        private IApplicationBarMenuItem FindAppBarItem(string name)
        {
            var page = Page;
            if (page == null || page.ApplicationBar == null || Popup.OpenPopups.Count > 0)
            {
                return null;
            }
            return page.FindName(name) as IApplicationBarMenuItem
                ?? AppBarItems(page).FirstOrDefault(x => string.Equals(x.Text, name, StringComparison.OrdinalIgnoreCase));
        }

        private static IEnumerable<IApplicationBarMenuItem> AppBarItems(PhoneApplicationPage page)
        {
            return page.ApplicationBar.Buttons.OfType<IApplicationBarMenuItem>();
        }

        /// <summary>
        /// The page and the open popups: each named element with what it shows, the app bar, and
        /// what the phone printed since the last command.
        /// </summary>
        private string Screen()
        {
            var text = new StringWriter();
            var page = Page;
            if (page == null)
            {
                text.WriteLine("page: none");
            }
            else
            {
                text.WriteLine("page " + Frame.CurrentSource + " (" + page.GetType().Name + ")");
                Walk(page, 1, text);
                if (page.ApplicationBar != null && page.ApplicationBar.IsVisible)
                {
                    text.WriteLine("app bar:");
                    foreach (var item in AppBarItems(page))
                    {
                        var name = page.ScopedNames.Where(x => ReferenceEquals(x.Value, item)).Select(x => x.Key).FirstOrDefault();
                        text.WriteLine("  " + (name ?? "-") + " \"" + item.Text + "\"" + (item.IsEnabled ? string.Empty : " disabled"));
                    }
                }
            }
            foreach (var popup in Popup.OpenPopups)
            {
                text.WriteLine("popup " + (popup.Child == null ? "(empty)" : "(" + popup.Child.GetType().Name + ")"));
                if (popup.Child != null)
                {
                    Walk(popup.Child, 1, text);
                }
            }
            var log = PhoneLog.Lines;
            if (log.Count > 0)
            {
                text.WriteLine("phone:");
                foreach (var line in log)
                {
                    text.WriteLine("  " + line);
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// Prints the named elements under the element, indented by depth; lists print their items.
        /// </summary>
        private static void Walk(UIElement element, int depth, TextWriter text)
        {
            var frameworkElement = element as FrameworkElement;
            var named = frameworkElement != null && !string.IsNullOrEmpty(frameworkElement.Name);
            if (element.Visibility == Visibility.Collapsed)
            {
                if (named)
                {
                    text.WriteLine(Indent(depth) + Describe(frameworkElement) + " (collapsed)");
                }
                return;
            }
            if (named)
            {
                text.WriteLine(Indent(depth) + Describe(frameworkElement));
                depth++;
            }
            var items = element as ItemsControl;
            if (items == null)
            {
                foreach (var child in element.ChildElements)
                {
                    Walk(child, depth, text);
                }
                return;
            }
            var pages = items is Pivot || items is Panorama;
            var selected = SelectedIndex(items);
            for (var i = 0; i < items.Items.Count; i++)
            {
                var container = items.ItemContainerGenerator.ContainerFromIndex(i) as UIElement;
                var shown = pages ? Header(items.Items[i]) : ItemText(items.Items[i], container);
                text.WriteLine(Indent(depth) + "[" + i + "]" + (i == selected ? "* " : " ") + shown);
                if (pages && i == selected && container != null)
                {
                    Walk(container, depth + 1, text);
                }
            }
        }

        private static string Indent(int depth)
        {
            return new string(' ', 2 * depth);
        }

        /// <summary>
        /// "Name (Type)" and what the element shows.
        /// </summary>
        private static string Describe(FrameworkElement element)
        {
            var line = element.Name + " (" + element.GetType().Name + ")";
            var textBlock = element as TextBlock;
            var textBox = element as TextBox;
            var passwordBox = element as PasswordBox;
            var content = element as ContentControl;
            var range = element as RangeBase;
            var items = element as ItemsControl;
            if (textBlock != null)
            {
                line += " \"" + textBlock.Text + "\"";
            }
            else if (textBox != null)
            {
                line += " \"" + textBox.Text + "\"";
            }
            else if (passwordBox != null)
            {
                line += " \"" + new string('*', passwordBox.Password.Length) + "\"";
            }
            else if (content != null && content.Content != null && !(content.Content is UIElement))
            {
                line += " \"" + ItemText(content.Content, null) + "\"";
            }
            else if (range != null)
            {
                line += " " + range.Value.ToString(CultureInfo.InvariantCulture) + " of " + range.Minimum.ToString(CultureInfo.InvariantCulture) + ".." + range.Maximum.ToString(CultureInfo.InvariantCulture);
            }
            else if (items != null)
            {
                line += " " + items.Items.Count + " items";
            }
            else if (element is Image)
            {
                line += " " + ImageText((Image)element);
            }
            var control = element as Control;
            if (control != null && !control.IsEnabled)
            {
                line += " disabled";
            }
            return line;
        }

        /// <summary>
        /// An image shows where its picture comes from: "image ADDRESS", or "image" for a picture
        /// made in memory, "no image" when it has none.
        /// </summary>
        private static string ImageText(Image image)
        {
            var bitmap = image.Source as BitmapImage;
            return image.Source == null ? "no image" : bitmap != null && bitmap.UriSource != null ? "image " + bitmap.UriSource : "image";
        }

        private static int SelectedIndex(ItemsControl items)
        {
            var property = items.GetType().GetProperty("SelectedIndex");
            return property == null ? -1 : (int)property.GetValue(items);
        }

        /// <summary>
        /// A Pivot or Panorama page's header: its Header, or the item's DisplayName.
        /// </summary>
        private static string Header(object item)
        {
            var panoramaItem = item as PanoramaItem;
            var pivotItem = item as PivotItem;
            var header = panoramaItem != null ? panoramaItem.Header : pivotItem != null ? pivotItem.Header : null;
            return header != null ? Convert.ToString(header, CultureInfo.InvariantCulture) : ItemText(item, null);
        }

        /// <summary>
        /// What an item shows: the texts its container's tree shows, else its DisplayName or text.
        /// </summary>
        private static string ItemText(object item, UIElement container)
        {
            var texts = new List<string>();
            if (container != null)
            {
                CollectTexts(container, texts);
            }
            if (texts.Count > 0)
            {
                return string.Join(" | ", texts);
            }
            var displayName = item == null ? null : item.GetType().GetProperty("DisplayName", typeof(string));
            return displayName != null ? (string)displayName.GetValue(item) : Convert.ToString(item, CultureInfo.InvariantCulture);
        }

        private static void CollectTexts(UIElement element, List<string> texts)
        {
            if (element.Visibility == Visibility.Collapsed)
            {
                return;
            }
            var textBlock = element as TextBlock;
            if (textBlock != null && !string.IsNullOrWhiteSpace(textBlock.Text))
            {
                texts.Add(textBlock.Text.Trim());
            }
            if (element is Image && ((Image)element).Source != null)
            {
                texts.Add(ImageText((Image)element));
            }
            var presenter = element as ContentPresenter;
            var content = element as ContentControl;
            var value = presenter != null ? presenter.Content : content != null ? content.Content : null;
            if (value is string)
            {
                texts.Add((string)value);
            }
            foreach (var child in element.ChildElements)
            {
                CollectTexts(child, texts);
            }
        }

        #endregion
    }
}
