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
    /// app joins its screens.
    /// </summary>
    [Collection("Phone")]
    public class LibraryTests
    {
        [Fact]
        public void RecentBooksAreTheThreeOpenedLastNewestFirstAndPickingOneOpensIt()
        {
            TestBooks.Install(TestBooks.All());
            var phone = PhoneApp.Start();
            foreach (var name in new[] { TestBooks.Fb2Name, TestBooks.Utf8Name, TestBooks.EpubName, TestBooks.ZipName })
            {
                phone.OpenBook(name);
                phone.Frame.GoBack();
                phone.Frame.GoBack();
                phone.Settle();
            }

            var recent = (RecentBooksViewModel)phone.Screen<MainPageViewModel>().Items[0];
            Assert.Equal(new[] { "Books/" + TestBooks.ZipName, "Books/" + TestBooks.EpubName, "Books/" + TestBooks.Utf8Name },
                recent.Items.Cast<BookViewModel>().Select(b => b.FileName));
            recent.SelectedItem = (BookViewModel)recent.Items[1];
            Assert.Equal("Sea", phone.Reader().BookName);
        }

        [Fact]
        public void AllBooksListsEachFormatAndATitlePageShowsTheBook()
        {
            TestBooks.Install(TestBooks.All());
            var phone = PhoneApp.Start();
            var main = phone.Screen<MainPageViewModel>();
            phone.Until(() => main.Items.Count == 4);
            var all = (AllBooksViewModel)main.Items[1];
            phone.Until(() => all.Items != null && all.Items.Count == 5);

            all.SelectedItem = all.Items.Cast<BookViewModel>().Single(b => b.Title == "Река");
            var title = phone.Screen<BookTitleViewModel>();
            phone.Until(() => title.CanRead);

            Assert.Equal("Иван Бунин  ", title.Authors);
            Assert.Equal("О реке.", title.Annotation.Trim());
            Assert.Equal(300, ((System.Windows.Media.Imaging.BitmapSource)title.ImageSource).PixelWidth);
        }

        [Fact]
        public void AuthorsAreListedOnceEachAndPickingOneListsTheirBooks()
        {
            TestBooks.Install(TestBooks.All());
            // Each author's photo is searched for; the outside server stand-in answers with no image.
            using var server = new RaccoonServices.ServicesServer(System.IO.Directory.CreateTempSubdirectory().FullName).Start();
            var savedUrl = System.Environment.GetEnvironmentVariable(RaccoonCore.Infrastructure.OutsideAddress.ServicesUrlVariable);
            System.Environment.SetEnvironmentVariable(RaccoonCore.Infrastructure.OutsideAddress.ServicesUrlVariable, server.Url);
            var phone = PhoneApp.Start();
            var main = phone.Screen<MainPageViewModel>();
            phone.Until(() => main.Items.Count == 4);
            var authors = (AuthorsViewModel)main.Items[2];
            phone.Until(() => authors.Items.Count == 3);
            phone.Settle();

            Assert.Equal(new[] { "Jules Verne", "Unknown author", "Иван Бунин" },
                authors.Items.Cast<AuthorViewModel>().Select(a => a.FullName).OrderBy(n => n, System.StringComparer.Ordinal));
            authors.SelectedItem = authors.Items.Cast<AuthorViewModel>().Single(a => a.LastName == "Бунин");
            var books = phone.Screen<AuthorBooksViewModel>();
            phone.Until(() => books.Items.Count == 2);
            books.SelectedItem = (BookViewModel)books.Items[0];
            phone.Screen<BookTitleViewModel>();
            System.Environment.SetEnvironmentVariable(RaccoonCore.Infrastructure.OutsideAddress.ServicesUrlVariable, savedUrl);
        }

        [Fact]
        public void DeletingABookAfterTheConfirmationRemovesItItsPlaceAndItsTile()
        {
            TestBooks.Install(TestBooks.All());
            var phone = PhoneApp.Start();
            phone.OpenBook(TestBooks.Fb2Name);
            phone.Tap("MakeLiveTile");
            phone.Dialog<ChoiceDialogViewModel>();
            phone.Tap("Choice1");
            phone.Frame.GoBack();
            var title = phone.Screen<BookTitleViewModel>();
            phone.Until(() => title.CanDelete);

            phone.Tap("Delete");
            phone.Dialog<DeleteDialogViewModel>();
            phone.Tap("Delete");

            var all = (AllBooksViewModel)phone.Screen<MainPageViewModel>().Items[1];
            phone.Until(() => all.Items.Count == 4);
            Assert.DoesNotContain(all.Items.Cast<BookViewModel>(), b => b.Title == "Река");
            Assert.DoesNotContain("Река-id", IoC.Get<IAppSettings>().RaccoonBooks.Keys);
            Assert.DoesNotContain(ShellTile.ActiveTiles, t => t.NavigationUri.ToString().Contains(TestBooks.Fb2Name));
            Assert.False(IsolatedStorageFile.GetUserStoreForApplication().FileExists("Books/" + TestBooks.Fb2Name));
        }

        [Fact]
        public void AFileThatCannotBeReadIsRemovedAndReported()
        {
            TestBooks.Install(TestBooks.Fb2Book(), ("broken.fb2", System.Text.Encoding.ASCII.GetBytes("<FictionBook><body>")));
            PhoneLog.Clear();
            var phone = PhoneApp.Start();
            var main = phone.Screen<MainPageViewModel>();
            phone.Until(() => main.Items.Count == 4);
            var all = (AllBooksViewModel)main.Items[1];
            phone.Until(() => all.Items != null && all.Items.Count == 1);
            phone.Settle();

            Assert.Contains(PhoneLog.Lines, l => l.Contains("broken.fb2"));
            Assert.False(IsolatedStorageFile.GetUserStoreForApplication().FileExists("Books/broken.fb2"));
        }
    }
}
