using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls.Primitives;
using Caliburn.Micro;
using RaccoonReader.Properties;
using RaccoonReader.Screens;
using RaccoonReader.Services;
using RaccoonReader.SLUtils;
using WindowsPhone;
using Xunit;

namespace RaccoonReader.Tests
{
    /// <summary>
    /// Jobs 14 and 15: Dropbox and SkyDrive sign in, browse into a subfolder and download a book into
    /// the library; the storages stand on a folder made here (the DropNet stand-in's folder and the
    /// stand-in Live server's folder).
    /// </summary>
    [Collection("Phone")]
    public class StorageTests : IDisposable
    {
        private const string DropboxFolderVariable = "RACCOON_DROPBOX_FOLDER";

        private readonly string _folder = Directory.CreateTempSubdirectory("raccoon-storages").FullName;
        private readonly string _dropboxFolder = Environment.GetEnvironmentVariable(DropboxFolderVariable);
        private readonly TestServices _services;

        /// <summary>
        /// The storage holds two books at its root and one in the subfolder "Sea".
        /// </summary>
        public StorageTests()
        {
            File.WriteAllBytes(Path.Combine(_folder, TestBooks.Fb2Name), TestBooks.Fb2Book().Item2);
            File.WriteAllBytes(Path.Combine(_folder, TestBooks.Utf8Name), Encoding.UTF8.GetBytes(TestBooks.Text("Луг")));
            Directory.CreateDirectory(Path.Combine(_folder, "Sea"));
            File.WriteAllBytes(Path.Combine(_folder, "Sea", TestBooks.EpubName), TestBooks.Epub());
            _services = new TestServices(_folder);
            Environment.SetEnvironmentVariable(DropboxFolderVariable, _folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(DropboxFolderVariable, _dropboxFolder);
            _services.Dispose();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Opens the storage from the storages item of the main page and signs in: Dropbox through its
        /// dialog's Login button, SkyDrive through the browser the page starts itself. Returns its view
        /// model once the root folder is listed.
        /// </summary>
        private static object SignIn(PhoneApp phone, MainItemType storage)
        {
            var main = phone.Screen<MainPageViewModel>();
            phone.Until(() => main.Items.Count == 4);
            var storages = main.Items.OfType<StoragesViewModel>().Single();
            phone.Until(() => storages.MainPageItems.Any(item => item.ItemType == storage));
            storages.SelectedItem = storages.MainPageItems.Single(item => item.ItemType == storage);
            dynamic screen;
            if (storage == MainItemType.Dropbox)
            {
                screen = phone.Screen<DropboxViewModel>();
                DropboxDialogViewModel dialog = null;
                phone.Until(() => (dialog = OpenDialog<DropboxDialogViewModel>()) != null);
                dialog.Login();
            }
            else
            {
                screen = phone.Screen<SkydriveViewModel>();
            }
            phone.Until(() => Names(screen).Length > 0 && !(bool)screen.ProgressVisible);
            phone.Settle();
            return (object)screen;
        }

        private static string[] Names(object screen)
        {
            return ((System.Collections.IEnumerable)((dynamic)screen).MetaData).Cast<dynamic>().Select(item => (string)item.Name).ToArray();
        }

        private static T OpenDialog<T>() where T : class
        {
            return Popup.OpenPopups.Select(p => p.Child as FrameworkElement)
                .Select(v => v == null ? null : v.DataContext as T)
                .FirstOrDefault(vm => vm != null);
        }

        /// <summary>
        /// Picks the named entry; a folder opens, a file is selected for the download.
        /// </summary>
        private static void Pick(PhoneApp phone, object screen, string name)
        {
            dynamic storage = screen;
            foreach (dynamic item in storage.MetaData)
            {
                if (item.Name == name)
                {
                    storage.SelectedItem = item;
                    break;
                }
            }
            phone.Until(() => !(bool)storage.ProgressVisible && Names(screen).Length > 0);
            phone.Settle();
        }

        /// <summary>
        /// Jobs 14 and 15: sign in, open the subfolder, download its book; it shows in All books.
        /// </summary>
        [Theory]
        [InlineData(MainItemType.Dropbox)]
        [InlineData(MainItemType.SkyDrive)]
        public void SignInOpenSubfolderAndDownloadBookIntoLibrary(MainItemType storage)
        {
            TestBooks.Install();
            var phone = PhoneApp.Start();
            var screen = SignIn(phone, storage);
            dynamic view = screen;
            Assert.Equal(new[] { "Sea", TestBooks.Utf8Name, TestBooks.Fb2Name }, Names(screen));

            Pick(phone, screen, "Sea");
            Assert.EndsWith("Sea", (string)view.FolderName);
            Assert.Equal(new[] { TestBooks.EpubName }, Names(screen));
            Pick(phone, screen, TestBooks.EpubName);
            Assert.True((bool)view.CanDownload);
            view.Download();
            phone.Until(() => IoC.Get<IBookService>().Books.Count == 1 && (bool)view.IsEnabled);

            Assert.Equal("Books/" + TestBooks.EpubName, IoC.Get<IBookService>().Books.Single().FileName);
            Assert.False((bool)view.CanDownload);
            phone.Frame.GoBack();
            var all = phone.Screen<MainPageViewModel>().Items.OfType<AllBooksViewModel>().Single();
            phone.Until(() => all.Items != null && all.Items.OfType<BookViewModel>().Any(book => book.Title == "Sea"));
        }

        /// <summary>
        /// The rule under both listings: folders first, then only the book files (txt, fb2, fb2.zip,
        /// epub without '+'), each group by name.
        /// </summary>
        [Theory]
        [InlineData(MainItemType.Dropbox)]
        [InlineData(MainItemType.SkyDrive)]
        public void OnlyBookFilesAndFoldersAreListedFoldersFirst(MainItemType storage)
        {
            Directory.CreateDirectory(Path.Combine(_folder, "Alpha"));
            File.WriteAllBytes(Path.Combine(_folder, "zeta.fb2.zip"), TestBooks.Zip("zeta.fb2", TestBooks.Fb2Book().Item2));
            File.WriteAllBytes(Path.Combine(_folder, "a+b.epub"), TestBooks.Epub());
            File.WriteAllBytes(Path.Combine(_folder, "cover.jpg"), TestBooks.Png(10, 10));
            File.WriteAllText(Path.Combine(_folder, "notes.doc"), "notes");
            TestBooks.Install();

            var screen = SignIn(PhoneApp.Start(), storage);

            Assert.Equal(new[] { "Alpha", "Sea", TestBooks.Utf8Name, TestBooks.Fb2Name, "zeta.fb2.zip" }, Names(screen));
        }

        /// <summary>
        /// In trial the library holds five books: the download that fills it says so, and the next
        /// book cannot be downloaded.
        /// </summary>
        [Theory]
        [InlineData(MainItemType.Dropbox)]
        [InlineData(MainItemType.SkyDrive)]
        public void TrialFullLibraryRefusesDownload(MainItemType storage)
        {
            File.WriteAllText(Path.Combine(_folder, "lake.fb2"), TestBooks.Fb2("Озеро"));
            File.WriteAllText(Path.Combine(_folder, "pond.fb2"), TestBooks.Fb2("Пруд"));
            TestBooks.Install(TestBooks.All().Take(4).ToArray());
            var phone = PhoneApp.Start();
            dynamic view = SignIn(phone, storage);
            PhoneLog.Clear();

            Pick(phone, view, "lake.fb2");
            view.Download();
            phone.Until(() => IoC.Get<IBookService>().Books.Count == 5 && (bool)view.IsEnabled);
            Pick(phone, view, "pond.fb2");

            Assert.Contains("[MessageBox] " + AppResources.DropBoxView_BookLimitIsReached, PhoneLog.Lines);
            Assert.True(IoC.Get<IBookService>().LimitExceeds);
            Assert.False((bool)view.CanDownload);
        }

        /// <summary>
        /// A book that cannot be fetched (gone from the storage since it was listed) is reported,
        /// and the screen can be used again.
        /// </summary>
        [Theory]
        [InlineData(MainItemType.Dropbox)]
        [InlineData(MainItemType.SkyDrive)]
        public void FailedDownloadIsReported(MainItemType storage)
        {
            TestBooks.Install();
            var phone = PhoneApp.Start();
            dynamic view = SignIn(phone, storage);
            Pick(phone, view, TestBooks.Utf8Name);
            File.Delete(Path.Combine(_folder, TestBooks.Utf8Name));
            PhoneLog.Clear();

            view.Download();
            phone.Until(() => PhoneLog.Lines.Count > 0 && (bool)view.IsEnabled);

            Assert.Equal(new[] { "[MessageBox] " + AppResources.DropBoxView_ErrorDuringDownloading }, PhoneLog.Lines);
            Assert.Empty(IoC.Get<IBookService>().Books);
        }

        /// <summary>
        /// A SkyDrive folder that cannot be listed (gone from the storage since it was listed) ends
        /// the loading state, and the screen can be used again.
        /// </summary>
        [Fact]
        public void FailedSkyDriveListingEndsLoading()
        {
            TestBooks.Install();
            var phone = PhoneApp.Start();
            dynamic view = SignIn(phone, MainItemType.SkyDrive);
            Directory.Delete(Path.Combine(_folder, "Sea"), true);
            PhoneLog.Clear();

            Pick(phone, view, "Sea");

            Assert.Equal(Visibility.Collapsed, ((UIElement)phone.Page.FindName("loadingGrid")).Visibility);
            Assert.Empty(PhoneLog.Lines);
            Assert.True((bool)view.CanGoBack);
        }

        /// <summary>
        /// A file whose name is shorter than three characters gets the unknown file template.
        /// </summary>
        [Fact]
        public void ShortFileNameGetsTheUnknownTemplate()
        {
            var unknown = new DataTemplate();
            var selector = new FileTemplateSelector { Fb2 = new DataTemplate(), Txt = new DataTemplate(), Fb2Zip = new DataTemplate(), Unknown = unknown };

            Assert.Same(unknown, selector.SelectTemplate(new DropNet.Models.MetaData { Name = "ab" }, null));
            Assert.Same(unknown, selector.SelectTemplate(new SkyDrive.SkyDriveItem { Name = "ab" }, null));
        }
    }
}
