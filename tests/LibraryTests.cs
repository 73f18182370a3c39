/*
 * Checks the library screens end to end: each test installs a set of books with TestBooks.Install,
 * starts the app with PhoneApp.Start, then reaches the main page's pivot items by index (0 recent
 * books, 1 all books, 2 authors) to pick entries and check the screens they lead to. Waits go
 * through phone.Until, which takes a condition to wait for, and phone.Settle is called before
 * lists are read. Because xUnit makes a new class instance for each test, every test gets its own
 * temporary directory through the services field. The Phone collection keeps these tests from
 * running alongside the reader and settings tests.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Caliburn.Micro;
using Microsoft.Phone.Shell;
using RaccoonCore.Settings;
using RaccoonReader.Screens;
using WindowsPhone;
using Xunit;

namespace RaccoonReader.Tests
{
    /// <summary>
    /// Jobs 2 to 6: the library's lists and the title page, run on the phone stand-in the way the
    /// app joins its screens. Each author's photo is searched for on the outside servers' stand-in,
    /// which answers with no image.
    /// </summary>
    [Collection("Phone")]
    public class LibraryTests : IDisposable
    {
        /// <summary>
        /// Built once per test, since xUnit makes a new instance for each test, so no test sees
        /// another's directory.
        /// </summary>
        private readonly TestServices _services = new TestServices(Directory.CreateTempSubdirectory().FullName);

        /// <summary>
        /// xUnit calls this after each test, which releases that test's services before the next
        /// one starts.
        /// </summary>
        public void Dispose()
        {
            _services.Dispose();
        }

        [Fact]
        public void RecentBooksAreTheThreeOpenedLastNewestFirstAndPickingOneOpensIt()
        {
            TestBooks.Install(TestBooks.All());
            var phone = PhoneApp.Start();
            // The four books are opened in this order, each followed by two back steps and a
            // settle, which return from the reader through the title page to the main page.
            foreach (var name in new[] { TestBooks.Fb2Name, TestBooks.Utf8Name, TestBooks.EpubName, TestBooks.ZipName })
            {
                phone.OpenBook(name);
                phone.Frame.GoBack();
                phone.Frame.GoBack();
                phone.Settle();
            }

            // Pivot item 0 is the recent books list.
            var recent = (RecentBooksViewModel)phone.Screen<MainPageViewModel>().Items[0];
            // The list is newest first and only three long: after opening the FB2, UTF-8, EPUB and
            // ZIP books in that order it holds ZIP, EPUB and UTF-8, so the FB2 book, opened first,
            // has dropped off. File names carry the Books/ folder.
            Assert.Equal(new[] { "Books/" + TestBooks.ZipName, "Books/" + TestBooks.EpubName, "Books/" + TestBooks.Utf8Name },
                recent.Items.Cast<BookViewModel>().Select(b => b.FileName));
            // Index 1 is the EPUB book, and setting SelectedItem on its own is enough to open the
            // reader on it.
            recent.SelectedItem = (BookViewModel)recent.Items[1];
            Assert.Equal("Sea", phone.Reader().BookName);
        }

        [Fact]
        public void AllBooksListsEachFormatAndATitlePageShowsTheBook()
        {
            TestBooks.Install(TestBooks.All());
            var phone = PhoneApp.Start();
            var main = phone.Screen<MainPageViewModel>();
            // The main page has four pivot items once loaded, and the all-books list is null until
            // it is first filled, hence the null check before the count.
            phone.Until(() => main.Items.Count == 4);
            var all = (AllBooksViewModel)main.Items[1];
            // Five books, one per format that the reader tests page through.
            phone.Until(() => all.Items != null && all.Items.Count == 5);

            all.SelectedItem = all.Items.Cast<BookViewModel>().Single(b => b.Title == "Река");
            var title = phone.Screen<BookTitleViewModel>();
            // The asserts wait for CanRead, which the unreadable-book test shows staying false
            // when the book cannot be loaded.
            phone.Until(() => title.CanRead);

            // Authors is compared with its two trailing spaces as the page builds it, while the
            // annotation is trimmed before comparing.
            Assert.Equal("Иван Бунин  ", title.Authors);
            Assert.Equal("О реке.", title.Annotation.Trim());
            Assert.Equal(300, ((System.Windows.Media.Imaging.BitmapSource)title.ImageSource).PixelWidth);
        }

        [Fact]
        public void AuthorsAreListedOnceEachAndPickingOneListsTheirBooks()
        {
            TestBooks.Install(TestBooks.All());
            var phone = PhoneApp.Start();
            var main = phone.Screen<MainPageViewModel>();
            phone.Until(() => main.Items.Count == 4);
            var authors = (AuthorsViewModel)main.Items[2];
            // Three authors across five books, so an author with several books is listed once.
            phone.Until(() => authors.Items.Count == 3);
            phone.Settle();

            // An ordinal sort puts the Latin names before the Cyrillic one, so the list's own
            // order is not under test here.
            Assert.Equal(new[] { "Jules Verne", "Unknown author", "Иван Бунин" },
                authors.Items.Cast<AuthorViewModel>().Select(a => a.FullName).OrderBy(n => n, StringComparer.Ordinal));
            // Picking an author opens their book list, which must hold that author's two books;
            // picking one of those opens its title page, and Screen<BookTitleViewModel> is the
            // check that it did.
            authors.SelectedItem = authors.Items.Cast<AuthorViewModel>().Single(a => a.LastName == "Бунин");
            var books = phone.Screen<AuthorBooksViewModel>();
            phone.Until(() => books.Items.Count == 2);
            books.SelectedItem = (BookViewModel)books.Items[0];
            phone.Screen<BookTitleViewModel>();
        }

        [Fact]
        public void AnAuthorFilterSetTwiceAtOnceFillsTheListsOnce()
        {
            TestBooks.Install(TestBooks.All());
            var phone = PhoneApp.Start();
            var main = phone.Screen<MainPageViewModel>();
            phone.Until(() => main.Items.Count == 4);
            var all = (AllBooksViewModel)main.Items[1];
            phone.Until(() => all.Items != null && all.Items.Count == 5);
            phone.Settle();
            // The same filter set twice in a row must fill the list only once; a second fill would
            // show as repeated entries, so the final count of five proves it.
            all.FilterAuthor = "Иван|Бунин";
            all.FilterAuthor = "Иван|Бунин";
            var authors = (AuthorsViewModel)main.Items[2];
            phone.Until(() => authors.Items.Count == 3);
            authors.SelectedItem = authors.Items.Cast<AuthorViewModel>().Single(a => a.LastName == "Бунин");
            var books = phone.Screen<AuthorBooksViewModel>();
            // The last value wins: the author page, first set to the other author, ends with the
            // two books of the filter set last.
            books.FilterAuthor = "Jules|Verne";
            books.FilterAuthor = "Иван|Бунин";
            phone.Settle();

            Assert.Equal(5, all.Items.Count);
            Assert.Equal(2, books.Items.Count);
        }

        [Fact]
        public void AnAuthorGivenByNicknameOnlyListsTheirBook()
        {
            // The second book is the FB2 template with its first and last name replaced by a
            // nickname, so its author has an empty last name and the list holds two authors.
            TestBooks.Install(TestBooks.Fb2Book(), ("nose.fb2", System.Text.Encoding.UTF8.GetBytes(
                TestBooks.Fb2("Нос").Replace("<first-name>Иван</first-name><last-name>Бунин</last-name>", "<nickname>Гоголь</nickname>"))));
            var phone = PhoneApp.Start();
            var main = phone.Screen<MainPageViewModel>();
            phone.Until(() => main.Items.Count == 4);
            var authors = (AuthorsViewModel)main.Items[2];
            phone.Until(() => authors.Items.Count == 2);
            phone.Settle();

            // The nickname-only author is found by that empty LastName.
            authors.SelectedItem = authors.Items.Cast<AuthorViewModel>().Single(a => a.LastName == "");
            var books = phone.Screen<AuthorBooksViewModel>();
            phone.Settle();
            Assert.Equal("Нос", books.Items.Cast<BookViewModel>().Single().Title);
        }

        [Fact]
        public void ATitlePageWhoseBookCannotBeReadOffersNeitherReadNorDelete()
        {
            TestBooks.Install(TestBooks.Fb2Book(), (TestBooks.EpubName, TestBooks.Epub()));
            var phone = PhoneApp.Start();
            var main = phone.Screen<MainPageViewModel>();
            phone.Until(() => main.Items.Count == 4);
            var all = (AllBooksViewModel)main.Items[1];
            phone.Until(() => all.Items != null && all.Items.Count == 2);
            phone.Settle();
            // The file is spoilt after the library has read it.
            using (var file = IsolatedStorageFile.GetUserStoreForApplication().CreateFile("Books/" + TestBooks.Fb2Name))
            {
                // CreateFile overwrites the book with an unfinished FB2, so the title read earlier
                // still shows in the list while opening the book fails.
                file.Write(System.Text.Encoding.ASCII.GetBytes("<FictionBook><body>"));
            }

            all.SelectedItem = all.Items.Cast<BookViewModel>().Single(b => b.Title == "Река");
            var title = phone.Screen<BookTitleViewModel>();
            phone.Settle();
            // Both commands stay off once the title page has settled, because loading the spoilt
            // book failed.
            Assert.False(title.CanDelete);
            Assert.False(title.CanRead);
        }

        [Fact]
        public void DeletingABookAfterTheConfirmationRemovesItItsPlaceAndItsTile()
        {
            TestBooks.Install(TestBooks.Fb2Book(), (TestBooks.EpubName, TestBooks.Epub()));
            var phone = PhoneApp.Start();
            // The book is pinned first, through MakeLiveTile and Choice1 in the confirmation
            // dialog, so the test can check that deleting it also removes its tile.
            phone.OpenBook(TestBooks.Fb2Name);
            phone.Tap("MakeLiveTile");
            phone.Dialog<ChoiceDialogViewModel>();
            phone.Tap("Choice1");
            // Back on the main page once, so the refresh asked for by the start-up load is used up.
            phone.Frame.GoBack();
            phone.Frame.GoBack();
            var main = phone.Screen<MainPageViewModel>();
            phone.Settle();
            var all = (AllBooksViewModel)main.Items[1];
            all.SelectedItem = all.Items.Cast<BookViewModel>().Single(b => b.Title == "Река");
            var title = phone.Screen<BookTitleViewModel>();
            // Delete is tapped twice: first on the title page, then in DeleteDialogViewModel to
            // confirm.
            phone.Until(() => title.CanDelete);

            phone.Tap("Delete");
            phone.Dialog<DeleteDialogViewModel>();
            phone.Tap("Delete");

            var authors = (AuthorsViewModel)phone.Screen<MainPageViewModel>().Items[2];
            // The second argument gives both counts as text, for reading when the wait ends
            // without them.
            phone.Until(() => all.Items.Count == 1 && authors.Items.Count == 1, () => all.Items.Count + " " + authors.Items.Count);
            Assert.Equal("Sea", all.Items.Cast<BookViewModel>().Single().Title);
            Assert.Equal("Jules Verne", authors.Items.Cast<AuthorViewModel>().Single().FullName);
            // Deleting also drops the book's saved entry, keyed by its FB2 document id, its pinned
            // tile and the file itself.
            Assert.DoesNotContain("Река-id", IoC.Get<IAppSettings>().RaccoonBooks.Keys);
            Assert.DoesNotContain(ShellTile.ActiveTiles, t => t.NavigationUri.ToString().Contains(TestBooks.Fb2Name));
            Assert.False(IsolatedStorageFile.GetUserStoreForApplication().FileExists("Books/" + TestBooks.Fb2Name));
        }

        [Fact]
        public void AFileThatCannotBeReadIsRemovedAndReported()
        {
            TestBooks.Install(TestBooks.Fb2Book(), ("broken.fb2", System.Text.Encoding.ASCII.GetBytes("<FictionBook><body>")));
            // The log is cleared before start, so only lines written by this run are checked.
            PhoneLog.Clear();
            var phone = PhoneApp.Start();
            var main = phone.Screen<MainPageViewModel>();
            phone.Until(() => main.Items.Count == 4);
            var all = (AllBooksViewModel)main.Items[1];
            phone.Until(() => all.Items != null && all.Items.Count == 1);
            phone.Settle();

            // The broken file is left out of the list, named in the log and deleted from Books/.
            Assert.Contains(PhoneLog.Lines, l => l.Contains("broken.fb2"));
            Assert.False(IsolatedStorageFile.GetUserStoreForApplication().FileExists("Books/broken.fb2"));
        }

        /// <summary>
        /// Readable books that the library once removed or failed on: an FB2 and a zipped FB2 in plain
        /// ASCII, a text with no blank line, and a text whose author line has only spaces after the
        /// colon.
        /// </summary>
        [Fact]
        public void PlainAsciiFb2sAndTextsWithoutABlankLineOrAnAuthorNameAreListed()
        {
            // The book has a title and a document id but no author element, and every character in
            // it is ASCII.
            var fb2 = System.Text.Encoding.ASCII.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<FictionBook xmlns=\"http://www.gribuser.ru/xml/fictionbook/2.0\"><description><title-info>" +
                "<book-title>Plain</book-title></title-info><document-info><id>plain-id</id></document-info></description>" +
                "<body><section><p>A plain story.</p></section></body></FictionBook>");
            // The zip holds the same FB2 bytes under the name plain.fb2.
            TestBooks.Install(("plain.fb2", fb2), ("plain.fb2.zip", TestBooks.Zip("plain.fb2", fb2)),
                ("note.txt", System.Text.Encoding.ASCII.GetBytes("A short note.\nIts second line.\n")),
                ("nameless.txt", System.Text.Encoding.ASCII.GetBytes("Raccoon Book\n\n\n\nAuthor:   \n\nThe story.\n\n")));
            PhoneLog.Clear();
            var phone = PhoneApp.Start();
            var main = phone.Screen<MainPageViewModel>();
            phone.Until(() => main.Items.Count == 4);
            var all = (AllBooksViewModel)main.Items[1];
            // Waits for any count rather than four, so a book wrongly left out fails the list
            // comparison below instead of the wait.
            phone.Until(() => all.Items != null && all.Items.Count > 0);
            phone.Settle();

            Assert.Equal(new[] { "Books/nameless.txt", "Books/note.txt", "Books/plain.fb2", "Books/plain.fb2.zip" },
                all.Items.Cast<BookViewModel>().Select(b => b.FileName).OrderBy(n => n, StringComparer.Ordinal));
            // An empty log shows that none of the four books was reported as unreadable.
            Assert.Empty(PhoneLog.Lines);
        }

        [Fact]
        public void AnFb2WithoutADocumentIdIsListedAndOpens()
        {
            // The FB2 template with its whole document-info element removed, so the book has no
            // document id.
            TestBooks.Install((TestBooks.Fb2Name, System.Text.Encoding.UTF8.GetBytes(
                TestBooks.Fb2("Река").Replace("<document-info><id>Река-id</id></document-info>", string.Empty))));
            PhoneLog.Clear();
            var phone = PhoneApp.Start();

            // The book still opens with its title, and nothing is logged.
            Assert.Equal("Река", phone.OpenBook(TestBooks.Fb2Name).BookName);
            Assert.Empty(PhoneLog.Lines);
        }
    }
}
