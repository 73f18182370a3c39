/*
 * Writes a small EPUB, under a unique name, into the app's isolated storage for each test, then
 * loads it through EpubFile in two modes. With the third Load argument true, the tests expect only
 * title, authors, identifier, cover and chapter titles, and no paragraphs. With false, the
 * chapters' text comes in spine order as paragraphs with section breaks, chapter start indexes and
 * cumulative text lengths. Dispose deletes the file and releases the store.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using Fb2Library;
using RaccoonEpubLibrary;
using Xunit;

namespace RaccoonReader.Tests
{
    /// <summary>
    /// Job 25: an EPUB made here (container, OPF, NCX, two chapters, a cover) loads through
    /// EpubFile from the app's isolated storage.
    /// </summary>
    public class EpubFileTests : IDisposable
    {
        /// <summary>
        /// A fixed byte array written as cover.png; the header test compares it byte for byte.
        /// </summary>
        private static readonly byte[] CoverBytes = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3, 4 };
        private readonly string _fileName = "epub-test-" + Guid.NewGuid().ToString("N") + ".epub";
        private readonly IsolatedStorageFile _store = IsolatedStorageFile.GetUserStoreForApplication();

        public EpubFileTests()
        {
            using (var file = _store.CreateFile(_fileName))
            using (var zip = new ZipArchive(file, ZipArchiveMode.Create))
            {
                TestBooks.AddEpubStart(zip);
                // The manifest lists chapter two first: the spine gives the reading order.
                TestBooks.Add(zip, "OEBPS/content.opf",
                    "<?xml version=\"1.0\"?><package xmlns=\"http://www.idpf.org/2007/opf\" version=\"2.0\" unique-identifier=\"id\">" +
                    "<metadata xmlns:dc=\"http://purl.org/dc/elements/1.1/\"><dc:title>Test Book</dc:title>" +
                    "<dc:creator>Lev Tolstoy</dc:creator><dc:creator>Anton Chekhov</dc:creator>" +
                    "<dc:identifier id=\"id\">book-42</dc:identifier><dc:description>About it.</dc:description></metadata>" +
                    "<manifest><item id=\"ncx\" href=\"toc.ncx\" media-type=\"application/x-dtbncx+xml\"/>" +
                    "<item id=\"ch2\" href=\"ch2.xhtml\" media-type=\"application/xhtml+xml\"/>" +
                    "<item id=\"ch1\" href=\"ch1.xhtml\" media-type=\"application/xhtml+xml\"/>" +
                    "<item id=\"cover-image\" href=\"cover.png\" media-type=\"image/png\"/></manifest>" +
                    "<spine toc=\"ncx\"><itemref idref=\"ch1\"/><itemref idref=\"ch2\"/></spine></package>");
                // The NCX labels are the chapter titles Chapters reports, which differ from the h1
                // texts "One" and "Two".
                TestBooks.Add(zip, "OEBPS/toc.ncx",
                    "<?xml version=\"1.0\"?><ncx xmlns=\"http://www.daisy.org/z3986/2005/ncx/\" version=\"2005-1\"><navMap>" +
                    "<navPoint id=\"p1\" playOrder=\"1\"><navLabel><text>First Chapter</text></navLabel><content src=\"ch1.xhtml\"/></navPoint>" +
                    "<navPoint id=\"p2\" playOrder=\"2\"><navLabel><text>Second Chapter</text></navLabel><content src=\"ch2.xhtml\"/></navPoint>" +
                    "</navMap></ncx>");
                TestBooks.Add(zip, "OEBPS/ch1.xhtml", Chapter("One", "First paragraph.", "<i>Said softly</i>"));
                TestBooks.Add(zip, "OEBPS/ch2.xhtml", Chapter("Two", "Second chapter text.", "The end &amp; more."));
                // The cover is written as raw bytes, because TestBooks.Add takes text.
                var cover = zip.CreateEntry("OEBPS/cover.png");
                using (var stream = cover.Open())
                {
                    stream.Write(CoverBytes, 0, CoverBytes.Length);
                }
            }
        }

        public void Dispose()
        {
            _store.DeleteFile(_fileName);
            _store.Dispose();
        }

        [Fact]
        public void HeadersOnlyGiveTitleAuthorsCoverAndChapterTitles()
        {
            var book = new EpubFile(_fileName);
            // With true, TextParagraphs is expected to stay empty.
            book.Load(_fileName, _store, true);

            Assert.Equal("Test Book", book.TitleInfo.BookTitle.Text);
            Assert.Equal(new[] { "Lev Tolstoy", "Anton Chekhov" },
                book.TitleInfo.BookAuthors.Select(a => a.FirstName.Text + " " + a.LastName.Text));
            Assert.Equal("book-42", book.DocumentInfo.ID);
            // The app finds the cover as BookViewModel does: the first cover image's href without '#'.
            var href = book.TitleInfo.Cover.CoverpageImages[0].HRef;
            // The href starts with '#', and Substring(1) strips it to get the Images key.
            Assert.Equal(CoverBytes, book.Images[href.Substring(1)].BinaryData);
            Assert.Equal(new[] { "First Chapter", "Second Chapter" }, book.Chapters.Select(c => c.Title));
            Assert.Empty(book.TextParagraphs);
        }

        [Fact]
        public void WholeLoadGivesChaptersInOrderWithTheirParagraphs()
        {
            var book = new EpubFile(_fileName);
            book.Load(_fileName, _store, false);

            // The expected "&amp;" shows that paragraph data keeps the entity as it was written.
            var texts = book.TextParagraphs.Where(p => p.Kind == ParagraphKind.Text).Select(p => p.Data).ToArray();
            Assert.Equal(new[] { "One", "First paragraph.", "Said softly", "Two", "Second chapter text.", "The end &amp; more." }, texts);
            // Paragraph 0 is chapter one's heading, "One", marked bold.
            Assert.True(book.TextParagraphs[0].Bold);
            Assert.True(book.TextParagraphs.Single(p => p.Data == "Said softly").Italic);
            // Each chapter ends with a section break, and chapter two starts right after it.
            var breaks = Enumerable.Range(0, book.TextParagraphs.Count).Where(i => book.TextParagraphs[i].Kind == ParagraphKind.SectionBreak).ToArray();
            // Chapter one's break is at index 6, and the book's last paragraph is chapter two's
            // break. Chapter two's ParagraphIndex, 8, lies two past the first break.
            Assert.Equal(new[] { 6, book.TextParagraphs.Count - 1 }, breaks);
            Assert.Equal(new[] { 1, 8 }, book.Chapters.Select(c => c.ParagraphIndex));
            Assert.Equal(new[] { "First Chapter", "Second Chapter" }, book.Chapters.Select(c => c.Title));
        }

        [Fact]
        public void TextLengthsLeadBackToTheirParagraphs()
        {
            var book = new EpubFile(_fileName);
            book.Load(_fileName, _store, false);

            // The sum of the texts is 3 + 16 + 11 + 3 + 20 + 19 = 72. GetTextLength at the last
            // index is expected to equal it, so non-text paragraphs add nothing.
            int total = "OneFirst paragraph.Said softlyTwoSecond chapter text.The end &amp; more.".Length;
            Assert.Equal(total, book.GetTextLength(book.TextParagraphs.Count - 1));
            Assert.Equal(book.TextSizes[0], book.GetTextLength(-1));
            // The paragraph where the text reaches "Two" is chapter two's title.
            int beforeTwo = book.GetTextLength(6);
            int index = book.FindParagraphByTextLength(beforeTwo + 1);
            Assert.Equal("Two", book.TextParagraphs[index].Data);
            // A length past the end, 172, gives the last paragraph.
            Assert.Equal(book.TextParagraphs.Count - 1, book.FindParagraphByTextLength(total + 100));
        }

        /// <summary>
        /// Builds a chapter with its title in both &lt;title&gt; and &lt;h1&gt;, followed by two
        /// &lt;p&gt; elements. The second may hold markup such as &lt;i&gt;.
        /// </summary>
        private static string Chapter(string title, string first, string second)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title>" + title +
                   "</title></head><body>\n  <h1>" + title + "</h1>\n  <p>" + first + "</p>\n  <p>" + second + "</p>\n</body></html>";
        }
    }
}
