using System;
using System.IO;
using System.IO.Compression;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Phone.Controls;
using RaccoonCore.Infrastructure;
using RaccoonReader.Controls;
using RaccoonReader.Screens;
using RaccoonServices;

namespace RaccoonReader.Tests
{
    /// <summary>
    /// Small books of each format the library reads, made in code, and the app started on the phone
    /// stand-in with them in the Books folder, where a storage download puts them.
    /// </summary>
    internal static class TestBooks
    {
        public const string Fb2Name = "river.fb2";
        public const string ZipName = "river.fb2.zip";
        public const string Cp1251Name = "forest.txt";
        public const string Utf8Name = "meadow.txt";
        public const string EpubName = "sea.epub";

        /// <summary>
        /// A PNG header of the given size: all the stand-in reads of a picture.
        /// </summary>
        public static byte[] Png(int width, int height)
        {
            return new byte[] { 0x89, 0x50, 0x4E, 0x47, 13, 10, 26, 10, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52,
                0, 0, (byte)(width >> 8), (byte)width, 0, 0, (byte)(height >> 8), (byte)height, 8, 6, 0, 0, 0 };
        }

        /// <summary>
        /// Numbered Russian sentences, long enough to fill a few pages.
        /// </summary>
        public static string[] Paragraphs(string chapter, int count)
        {
            return Enumerable.Range(1, count).Select(i => string.Format(
                "{0} {1}. Путешественники переправились через широкую реку и долго шли по удивительному лесу, разговаривая о приключениях.",
                chapter, i)).ToArray();
        }

        private static string Ps(string chapter, int count)
        {
            return string.Concat(Paragraphs(chapter, count).Select(p => "<p>" + p + "</p>"));
        }

        public static string Fb2(string title)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<FictionBook xmlns=\"http://www.gribuser.ru/xml/fictionbook/2.0\" xmlns:l=\"http://www.w3.org/1999/xlink\">" +
                "<description><title-info><genre>prose</genre><author><first-name>Иван</first-name><last-name>Бунин</last-name></author>" +
                "<book-title>" + title + "</book-title><annotation><p>О реке.</p></annotation>" +
                "<coverpage><image l:href=\"#cover.png\"/></coverpage></title-info>" +
                "<document-info><id>" + title + "-id</id></document-info></description>" +
                "<body><title><p>" + title + "</p></title><epigraph><p>Всё течёт.</p><text-author>Гераклит</text-author></epigraph>" +
                "<section><title><p>Глава первая</p></title><epigraph><p>Вода камень точит.</p></epigraph>" + Ps("Первая", 14) +
                "<poem><stanza><v>Шумит река,</v><v>Поёт волна.</v></stanza></poem>" + Ps("Поэма", 4) + "</section>" +
                "<section><title><p>Глава вторая</p></title><image l:href=\"#map.png\"/>" + Ps("Вторая", 14) + "</section>" +
                "</body><binary id=\"cover.png\" content-type=\"image/png\">" + Convert.ToBase64String(Png(300, 400)) + "</binary>" +
                "<binary id=\"map.png\" content-type=\"image/png\">" + Convert.ToBase64String(Png(200, 100)) + "</binary></FictionBook>";
        }

        /// <summary>
        /// A text book: paragraphs split by blank lines, a chapter after three blank lines.
        /// </summary>
        public static string Text(string name)
        {
            return string.Join("\n\n", Paragraphs(name, 12)) + "\n\n\n\n" + string.Join("\n\n", Paragraphs(name + " два", 12)) + "\n\n";
        }

