/*
 * Builds a temporary folder of books and images for each test and serves it through TestServices.
 * The tests drive the catalogue screens, the Gutenberg reader and the image search against that
 * folder, checking browsing, paging, the book dialog, downloads into isolated storage, failures
 * and the trial limit. Because xUnit makes a new instance for every test, each test gets a fresh
 * folder and server, and Dispose removes both afterwards. The UI tests start the phone app, wait
 * for the main page's four items and reach a catalogue through the storages page. They select an
 * entry, press Download to open the book dialog and, after the download, wait for the file before
 * finding the book in All books.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using GoogleSearch;
using Microsoft.Phone.Controls;
using RaccoonCore.Atom;
using RaccoonCore.Infrastructure;
using RaccoonReader.Properties;
using RaccoonReader.Screens;
using RaccoonServices;
using WindowsPhone;
using Xunit;

namespace RaccoonReader.Tests
{
    /// <summary>
    /// Jobs 16, 17, 4 (the author's photo), 24 and the OPDS readers of 26: the catalogues and the
    /// image search run against the services stand-in serving a folder made here, with
    /// RACCOON_SERVICES_URL pointing at it. Ebooksgratuits runs the same path as Feedbooks.
    /// </summary>
    [Collection("Phone")]
    public class CatalogueTests : IDisposable
    {
        /// <summary>
        /// The GUID keeps each test's folder apart from every other test and run.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "catalogue-" + Guid.NewGuid().ToString("N"));
        private readonly TestServices _services;

        public CatalogueTests()
        {
            // Twelve epubs in the Adventures subfolder make a folder long enough for the paging
            // test.
            Directory.CreateDirectory(Path.Combine(_folder, "Adventures"));
            for (var i = 1; i <= 12; i++)
            {
                // The {0:00} format pads to two digits, so i = 1 writes "Adventure 01.epub", which
                // the paging test expects as the first entry.
                File.WriteAllBytes(Path.Combine(_folder, "Adventures", string.Format("Adventure {0:00}.epub", i)), TestBooks.Epub());
            }
            File.WriteAllBytes(Path.Combine(_folder, "Around the World.epub"), TestBooks.Epub());
            // The picture shares the epub's name; the book dialog expects its image at
            // /images/Around%20the%20World.png.
            File.WriteAllBytes(Path.Combine(_folder, "Around the World.png"), TestBooks.Png(60, 90));
            File.WriteAllBytes(Path.Combine(_folder, "Dark Alleys.fb2.zip"), TestBooks.Zip("Dark Alleys.fb2", Encoding.UTF8.GetBytes(TestBooks.Fb2("Тёмные аллеи"))));
            File.WriteAllText(Path.Combine(_folder, "Plain Tale.txt"), TestBooks.Text("Сказка"));
            // This is the single result the Jules Verne image search is expected to return.
            File.WriteAllBytes(Path.Combine(_folder, "Jules Verne.png"), TestBooks.Png(40, 50));
            for (var i = 1; i <= 11; i++)
            {
                // Eleven images give the Ivan Bunin search enough results to fill a page of
                // ServicesServer.PageSize and go on to a second page, as the search test expects.
                File.WriteAllBytes(Path.Combine(_folder, "Adventures", string.Format("Ivan Bunin {0:00}.png", i)), TestBooks.Png(40, 50));
            }
            // The server is made only after the folder's content is complete.
            _services = new TestServices(_folder);
        }

        public void Dispose()
        {
            _services.Dispose();
            // The second argument deletes the folder with everything in it.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Feedbooks is expected to list the root as two entries, Adventures and Around the World.
        /// Picking the book opens a dialog whose title, author, annotation (the file name) and
        /// image all come from the served folder, and Download stores the epub in the library. The
        /// Adventures folder is then paged.
        /// </summary>
        [Fact]
        public void FeedbooksBrowsesPagesOnAndDownloadsTheEpubIntoTheLibrary()
        {
            TestBooks.Install();
            var phone = PhoneApp.Start();
            var main = phone.Screen<MainPageViewModel>();
            phone.Until(() => main.Items.Count == 4);
            // Items[1] is All books among the main page's four items.
            var allBooks = (AllBooksViewModel)main.Items[1];
            var feedbooks = OpenCatalogue<FeedbooksViewModel>(phone, MainItemType.Feedbooks);
            phone.Until(() => feedbooks.MetaData.Count == 2);
            Assert.Equal(new[] { "Adventures", "Around the World" }, feedbooks.MetaData.Select(e => e.Title));

            feedbooks.SelectedItem = feedbooks.MetaData[1];
            var dialog = TapDownload(phone);
            Assert.Equal("Around the World", dialog.Title);
            Assert.Equal("Jules Verne", dialog.Authors);
            Assert.Equal("Around the World.epub", dialog.Annotation);
            Assert.Equal(_services.Url + "/images/Around%20the%20World.png", ((BitmapImage)dialog.ImageSource).UriSource.AbsoluteUri);
            dialog.Download();
            // The stored name drops the spaces: "Around the World" becomes
            // Books/AroundtheWorld.epub.
            InLibraryAfterBack(phone, allBooks, "Books/AroundtheWorld.epub");

            // InLibraryAfterBack went back to the main page, so the catalogue has to be opened
            // again from the storages item.
            feedbooks = OpenCatalogue<FeedbooksViewModel>(phone, MainItemType.Feedbooks);
            phone.Until(() => feedbooks.MetaData.Count == 2);
            feedbooks.SelectedItem = feedbooks.MetaData[0];
            // Selecting the Adventures folder replaces the two root entries with eleven, starting
            // at Adventure 01.
            phone.Until(() => feedbooks.MetaData.Count == 11);
            Assert.Equal("Adventure 01", feedbooks.MetaData[0].Title);
            // Picking entry 10, the last of the eleven, is expected to bring a page of two entries
            // that begins with Adventure 11, after which the screen can go back.
            feedbooks.SelectedItem = feedbooks.MetaData[10];
            phone.Until(() => feedbooks.MetaData.Count == 2 && feedbooks.MetaData[0].Title == "Adventure 11");
            Assert.True(feedbooks.CanGoBack);
        }

        [Fact]
        public void FlibustaDownloadsAnFb2Zip()
        {
            TestBooks.Install();
            var phone = PhoneApp.Start();
            var main = phone.Screen<MainPageViewModel>();
            phone.Until(() => main.Items.Count == 4);
            var allBooks = (AllBooksViewModel)main.Items[1];
            // Flibusta is shown through the general OpdsViewModel, not a screen of its own.
            var flibusta = OpenCatalogue<OpdsViewModel>(phone, MainItemType.Flibusta);
            phone.Until(() => flibusta.MetaData.Count == 2);
            flibusta.SelectedItem = flibusta.MetaData.Single(e => e.Title == "Dark Alleys");
            var dialog = TapDownload(phone);
            Assert.Equal("Иван Бунин", dialog.Authors);
            dialog.Download();
            // The library's title is the Cyrillic one written into the FB2 inside the zip, not the
            // catalogue entry's title.
            Assert.Equal("Тёмные аллеи", InLibraryAfterBack(phone, allBooks, "Books/DarkAlleys.fb2.zip").Title);
        }

        /// <summary>
        /// GutenbergReader is called directly, without the UI. Each callback sets a
        /// ManualResetEvent, so the test waits up to 20 seconds for the search and then for the
        /// download. The downloaded bytes must equal the file on disk.
        /// </summary>
        [Fact]
        public void GutenbergSearchesAndDownloadsAText()
        {
            Feed feed = null;
            var found = new ManualResetEvent(false);
            GutenbergReader.Parse(GutenbergReader.GetTitlesSearchPath("Plain"), f => { feed = f; found.Set(); }, false);
            Assert.True(found.WaitOne(TimeSpan.FromSeconds(20)));
            var book = GutenbergReader.FilterEntries(feed.Entries).Single();
            Assert.Equal("Plain Tale", book.Title);
            Assert.True(GutenbergReader.IsGutenbergBook(book.ID));

            byte[] text = null;
            var downloaded = new ManualResetEvent(false);
            GutenbergReader.DownloadTxtFile(book, bytes => { text = bytes; downloaded.Set(); });
            Assert.True(downloaded.WaitOne(TimeSpan.FromSeconds(20)));
            Assert.Equal(File.ReadAllBytes(Path.Combine(_folder, "Plain Tale.txt")), text);
        }

        /// <summary>
        /// An alternate link without a type and a thumbnail link without an Href must not drop the
        /// entry. Assert.Same checks that FilterEntries returns the very same object.
        /// </summary>
        [Fact]
        public void GutenbergListsABookWhoseLinksLackATypeOrAnAddress()
        {
            var book = new Entry
            {
                ID = "http://m.gutenberg.org/ebooks/7.opds",
                Title = "Plain Tale",
                Links = new[] { new Link { Rel = "alternate", Href = "http://m.gutenberg.org/ebooks/7" }, new Link { Rel = "http://opds-spec.org/image/thumbnail", Type = "image/png" } },
            };
            Assert.Same(book, GutenbergReader.FilterEntries(new[] { book }).Single());
        }

        /// <summary>
        /// The first link has no Type, so the entry must not count as a folder. The download path
        /// must come from the second link, the acquisition one.
        /// </summary>
        [Fact]
        public void ABookWhoseFirstLinkHasNoTypeIsNoFolder()
        {
            var reader = new FeedbooksReader();
            var book = new Entry
            {
                Title = "Around the World",
                Links = new[] { new Link { Rel = "alternate", Href = _services.Url + "/books/1" }, new Link { Rel = "http://opds-spec.org/acquisition", Type = "application/epub+zip", Href = _services.Url + "/download/Around%20the%20World.epub" } },
            };
            Assert.False(reader.GetIsEntryFolder(book));
            Assert.Equal(book.Links[1].Href, reader.GetOpdsBookDownloadPath(book));
        }

        /// <summary>
        /// The authors page is expected to list the one installed author and to show the picture
        /// the image search finds.
        /// </summary>
        [Fact]
        public void AnAuthorsPhotoComesFromTheImageSearch()
        {
            TestBooks.Install((TestBooks.EpubName, TestBooks.Epub()));
            var phone = PhoneApp.Start();
            var main = phone.Screen<MainPageViewModel>();
            phone.Until(() => main.Items.Count == 4);
            var authors = (AuthorsViewModel)main.Items[2];
            // Until the search answers, ImageSource holds a relative URI, so the test waits for an
            // absolute one.
            phone.Until(() => authors.Items.Count == 1 && ((BitmapImage)((AuthorViewModel)authors.Items[0]).ImageSource).UriSource.IsAbsoluteUri);
            Assert.Equal(_services.Url + "/images/Jules%20Verne.png", ((BitmapImage)((AuthorViewModel)authors.Items[0]).ImageSource).UriSource.AbsoluteUri);
        }

        /// <summary>
        /// No server answers: without a cookie yet its fetch fails, with one the search itself
        /// fails; either way the author is listed with the default picture.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("NID=42")]
        public void AnAuthorIsListedWhenTheImageSearchFails(string cookie)
        {
            TestBooks.Install((TestBooks.EpubName, TestBooks.Epub()));
            GoogleSearch.GoogleSearch.Instance.Cookie = cookie;
            // A stand-in made but not started: nothing answers on its free port.
            Environment.SetEnvironmentVariable(OutsideAddress.ServicesUrlVariable, new ServicesServer(_folder).Url);
            var phone = PhoneApp.Start();
            var main = phone.Screen<MainPageViewModel>();
            phone.Until(() => main.Items.Count == 4);
            var authors = (AuthorsViewModel)main.Items[2];
            phone.Until(() => authors.Items.Count == 1);
            // A relative UriSource means the default picture stayed in place.
            Assert.False(((BitmapImage)((AuthorViewModel)authors.Items[0]).ImageSource).UriSource.IsAbsoluteUri);
        }

        [Fact]
        public void AnImageSearchSendsTheSessionCookie()
        {
            Deployment.Current.Dispatcher.BindToCurrentThread();
            // A server of its own on a free port, to see the request's Cookie header.
            var url = new ServicesServer(_folder).Url;
            var google = new HttpListener();
            google.Prefixes.Add(url + "/");
            google.Start();
            // Captures the first request's Cookie header and closes its response at once.
            // sent.Result blocks until a request arrives.
            var sent = google.GetContextAsync().ContinueWith(t => { var cookie = t.Result.Request.Headers["Cookie"]; t.Result.Response.Close(); return cookie; });
            GoogleSearch.GoogleSearch.Instance.Cookie = "NID=42";
            // The callbacks are empty because only the request itself is checked.
            GoogleSearchResultSetFactory.Instance.GetResultSet(url + "/search?tbm=isch&q=Jules+Verne", set => { }, error => { });
            google.Close();
            Assert.Equal("NID=42", sent.Result);
        }

        [Fact]
        public void AnImageSearchGivesItsOwnResultsRelatedTermsAndPages()
        {
            Deployment.Current.Dispatcher.BindToCurrentThread();
            GoogleSearchResultSet verne = null;
            GoogleSearchResultSet bunin = null;
            // Both results are read right after these calls, so the callbacks must already have
            // run when GetResultSet returns.
            GoogleSearchResultSetFactory.Instance.GetResultSet(_services.Url + "/search?tbm=isch&q=Jules+Verne", set => verne = set, error => { });
            GoogleSearchResultSetFactory.Instance.GetResultSet(_services.Url + "/search?tbm=isch&q=Ivan+Bunin", set => bunin = set, error => { });
            Assert.Equal(_services.Url + "/images/Jules%20Verne.png", verne.Results.Single().Link);
            // A single result gives no paging links.
            Assert.Empty(verne.PagingLinks);
            Assert.Equal(ServicesServer.PageSize, bunin.Results.Count);
            Assert.Equal(_services.Url + "/images/Adventures/Ivan%20Bunin%2001.png", bunin.Results[0].Link);
            Assert.Equal(new[] { "Ivan", "Bunin" }, bunin.RelatedTermLinks.Select(link => link.Title));
            // Two pages of Bunin images give links 1 and 2 plus a third, Next, which is flagged by
            // its Next property.
            Assert.Equal(new[] { "1", "2", "Next" }, bunin.PagingLinks.Select(link => link.Title));
            Assert.True(bunin.PagingLinks[2].Next);
        }

        [Fact]
        public void InTrialAFullLibraryRefusesTheDownload()
        {
            // TestBooks.All is expected to give five books, as the wait on All books confirms.
            TestBooks.Install(TestBooks.All());
            var phone = PhoneApp.Start();
            var main = phone.Screen<MainPageViewModel>();
            phone.Until(() => main.Items.Count == 4);
            var allBooks = (AllBooksViewModel)main.Items[1];
            phone.Until(() => allBooks.Items != null && allBooks.Items.Count == 5);
            var feedbooks = OpenCatalogue<FeedbooksViewModel>(phone, MainItemType.Feedbooks);
            phone.Until(() => feedbooks.MetaData.Count == 2);
            feedbooks.SelectedItem = feedbooks.MetaData[1];
            // With those books in the library, selecting a catalogue book leaves CanDownload
            // false.
            Assert.False(feedbooks.CanDownload);
        }

        [Fact]
        public void AFailedDownloadIsReported()
        {
            TestBooks.Install();
            var phone = PhoneApp.Start();
            var feedbooks = OpenCatalogue<FeedbooksViewModel>(phone, MainItemType.Feedbooks);
            phone.Until(() => feedbooks.MetaData.Count == 2);
            // The epub is deleted after the list has loaded, so the entry still shows but fetching
            // it fails.
            File.Delete(Path.Combine(_folder, "Around the World.epub"));
            feedbooks.SelectedItem = feedbooks.MetaData[1];
            // Clearing the log means only the messages from this download are checked.
            PhoneLog.Clear();
            TapDownload(phone).Download();
            phone.Until(() => PhoneLog.Lines.Any(line => line.Contains(AppResources.DropBoxView_ErrorDuringDownloading)));
            // After the failure the book can be downloaded again.
            Assert.True(feedbooks.CanDownload);
        }

        /// <summary>
        /// A Flibusta book served with an empty body is reported as a failed download and the
        /// screen can be used again.
        /// </summary>
        [Fact]
        public void FlibustaEmptyDownloadIsReported()
        {
            // The zero-byte file adds a third entry to Flibusta's list.
            File.WriteAllBytes(Path.Combine(_folder, "Empty.fb2.zip"), new byte[0]);
            TestBooks.Install();
            var phone = PhoneApp.Start();
            var flibusta = OpenCatalogue<OpdsViewModel>(phone, MainItemType.Flibusta);
            phone.Until(() => flibusta.MetaData.Count == 3);
            flibusta.SelectedItem = flibusta.MetaData.Single(e => e.Title == "Empty");
            PhoneLog.Clear();
            TapDownload(phone).Download();
            // Waits both for a log line and for the screen to be enabled again, so the assertion
            // sees the finished log.
            phone.Until(() => PhoneLog.Lines.Count > 0 && flibusta.IsEnabled);

            // Exactly one line is expected: the message box with the download error.
            Assert.Equal(new[] { "[MessageBox] " + AppResources.DropBoxView_ErrorDuringDownloading }, PhoneLog.Lines);
            Assert.True(flibusta.CanDownload);
        }

        /// <summary>
        /// Picks the catalogue on the storages page, as a tap on its item does, and returns its
        /// screen.
        /// </summary>
        private static T OpenCatalogue<T>(PhoneApp phone, MainItemType type) where T : class
        {
            var main = phone.Screen<MainPageViewModel>();
            // The main page and the storages page fill in asynchronously, so the helper waits for
            // four and then five items.
            phone.Until(() => main.Items.Count == 4);
            var storages = (StoragesViewModel)main.Items[3];
            phone.Until(() => storages.MainPageItems.Count == 5);
            // Setting SelectedItem leads to the same navigation as tapping the item.
            storages.SelectedItem = storages.MainPageItems.Single(i => i.ItemType == type);
            return phone.Screen<T>();
        }

        /// <summary>
        /// Waits for the download to land in the library folder, goes back to the main page and
        /// returns the book as All books then lists it.
        /// </summary>
        private static BookViewModel InLibraryAfterBack(PhoneApp phone, AllBooksViewModel allBooks, string fileName)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The store is disposed once the file exists, before the navigation back.
                phone.Until(() => store.FileExists(fileName));
            }
            phone.Frame.GoBack();
            BookViewModel book = null;
            // The assignment inside the predicate keeps the book that was found, so it can be
            // returned.
            phone.Until(() => (book = allBooks.Items.Cast<BookViewModel>().FirstOrDefault(b => b.FileName == fileName)) != null);
            return book;
        }

        /// <summary>
        /// Taps the page's download button and returns the book dialog it opens.
        /// </summary>
        private static OpdsBookViewModel TapDownload(PhoneApp phone)
        {
            // The button is found by its Message, "Download". The wait on IsEnabled covers a
            // selection that is still loading.
            var download = ((PhoneApplicationPage)phone.Page).ApplicationBar.Buttons.OfType<Caliburn.Micro.AppBarButton>().Single(b => b.Message == "Download");
            phone.Until(() => download.IsEnabled);
            download.RaiseClick();
            OpdsBookViewModel dialog = null;
            // The dialog is the first open popup whose child has an OpdsBookViewModel as its
            // DataContext.
            phone.Until(() => (dialog = Popup.OpenPopups.Select(p => ((System.Windows.FrameworkElement)p.Child).DataContext).OfType<OpdsBookViewModel>().FirstOrDefault()) != null);
            return dialog;
        }
    }
}
