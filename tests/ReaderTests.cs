/*
 * Checks the reader screen and the paginator beneath it. ReaderTests installs books, opens them
 * with phone.OpenBook, which returns the PageBookViewModel, and turns pages with TapPage or with
 * taps and drags sent through the gesture listener on phone.Viewer; phone.Place is a pair whose
 * first item indexes the book's TextParagraphs. PaginatorTests skips the screens: it parses a book
 * through FilesParser, drives a paginator directly and reads the page starts it saved in
 * IAppSettings.RaccoonBooks under the book's document id. PhoneCollection names the xUnit
 * collection that every test class here and in the other files joins, so none of them run at the
 * same time.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using Microsoft.Devices.Sensors;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using RaccoonCore.Settings;
using RaccoonReader.Paginators;
using RaccoonReader.Screens;
using WindowsPhone;
using Xunit;

namespace RaccoonReader.Tests
{
    /// <summary>
    /// Jobs 7 to 13: the reader, run on the phone stand-in the way the app joins its screens.
    /// </summary>
    [Collection("Phone")]
    public class ReaderTests
    {
        [Theory]
        [InlineData(TestBooks.Fb2Name)]
        [InlineData(TestBooks.ZipName)]
        [InlineData(TestBooks.Cp1251Name)]
        [InlineData(TestBooks.Utf8Name)]
        [InlineData(TestBooks.EpubName)]
        public void EachFormatPagesForwardByTapToItsEndAndBackByDragAcrossChapters(string fileName)
        {
            TestBooks.Install(TestBooks.All());
            var phone = PhoneApp.Start();
            var reader = phone.OpenBook(fileName);
            var places = new[] { phone.Place }.ToList();

            // Taps forward until a tap leaves the place unchanged, which marks the book's end;
            // each new place is recorded, and the page label must read like 3/12.
            while (true)
            {
                phone.TapPage(true);
                if (phone.Place == places.Last())
                {
                    break;
                }
                places.Add(phone.Place);
                Assert.Matches(new Regex(@"^\d+/\d+$"), reader.PageNumberString);
            }
            // Starts from the second-to-last place, so each drag must step back exactly one
            // recorded page, ending at the book's first place.
            for (var i = places.Count - 2; i >= 0; i--)
            {
                GestureService.GetGestureListener(phone.Viewer).PerformDrag(100, 400, 300, 0);
                phone.Settle();
                Assert.Equal(places[i], phone.Place);
            }

            // At least two distinct first items show that the walk crossed more than one
            // paragraph, and all places distinct show that no tap showed the same page twice.
            Assert.True(places.Select(p => p.Item1).Distinct().Count() >= 2);
            Assert.Equal(places.Count, places.Distinct().Count());
        }

        [Fact]
        public void LeavingAndReopeningTheBookResumesAtTheSamePage()
        {
            TestBooks.Install(TestBooks.Fb2Book());
            var phone = PhoneApp.Start();
            var reader = phone.OpenBook(TestBooks.Fb2Name);
            // Six taps forward, so the saved place is past the book's start.
            for (var i = 0; i < 6; i++)
            {
                phone.TapPage(true);
            }
            var place = phone.Place;
            var pageNumber = reader.PageNumberString;

            // The app is quit from the reader and started again.
            Application.Current.RaiseExit();
            phone = PhoneApp.Start();
            reader = phone.OpenBook(TestBooks.Fb2Name);
            // The restarted app must reopen the book at the same place with the same page label.
            Assert.Equal(place, phone.Place);
            Assert.Equal(pageNumber, reader.PageNumberString);

            phone.TapPage(true);
            place = phone.Place;
            // Going back from the reader reaches the title page, and Read opens the reader again,
            // which must resume where the last tap left it.
            phone.Frame.GoBack();
            var title = phone.Screen<BookTitleViewModel>();
            title.Read();
            phone.Reader();
            Assert.Equal(place, phone.Place);
        }

        [Fact]
        public void ATextBooksLastParagraphWithNoBlankLineAfterItIsRead()
        {
            // Trailing newlines are trimmed, so the text's last paragraph has no blank line after
            // it.
            TestBooks.Install((TestBooks.Utf8Name, System.Text.Encoding.UTF8.GetBytes(TestBooks.Text("Луг").TrimEnd('\n'))));
            var phone = PhoneApp.Start();
            phone.OpenBook(TestBooks.Utf8Name);

            var paragraphs = IoC.Get<Services.IBookService>().FileSource.TextParagraphs;
            // The last non-empty paragraph must be the last of the twelve that
            // TestBooks.Paragraphs gives for "Луг два", so the final paragraph was not lost.
            Assert.Equal(TestBooks.Paragraphs("Луг два", 12).Last(), paragraphs.Last(p => p.Data.Length > 0).Data);
        }

        /// <summary>
        /// The reader's book load reports the book asked for last, also when another was loading
        /// then, and no book when loading fails.
        /// </summary>
        [Fact]
        public void TheBookLoadReportsTheBookAskedForLastAndNoBookWhenLoadingFails()
        {
            TestBooks.Install(TestBooks.All());
            var phone = PhoneApp.Start();
            phone.Until(() => phone.Screen<MainPageViewModel>().Items.Count == 4);
            var books = IoC.Get<Services.IBookService>();
            var reports = new System.Collections.Generic.List<Fb2Library.IFile>();
            // Every BookLoadingCompleted report is recorded; its FileSource is null when a load
            // fails.
            books.BookLoadingCompleted += (sender, e) => reports.Add(e.FileSource);

            books.LoadBook("Books/" + TestBooks.Fb2Name);
            // The first book is loaded, but its completion has not run on the UI thread yet.
            Assert.True(SpinWait.SpinUntil(() => books.FileSource != null, 30000));
            books.LoadBook("Books/" + TestBooks.EpubName);
            phone.Until(() => reports.Count > 0);
            phone.Settle();
            // Only one report arrives, and it names the EPUB: the completion reports the book
            // asked for last, not the one that finished first.
            Assert.Equal("Books/" + TestBooks.EpubName, reports.Single().FileName);

            using (var store = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
            using (var file = store.CreateFile("Books/broken.fb2.zip"))
            {
                // Three bytes are not a zip archive, so this load fails.
                file.Write(new byte[] { 1, 2, 3 }, 0, 3);
            }
            books.LoadBook("Books/broken.fb2.zip");
            phone.Until(() => reports.Count > 1);
            // The failed load is reported with a null FileSource.
            Assert.Null(reports[1]);
        }

        [Fact]
        public void GoToPageTakesANumberOrAPercentageAndRefusesAWrongEntry()
        {
            TestBooks.Install(TestBooks.Fb2Book());
            var phone = PhoneApp.Start();
            var reader = phone.OpenBook(TestBooks.Fb2Name);
            // The label has the form current/count, and the count is kept to check the label after
            // the jump.
            var count = reader.PageNumberString.Split('/')[1];

            phone.Tap("ShowGoToPageDialog");
            var dialog = phone.Dialog<GoToPageDialogViewModel>();
            // 99 is beyond this book's pages, so it is refused and the dialog stays open; 3 is
            // accepted, closes the dialog and shows page 3.
            Type(phone, "PageNumber", "99");
            phone.Tap("Goto");
            Assert.True(dialog.IsActive);
            Type(phone, "PageNumber", "3");
            phone.Tap("Goto");
            Assert.False(dialog.IsActive);
            Assert.Equal("3/" + count, reader.PageNumberString);

            phone.Tap("ShowGoToPageDialog");
            phone.Dialog<GoToPageDialogViewModel>();
            // 100 percent lands on a page starting at the paragraph "Глава вторая", the book's
            // second chapter.
            Type(phone, "PagePercent", "100");
            phone.Tap("Goto");
            Assert.Equal("Глава вторая", IoC.Get<Services.IBookService>().FileSource.TextParagraphs[phone.Place.Item1].Data);
        }

        /// <summary>
        /// Sets a text box's text directly: the named box is looked up in the child of the last
        /// entry in Popup.OpenPopups, the dialog just shown.
        /// </summary>
        private static void Type(PhoneApp phone, string name, string text)
        {
            ((TextBox)((System.Windows.FrameworkElement)System.Windows.Controls.Primitives.Popup.OpenPopups.Last().Child).FindName(name)).Text = text;
        }

        [Fact]
        public void PickingAChapterFromTheContentsShowsItsFirstPage()
        {
            TestBooks.Install(TestBooks.Fb2Book());
            var phone = PhoneApp.Start();
            phone.OpenBook(TestBooks.Fb2Name);

            phone.Tap("GoToContents");
            var contents = phone.Dialog<BookContentViewModel>();
            // Waits until both chapters are listed before reading the contents.
            phone.Until(() => contents.MetaData.Count == 2);
            Assert.Equal(new[] { "Глава первая", "Глава вторая" }, contents.MetaData.Select(c => c.Text));
            contents.SelectedItem = contents.MetaData[1];
            phone.Settle();

            var paragraphs = IoC.Get<Services.IBookService>().FileSource.TextParagraphs;
            // A chapter's first page has 0 as its second item, and its first item points at the
            // chapter's heading paragraph.
            Assert.Equal(0, phone.Place.Item2);
            Assert.Equal("Глава вторая", paragraphs[phone.Place.Item1].Data);
        }

        [Fact]
        public void PinAsksFirstASecondPinSaysAlreadyPinnedAndTheTileOpensTheBook()
        {
            TestBooks.Install(TestBooks.Fb2Book());
            var phone = PhoneApp.Start();
            phone.OpenBook(TestBooks.Fb2Name);
            // The first pin asks for confirmation, and Choice1 accepts it.
            phone.Tap("MakeLiveTile");
            phone.Dialog<ChoiceDialogViewModel>();
            phone.Tap("Choice1");
            // Quitting here makes the next start a new run, which still finds the tile in
            // ShellTile.ActiveTiles.
            Application.Current.RaiseExit();

            // Started again from the phone shell: the book is still pinned, and its tile opens it.
            var output = new StringWriter();
            // PhoneHost.Start takes an app factory and the writer that the host's text goes to;
            // the asserts below read that text.
            var host = PhoneHost.Start(() => new App(), output);
            try
            {
                // The output's "[1] /Screens/PageBookView.xaml?FileName=" line shows the pinned
                // tile as entry 1, which "tile 1" then opens.
                host.Execute("tile");
                host.Execute("tile 1");
                // The book loads on a worker, which the shell does not wait for.
                PageBookViewModel reader = null;
                // Checks every 50 ms for up to 30 seconds until the frame's page has a
                // PageBookViewModel with a page label; the view model is read on the UI thread
                // through host.Invoke.
                for (var end = DateTime.UtcNow.AddSeconds(30); (reader == null || reader.PageNumberString == null) && DateTime.UtcNow < end; Thread.Sleep(50))
                {
                    host.Invoke(() => reader = ((FrameworkElement)((PhoneApplicationFrame)host.App.RootVisual).Content).DataContext as PageBookViewModel);
                }
                // A second pin tap must report that the book is already pinned, and show prints
                // the page's controls, including the BookName text block.
                host.Execute("tap MakeLiveTile");
                host.Execute("show");
            }
            finally
            {
                // Quit runs even when a command throws, so the host is always stopped.
                host.Execute("quit");
            }

            var shell = output.ToString();
            Assert.Contains("[1] /Screens/PageBookView.xaml?FileName=", shell);
            Assert.Contains("BookName (TextBlock) \"Река\"", shell);
            Assert.Contains(Properties.AppResources.TileManager_BookmarkHasBeenAlreadyCreated, shell);
            // Exactly one tile carries a FileName, so the second pin made no new tile.
            Assert.Single(ShellTile.ActiveTiles, t => t.NavigationUri.ToString().Contains("FileName"));
        }

        [Fact]
        public void ManagementPanelSliderAndFastButtonsMoveThroughTheBook()
        {
            TestBooks.Install(TestBooks.Fb2Book());
            var phone = PhoneApp.Start();
            var reader = phone.OpenBook(TestBooks.Fb2Name);

            // A tap near the top at (240, 50) opens the management panel.
            GestureService.GetGestureListener(phone.Viewer).PerformTap(240, 50);
            Assert.True(reader.IsPanelShowed);
            // FastForward jumps to the second chapter's heading, and FastBackward goes back to the
            // book's very start, (0, 0).
            phone.Tap("FastForward");
            Assert.Equal("Глава вторая", IoC.Get<Services.IBookService>().FileSource.TextParagraphs[phone.Place.Item1].Data);
            phone.Tap("FastBackward");
            Assert.Equal((0, 0), phone.Place);
            // The slider is a Grid driven by raw mouse events from x 100 to x 240, after which the
            // place has moved and the first column has a positive width.
            var slider = (Grid)phone.Page.FindName("PagesSlider");
            slider.RaiseMouseLeftButtonDown(100, 5);
            slider.RaiseMouseMove(240, 5);
            slider.RaiseMouseLeftButtonUp(240, 5);
            phone.Settle();
            Assert.NotEqual((0, 0), phone.Place);
            Assert.True(slider.ColumnDefinitions[0].Width.Value > 0);

            // A tap on the book-name box closes the panel; the next tap in the middle turns the page.
            GestureService.GetGestureListener(phone.Viewer).PerformTap(240, 40);
            Assert.False(reader.IsPanelShowed);
            var place = phone.Place;
            phone.TapPage(true);
            Assert.NotEqual(place, phone.Place);
        }

        [Fact]
        public void ThePagesSliderPressedWhileTheBookLoadsDoesNothing()
        {
            TestBooks.Install(TestBooks.Fb2Book());
            var phone = PhoneApp.Start();
            // Holds any exception thrown in the Navigated handler, so the test can assert on it
            // after OpenBook returns.
            Exception error = null;
            // Pressed right after the reader's page has loaded and started loading the book.
            phone.Frame.Navigated += (sender, e) =>
            {
                // Only the reader's view is pressed on; other pages that navigate pass untouched.
                var view = e.Content as PageBookView;
                try
                {
                    if (view != null)
                    {
                        ((TextBlock)view.FindName("PageNumberString")).RaiseMouseLeftButtonDown(5, 5);
                        ((Grid)view.FindName("PagesSlider")).RaiseMouseLeftButtonDown(240, 5);
                        ((Grid)view.FindName("PagesSlider")).RaiseMouseLeftButtonUp(240, 5);
                    }
                }
                catch (Exception exception)
                {
                    error = exception;
                }
            };

            phone.OpenBook(TestBooks.Fb2Name);
            Assert.Null(error);
            // The early press has no effect: the book still opens at its start.
            Assert.Equal((0, 0), phone.Place);
        }

        [Fact]
        public void BrightnessSliderDimsThePageAndIsRemembered()
        {
            TestBooks.Install(TestBooks.Fb2Book());
            var phone = PhoneApp.Start();
            var reader = phone.OpenBook(TestBooks.Fb2Name);

            var slider = (Grid)phone.Page.FindName("BrightnessSlider");
            // A click at x 240 sets the mask's opacity to 0.375, checked to three decimals.
            slider.RaiseMouseLeftButtonDown(240, 5);
            slider.RaiseMouseLeftButtonUp(240, 5);
            Assert.Equal(0.375, ((Canvas)phone.Page.FindName("BrightnessMask")).Opacity, 3);

            // After the book is reopened through the title page, the new reader view must show the
            // same opacity.
            phone.Frame.GoBack();
            phone.Screen<BookTitleViewModel>().Read();
            phone.Reader();
            Assert.Equal(0.375, ((Canvas)phone.Page.FindName("BrightnessMask")).Opacity, 3);
        }

        [Fact]
        public void TiltingThePhoneTurnsTheLayoutOnlyWithinTheOrientationSetting()
        {
            TestBooks.Install(TestBooks.Fb2Book());
            var phone = PhoneApp.Start();
            var reader = phone.OpenBook(TestBooks.Fb2Name);

            // A reading with x = -1 turns the page to landscape, and the paginator's page width
            // becomes the screen's height.
            Accelerometer.PublishReading(-1, 0, 0).Wait();
            phone.Settle();
            Assert.Equal(PageOrientation.LandscapeLeft, reader.RealPageOrientation);
            Assert.Equal(BasePaginator.SCREEN_HEIGHT, BasePaginator.MaxPageWidth);

            // Once the setting fixes the layout to landscape, a reading with y = -1 no longer
            // turns it.
            IoC.Get<IAppSettings>().ReadPageOrientation = ReadPageOrientation.Landscape;
            Accelerometer.PublishReading(0, -1, 0).Wait();
            phone.Settle();
            Assert.Equal(PageOrientation.LandscapeLeft, reader.RealPageOrientation);
        }
    }
}

namespace RaccoonReader.Tests
{
    /// <summary>
    /// Every test class joins this collection, so xUnit never runs them at the same time; they all
    /// share the static IoC container and the isolated storage.
    /// </summary>
    [CollectionDefinition("Phone")]
    public class PhoneCollection
    {
    }
}

namespace RaccoonReader.Tests
{
    /// <summary>
    /// The rules the reader rests on: the paginator's page starts, hyphenation and page numbers.
    /// </summary>
    [Collection("Phone")]
    public class PaginatorTests
    {
        /// <summary>
        /// Exposes BasePaginator's HyphenateWord and MeasureString with normal style and weight, so
        /// tests can call them on a paginator for a loaded book.
        /// </summary>
        private sealed class Paginator : BasePaginator
        {
            public Paginator(Fb2Library.IFile file) : base(file, IoC.Get<IAppSettings>())
            {
            }

            public bool Hyphenate(string word, double room, out string head)
            {
                // Passes the width of one space measured the same way as the text.
                return HyphenateWord(word, Width(" "), System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal, room, out head);
            }

            public double Width(string text)
            {
                return MeasureString(text, System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal).Width;
            }
        }

        /// <summary>
        /// Installs and starts the app, parses the FB2 book straight through FilesParser and makes
        /// sure the bitmap font for the current font and size exists before anything is measured.
        /// </summary>
        private static Fb2Library.IFile LoadFb2()
        {
            TestBooks.Install(TestBooks.Fb2Book());
            PhoneApp.Start();
            var file = Services.FilesParser.LoadBook("Books/" + TestBooks.Fb2Name);
            var settings = IoC.Get<IAppSettings>();
            RaccoonCore.Fonts.BitmapFont.EnsureFont(Fonts.FontNames[settings.CurrentFontIndex], Fonts.FontSizes[settings.CurrentFontSizeIndex]);
            new Fb2Paginator(file, settings);
            return file;
        }

        [Fact]
        public void PageStartsMoveForwardThroughEveryParagraphAndWordToTheEndAndPageNumbersCountUp()
        {
            var file = LoadFb2();
            var paginator = new Paginator(file);
            paginator.SetRealPageOrientation(PageOrientation.PortraitUp);
            paginator.Initialize();
            var numbers = new System.Collections.Generic.List<int>();
            var chapter = 0;
            var page = 0;
            // Visits every page of every chapter: GetPage gives null past a chapter's last page,
            // GetNextChapterIndex then moves on, and the walk ends once the chapter index reaches
            // the paragraph count.
            while (chapter < file.TextParagraphs.Count)
            {
                if (paginator.GetPage(chapter, page) == null)
                {
                    chapter = paginator.GetNextChapterIndex(chapter);
                    page = 0;
                    continue;
                }
                // OnPageChanged is called as the reader would call it, so CurrentPageNumber
                // follows each visited page.
                paginator.OnPageChanged(chapter, page);
                numbers.Add(paginator.CurrentPageNumber);
                page++;
            }
            paginator.StopPagination();

            // The saved starts, ordered by chapter and then by page, are (paragraph, word) pairs;
            // there must be one per visited page, each strictly after the one before, with its
            // word index below its paragraph's count of space-separated words.
            var starts = IoC.Get<IAppSettings>().RaccoonBooks[file.DocumentInfo.ID].Pages
                .OrderBy(p => p.ChapterIndex).ThenBy(p => p.PageOffsetIndex).Select(p => (p.ParagraphIndex, p.WordIndex)).ToList();
            Assert.Equal((0, 0), starts[0]);
            Assert.Equal(numbers.Count, starts.Count);
            for (var i = 1; i < starts.Count; i++)
            {
                Assert.True(starts[i].CompareTo(starts[i - 1]) > 0);
                Assert.True(starts[i].Item2 < System.Math.Max(1, file.TextParagraphs[starts[i].Item1].Data.Split(' ').Length));
                Assert.True(numbers[i] >= numbers[i - 1]);
            }
            // The last page starts no later than the last text paragraph, page numbers start at 1,
            // and the last one is at least PagesCount.
            Assert.True(starts.Last().Item1 <= file.TextParagraphs.FindLastIndex(p => p.Kind == Fb2Library.ParagraphKind.Text));
            Assert.Equal(1, numbers[0]);
            Assert.True(numbers.Last() >= paginator.PagesCount);
        }

        /// <summary>
        /// How many one-line paragraphs follow the given first paragraph on the first page.
        /// </summary>
        private static int LinesAfterOnFirstPage(string first)
        {
            // Builds a text of the given first paragraph and 80 "Строка." paragraphs, each
            // followed by a blank line, lays out the first page with PlainTextPaginator, then
            // counts the "Строка." paragraphs before the saved start of page offset 1, the second
            // page.
            var text = first + "\n\n" + string.Join("\n\n", Enumerable.Repeat("Строка.", 80)) + "\n\n";
            TestBooks.Install(("lines.txt", System.Text.Encoding.UTF8.GetBytes(text)));
            PhoneApp.Start();
            var file = Services.FilesParser.LoadBook("Books/lines.txt");
            var settings = IoC.Get<IAppSettings>();
            RaccoonCore.Fonts.BitmapFont.EnsureFont(Fonts.FontNames[settings.CurrentFontIndex], Fonts.FontSizes[settings.CurrentFontSizeIndex]);
            var paginator = new PlainTextPaginator(file, settings);
            paginator.SetRealPageOrientation(PageOrientation.PortraitUp);
            paginator.Initialize();
            paginator.GetPage(0, 0);
            paginator.StopPagination();
            var second = settings.RaccoonBooks[file.DocumentInfo.ID].Pages.Single(p => p.ChapterIndex == 0 && p.PageOffsetIndex == 1);
            // Only "Строка." paragraphs are counted, so the first paragraph itself never adds to
            // the result.
            return file.TextParagraphs.Take(second.ParagraphIndex).Count(p => p.Data == "Строка.");
        }

        [Fact]
        public void AWordWiderThanALineGoesOnWholeOverTheNextLines()
        {
            var paginator = new Paginator(LoadFb2());
            // About six lines of a letter that the rules never split.
            var word = new string('x', (int)(6 * BasePaginator.SCREEN_WIDTH / paginator.Width("x")));

            // The wide word must push at least five lines off the first page compared with a
            // one-line opening, showing it was laid out whole over several lines.
            Assert.True(LinesAfterOnFirstPage("Начало.") - LinesAfterOnFirstPage(word) >= 5);
        }

        [Fact]
        public void APlaceSavedOnTheLastParagraphUnderAnotherFontOpensInItsChapter()
        {
            var file = LoadFb2();
            var last = file.TextParagraphs.Count - 1;
            var paginator = new Paginator(file);
            // GetPreviousChapterIndex on the last paragraph gives the chapter that paragraph lies
            // in.
            var chapter = paginator.GetPreviousChapterIndex(last);
            // A place saved under another font name and size whose only page starts at the last
            // paragraph; on Initialize the paginator must still open in that paragraph's chapter.
            var saved = new BookInfoSettings { CurrentFontName = "Другой", CurrentFontSize = 1, ChapterIndex = chapter, PageNumber = 0 };
            saved.Pages.Add(new PageInfo { ChapterIndex = chapter, PageOffsetIndex = 0, ParagraphIndex = last });
            IoC.Get<IAppSettings>().RaccoonBooks[file.DocumentInfo.ID] = saved;

            paginator.SetRealPageOrientation(PageOrientation.PortraitUp);
            paginator.Initialize();
            Assert.Equal(chapter, paginator.ChapterIndex);
        }

        [Fact]
        public void ALongWordAtALineEndIsSplitWhereTheRulesAllowWithAHyphen()
        {
            var paginator = new Paginator(LoadFb2());
            var word = "приключениях";

            string head;
            // Room for "приклю-" and two spaces allows a split after "приклю" with a hyphen, while
            // room for only "п-" and two spaces allows none.
            Assert.True(paginator.Hyphenate(word, paginator.Width("приклю-  "), out head));
            Assert.Equal("приклю-", head);
            Assert.False(paginator.Hyphenate(word, paginator.Width("п-  "), out head));
        }
    }
}