        public static byte[] Epub()
        {
            var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                AddEpubStart(zip);
                Add(zip, "OEBPS/content.opf",
                    "<?xml version=\"1.0\"?><package xmlns=\"http://www.idpf.org/2007/opf\" version=\"2.0\" unique-identifier=\"id\">" +
                    "<metadata xmlns:dc=\"http://purl.org/dc/elements/1.1/\"><dc:title>Sea</dc:title><dc:creator>Jules Verne</dc:creator>" +
                    "<dc:identifier id=\"id\">sea-id</dc:identifier></metadata>" +
                    "<manifest><item id=\"ncx\" href=\"toc.ncx\" media-type=\"application/x-dtbncx+xml\"/>" +
                    "<item id=\"ch1\" href=\"ch1.xhtml\" media-type=\"application/xhtml+xml\"/>" +
                    "<item id=\"ch2\" href=\"ch2.xhtml\" media-type=\"application/xhtml+xml\"/></manifest>" +
                    "<spine toc=\"ncx\"><itemref idref=\"ch1\"/><itemref idref=\"ch2\"/></spine></package>");
                Add(zip, "OEBPS/toc.ncx",
                    "<?xml version=\"1.0\"?><ncx xmlns=\"http://www.daisy.org/z3986/2005/ncx/\" version=\"2005-1\"><navMap>" +
                    "<navPoint id=\"p1\" playOrder=\"1\"><navLabel><text>One</text></navLabel><content src=\"ch1.xhtml\"/></navPoint>" +
                    "<navPoint id=\"p2\" playOrder=\"2\"><navLabel><text>Two</text></navLabel><content src=\"ch2.xhtml\"/></navPoint></navMap></ncx>");
                Add(zip, "OEBPS/ch1.xhtml", Xhtml("One", Ps("Море", 12)));
                Add(zip, "OEBPS/ch2.xhtml", Xhtml("Two", Ps("Остров", 12)));
            }
            return stream.ToArray();
        }

        private static string Xhtml(string title, string body)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title>" + title +
                "</title></head><body><h1>" + title + "</h1>" + body + "</body></html>";
        }

        /// <summary>
        /// The entries every EPUB begins with: the mimetype and a container naming OEBPS/content.opf.
        /// </summary>
        public static void AddEpubStart(ZipArchive zip)
        {
            Add(zip, "mimetype", "application/epub+zip");
            Add(zip, "META-INF/container.xml",
                "<?xml version=\"1.0\"?><container version=\"1.0\" xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\">" +
                "<rootfiles><rootfile full-path=\"OEBPS/content.opf\" media-type=\"application/oebps-package+xml\"/></rootfiles></container>");
        }

        public static void Add(ZipArchive zip, string name, string text)
        {
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
            {
                writer.Write(text);
            }
        }

        public static byte[] Zip(string entryName, byte[] data)
        {
            var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            using (var entry = zip.CreateEntry(entryName).Open())
            {
                entry.Write(data, 0, data.Length);
            }
            return stream.ToArray();
        }

        public static byte[] Cp1251(string text)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            return Encoding.GetEncoding(1251).GetBytes(text);
        }

        /// <summary>
        /// Empties the Books folder, the settings and the book tiles, as on a new phone, and puts the given books
        /// where a download puts them.
        /// </summary>
        public static void Install(params (string Name, byte[] Data)[] books)
        {
            IsolatedStorageSettings.ApplicationSettings.Clear();
            foreach (var tile in Microsoft.Phone.Shell.ShellTile.ActiveTiles.Where(t => t.NavigationUri.ToString().Contains("FileName=")).ToList())
            {
                tile.Delete();
            }
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.CreateDirectory("Books");
                foreach (var name in store.GetFileNames("Books/*"))
                {
                    store.DeleteFile("Books/" + name);
                }
                foreach (var book in books)
                {
                    using (var file = store.CreateFile("Books/" + book.Name))
                    {
                        file.Write(book.Data, 0, book.Data.Length);
                    }
                }
            }
        }

        public static (string, byte[]) Fb2Book()
        {
            return (Fb2Name, Encoding.UTF8.GetBytes(Fb2("Река")));
        }

        public static (string, byte[])[] All()
        {
            return new[]
            {
                Fb2Book(),
                (ZipName, Zip("river.fb2", Encoding.UTF8.GetBytes(Fb2("Река в архиве")))),
                (Cp1251Name, Cp1251(Text("Лес"))),
                (Utf8Name, Encoding.UTF8.GetBytes(Text("Луг"))),
                (EpubName, Epub())
            };
        }
    }

    /// <summary>
    /// The outside servers' stand-in serving a folder, with the app's outside addresses pointed at it
    /// until it is disposed.
    /// </summary>
    internal sealed class TestServices : IDisposable
    {
        private readonly string _savedUrl = Environment.GetEnvironmentVariable(OutsideAddress.ServicesUrlVariable);
        private readonly ServicesServer _server;

        public TestServices(string folder)
        {
            _server = new ServicesServer(folder).Start();
            Environment.SetEnvironmentVariable(OutsideAddress.ServicesUrlVariable, _server.Url);
        }

        public string Url
        {
            get { return _server.Url; }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(OutsideAddress.ServicesUrlVariable, _savedUrl);
            _server.Dispose();
        }
    }

    /// <summary>
    /// The app run on the phone stand-in's dispatcher on the test's thread, as the phone shell runs it.
    /// </summary>
    internal sealed class PhoneApp
    {
        private PhoneApp()
        {
        }

        public PhoneApplicationFrame Frame
        {
            get { return (PhoneApplicationFrame)Application.Current.RootVisual; }
        }

        public FrameworkElement Page
        {
            get { return (FrameworkElement)Frame.Content; }
        }

        /// <summary>
        /// The view model of the page on show, once it is of type T.
        /// </summary>
        public T Screen<T>() where T : class
        {
            T screen = null;
            Until(() => (screen = Page == null ? null : Page.DataContext as T) != null, () => "page " + Page);
            return screen;
        }

        /// <summary>
        /// Starts the app as the phone does: the test's thread becomes the UI thread, the app is
        /// made on it and Startup opens the first page.
        /// </summary>
        public static PhoneApp Start()
        {
            var dispatcher = Deployment.Current.Dispatcher;
            dispatcher.BindToCurrentThread();
            SynchronizationContext.SetSynchronizationContext(dispatcher.SynchronizationContext);
            var app = new App();
            app.RaiseStartup();
            return new PhoneApp();
        }

        /// <summary>
        /// Runs the UI thread's work until the condition holds; fails after 30 seconds.
        /// </summary>
        public void Until(Func<bool> condition, Func<string> state = null)
        {
            var end = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                Deployment.Current.Dispatcher.DoEvents();
                if (condition())
                {
                    return;
                }
                if (DateTime.UtcNow > end)
                {
                    throw new TimeoutException("The app did not reach the expected state. " + (state == null ? "" : state()));
                }
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Runs the UI thread's work until nothing more arrives for a moment and no work waits for a
        /// worker thread.
        /// </summary>
        public void Settle()
        {
            var quiet = 0;
            Until(() =>
            {
                quiet = Deployment.Current.Dispatcher.HasPendingWork || ThreadPool.PendingWorkItemCount > 0 ? 0 : quiet + 1;
                return quiet > 20;
            });
        }

        /// <summary>
        /// The view model of the dialog on show, once one of type T is open.
        /// </summary>
        public T Dialog<T>() where T : class
        {
            T dialog = null;
            Until(() => (dialog = Popup.OpenPopups.Select(p => p.Child as FrameworkElement)
                .Select(c => c == null ? null : c.DataContext as T).LastOrDefault(d => d != null)) != null);
            return dialog;
        }

        /// <summary>
        /// Taps the named button of the open dialog or of the page, or the app bar button that calls
        /// the method of that name.
        /// </summary>
        public void Tap(string name)
        {
            var button = Popup.OpenPopups.Select(p => p.Child as FrameworkElement).Where(c => c != null)
                .Select(c => c.FindName(name)).LastOrDefault(b => b != null) ?? Page.FindName(name);
            if (button != null)
            {
                ((ButtonBase)button).RaiseClick();
            }
            else
            {
                ((PhoneApplicationPage)Page).ApplicationBar.Buttons.OfType<Caliburn.Micro.AppBarButton>().Single(b => b.Message == name).RaiseClick();
            }
            Settle();
        }

        public BookViewer Viewer
        {
            get { return (BookViewer)Page.FindName("BookViewer"); }
        }

        /// <summary>
        /// From the main page through All books and the book's title page into the reader, once the
        /// first page is laid out.
        /// </summary>
        public PageBookViewModel OpenBook(string fileName)
        {
            var main = Screen<MainPageViewModel>();
            Until(() => main.Items.Count == 4);
            var all = (AllBooksViewModel)main.Items[1];
            Until(() => all.Items != null && all.Items.Count > 0);
            all.SelectedItem = all.Items.Cast<BookViewModel>().Single(b => b.FileName == "Books/" + fileName);
            var title = Screen<BookTitleViewModel>();
            Until(() => title.CanRead);
            title.Read();
            return Reader();
        }

        /// <summary>
        /// The reader on show, once its first page is laid out.
        /// </summary>
        public PageBookViewModel Reader()
        {
            var reader = Screen<PageBookViewModel>();
            Until(() => reader.PageNumberString != null && Viewer.PageTransition != null);
            Settle();
            return reader;
        }

        /// <summary>
        /// Where the reader is: the chapter's first paragraph and the page within the chapter.
        /// </summary>
        public (int, int) Place
        {
            get { return (Viewer.ChapterIndex, Viewer.PageOffsetIndex); }
        }

        /// <summary>
        /// Taps the right or left half of the page, as the reader's tap turns pages.
        /// </summary>
        public void TapPage(bool forward)
        {
            GestureService.GetGestureListener(Viewer).PerformTap(forward ? 400 : 80, 400);
            Settle();
        }
    }
}
