using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RaccoonCore.Atom;
using Xunit;

namespace RaccoonReader.Tests
{
    /// <summary>
    /// Job 26, the OPDS readers: a catalogue page served on this machine is read into entries, its
    /// book's download link and its next page.
    /// </summary>
    public class OpdsReaderTests
    {
        private const string CatalogPage =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><feed xmlns=\"http://www.w3.org/2005/Atom\">" +
            "<title>Free books</title><link rel=\"next\" type=\"application/atom+xml\" href=\"http://books.example/page2.atom\"/>" +
            "<entry><id>urn:book:1</id><title>War and Peace</title><author><name>Lev Tolstoy</name></author>" +
            "<summary>A long novel.</summary>" +
            "<link type=\"application/epub+zip\" rel=\"http://opds-spec.org/acquisition\" href=\"http://books.example/1.epub\"/></entry>" +
            "<entry><id>urn:folder:2</id><title>Poetry</title>" +
            "<link type=\"application/atom+xml;profile=opds-catalog\" href=\"http://books.example/poetry.atom\"/></entry></feed>";

        [Fact]
        public void CatalogPageGivesEntriesDownloadPathAndNextPage()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            using (var server = new HttpListener())
            {
                server.Prefixes.Add("http://localhost:" + port + "/");
                server.Start();
                server.BeginGetContext(r =>
                {
                    var context = server.EndGetContext(r);
                    var bytes = Encoding.UTF8.GetBytes(CatalogPage);
                    context.Response.ContentType = "application/atom+xml";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }, null);

                var reader = new FeedbooksReader();
                Feed feed = null;
                var done = new ManualResetEvent(false);
                reader.Parse("http://localhost:" + port + "/free.atom", f => { feed = f; done.Set(); }, false);
                Assert.True(done.WaitOne(TimeSpan.FromSeconds(20)));

                var entries = reader.FilterEntries(feed.Entries);
                Assert.Equal(2, entries.Count);
                Assert.Equal("Lev Tolstoy", entries[0].Author.Name);
                Assert.Equal("A long novel.", entries[0].Summary);
                Assert.Equal("http://books.example/1.epub", reader.GetOpdsBookDownloadPath(entries[0]));
                Assert.False(reader.GetIsEntryFolder(entries[0]));
                Assert.True(reader.GetIsEntryFolder(entries[1]));
                var next = reader.GetNextPageEntry(feed);
                Assert.Equal("http://books.example/page2.atom", next.ID);
                Assert.True(reader.IsNextPageEntry(next));
            }
        }
    }
}
