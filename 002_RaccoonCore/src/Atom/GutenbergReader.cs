/*
 * Fetches and deserializes OPDS Atom feeds from the Gutenberg catalog, downloads a book's plain
 * text, and supplies helpers that classify, filter and pick icons for feed entries. Parse and
 * DownloadTxtFile both start asynchronous web requests and hand their results to the supplied
 * delegates, passing null when a request or its handling fails. Parsed feeds go into one static
 * cache shared by all callers. Text downloads share one static index into the list of text URL
 * templates; it moves forward after each failure and is reset after a success or after the last
 * template. The remaining methods work on Feed and Entry objects: they build next-page and search
 * paths, drop unwanted entries and choose the image that represents an entry.
 */
using System;
using System.Net;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Media.Imaging;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using RaccoonCore.Infrastructure;

namespace RaccoonCore.Atom
{
    public class GutenbergReader
    {
        /// <summary>
        /// Callback for Parse; it receives the deserialized feed, or null when setup, the request
        /// or deserialization fails.
        /// </summary>
        public delegate void ProcessFeed(Feed feed);
        /// <summary>
        /// Callback for DownloadTxtFile; it receives the whole response body, or null once every
        /// text URL template has failed or setup throws.
        /// </summary>
        public delegate void ProcessFileBinary(byte[] bytes);

        /// <summary>
        /// Every entry ID must start with this prefix to pass IsGutenbergPath; DownloadTxtFile also
        /// cuts it off to find a book's number.
        /// </summary>
        private const string GutenbergPathPrefix = "http://m.gutenberg.org/ebooks/";
        /// <summary>
        /// Suffix that marks a book entry; DownloadTxtFile strips its last occurrence to get the
        /// book number.
        /// </summary>
        private const string GutenbergTxtPathSuffix = ".opds";
        private const string AtomNamespace = "http://www.w3.org/2005/Atom";
        private const string GutenbergRootPath = "http://m.gutenberg.org";
        private const string GutenbergTitleSearchPathFormat =
            "http://m.gutenberg.org/ebooks/search.opds/?default_prefix=titles&sort_order=downloads&query={0}";
        /// <summary>
        /// Maximum number of distinct paths Parse will cache; once it is reached, new paths are not
        /// added and nothing is evicted, though feeds already cached are still replaced by fresh
        /// ones.
        /// </summary>
        private const int CacheSizeLimit = 100;
        /// <summary>
        /// IsAudioBookEntry compares this whole string against image link hrefs, so changing a
        /// single character stops audio book entries from being recognised.
        /// </summary>
        private const string GutenbergAudioBookImage =
            "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAABYAAAAWCAYAAADEtGw7AAAABGdBTUEAAK/INwWK6QAAAAZiS0dEAP8A/wD/oL2nkwAAAAlwSFlzAAAASAAAAEgARslrPgAABNtJREFUeNq1lUtsXFcZx3/n3HMfc+dhz9gZ221tx00ndjMpad00pkJASUBJhITaRm0WrYooRQJVapUNRSKqWFRiw2vRIIEEhISDwkFdQGqgkhoQlqJGpOkSWgaT1rnMZ5x/Zj33Ln3nsPCuCBV1Gz6rc7R9z+/xf97HGGM4eMIValUmJub21xpJcAfB+QkuhvSuVHCRGD0h6TDw8Nw/PjxzaHShYmvYk9/7+kDX365sW3/yyuk7/4syPW8bWNNFbESaQAOHz68kflIKgwfRPrje780bR3bWyR15NBwNjn6hZfwPEcVdqDG7hR23+DUyPQXpe1lNl5tErk9kCpMfv3w7l9u7W94tq0YzjnMTO94ADdXcAZGxkbGHzSelfQ8P/f85CefQrn+JuDkNui/d3BssvirR/aOjSTciLGxPFJKPrVryMUbud9Vya0pO3doKLXtnJLOeC63/aGtUwc/AuwMQu6BRDI//pNvvfD4feWFKyhbopRFJpOkMJ5G4e9ibfWvtuUevC09NWpL5xdKqKP96dH/AbZ8yO2WKj30nQPPPPPIyIDHe+9eQwgBgO8nGMr5+InMaLh4I1bSftW3M0/nErdfEkLmbelu/y+wXAe6Q9C/C+nlvrLnyWePNNWgWFszlG/d/EBp24qU75BI+gNhuyYd4Z2VQn0+4+ZDIcQ5KeTnJJa34SVkpyWZuzPYfY/tePQbP+y7o2CfvgD9Cc3qSpPLl+fRWmNZFo6j8D07HYddyzJiRQhpp5zcsEBeAVlUSNfCHXjY3bLt06nxXTMDEzt3Tt6zM5UfHeO1y5DPQdqDQmEH0/dNMTt7lomJCUDgKhxjtFCoQCAajvIHLWEvAZMKHT/4mW//+rdbRiekBWgNrgVvlyHfD5YEAfR6MdlsnkqlCrDutw43xk4DoUDYCLqApUA79477XI+gp0EIMAay6fWzEBAZaDRbzM//x2etNUHQ7AohNEJYgK9N3DbGpIGeIu7dLCarcSscko3e+kLSsSbhWsD6vRWCNoarV0uk0ymMgTCMaTfXVqW041jolDHG70aNsjbhbcAtCZSunDu31Cd79JpdgnqHVrVO1AkI2wG9ZpflhqbRanL+/GlmZmbQWtNstenWl8u2lzIh4e2GeKkevF8zxhQN+k2FIPzj73938qnC/ifeuFhDhzFBq0vmjgEkhjjSvOelcdM+948VcV2HKIqpLq3Sbi6/428Zohd39ke695tadzHt231TWsenFCbm0t9e/f6Pvvlofq0Rx1pHba2jtpW9666BwhN7PJ2Uf1/OUhy9E9m7BkAQBMyX3tWh7vzDGhlNRTos1oOlI7Wgus9T6ZO9uL2swEDcnVucP3Pg33UxgIlW5vxbN08/b2UffuH9C/f0feLobky1tO55s8Obs7PLOPKt2JYP9eLODxZq53u+nT0UxsHR8uLcxkibjZbRH1QM2nQXvxuXf7qvXjv2+uVrq6YbOdTrLZZXa7xx9i9nMLoSRK0TK91b/1zrVvaFuvezhdKfry9ee/3/2cd6lvalfX/6+ddefKu01i6XVzlx4kS7urhwjKAbBfOXgqWLpwjizul65Z3Xrl/4A8ZolJQS13U3o3eiVvWlk6/8+MzCxe3PlUpXX3Ec+xQAjRoohazcaDWrFRzHxrZtxMf1mf4LoBYNvnh+5S0AAAAZdEVYdFNvZnR3YXJlAEFkb2JlIEltYWdlUmVhZHlxyWU8AAAAAElFTkSuQmCC";
        /// <summary>
        /// Title given to entries built by GetNextPageEntry, and the only thing IsNextPageEntry
        /// checks.
        /// </summary>
        private const string GutenbergNextPageTitle = "Next Page...";
        /// <summary>
        /// Public and writable, so changing it also changes which entry IsHomeEntry drops from
        /// filtered lists.
        /// </summary>
        public static string GutenbergHomePath = "http://m.gutenberg.org/ebooks/?format=opds";

        /// <summary>
        /// Serializes the setup and start of text downloads, including the retries started from
        /// response callbacks.
        /// </summary>
        private static readonly object DownloadLock = new object();

        /// <summary>
        /// Text URL templates, tried in order; {0} is the book number, so for 1342 the first
        /// template yields a path ending in cache/epub/1342/pg1342.txt.
        /// </summary>
        private static readonly string[] GutenbergTxtPathFormat = new[]
            {
            "http://www.gutenberg.org/cache/epub/{0}/pg{0}.txt",
            "http://www.gutenberg.org/files/{0}/{0}-0.txt",
            "http://www.gutenberg.org/files/{0}/{0}.txt",
            };
        /// <summary>
        /// Shared by every download: the index of the template to try next, moved forward after a
        /// failed or empty response and set back to 0 on success or after the last template.
        /// </summary>
        private static int _currentTxtPathFormatIndex = 0;

        /// <summary>
        /// Feeds keyed by the exact path string passed to Parse; every access locks the dictionary
        /// itself because responses are handled in asynchronous callbacks.
        /// </summary>
        private static readonly Dictionary<string, Feed> CachedFeeds = new Dictionary<string, Feed>();

        /// <summary>
        /// Private constructor: the class is used only through its static members.
        /// </summary>
        private GutenbergReader()
        {

        }

        public static void Parse(string path, ProcessFeed processFeed, bool useCache)
        {
            try
            {
                Feed cachedFeed = null;
                lock (CachedFeeds)
                {
                    // A cached feed is used only when the caller asks for it; with useCache false
                    // the request still goes out, and its result still refreshes the cache.
                    if (useCache && CachedFeeds.ContainsKey(path))
                    {
                        cachedFeed = CachedFeeds[path];
                    }
                }
                if (cachedFeed != null)
                {
                    // A cache hit calls back synchronously on the caller's thread, while a miss
                    // calls back later from the response handler.
                    processFeed(cachedFeed);
                }
                else
                {
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri(OutsideAddress.Map(path), UriKind.Absolute));
                    webRequest.AllowAutoRedirect = true;

                    // The request object is passed as the async state so the callback can end that
                    // same request.
                    webRequest.BeginGetResponse(r =>
                    {
                        try
                        {
                            using(Stream stream = ((HttpWebRequest)r.AsyncState).EndGetResponse(r).GetResponseStream())
                            {
                                XmlSerializer xmlSerializer = new XmlSerializer(typeof(Feed), AtomNamespace);
                                Feed feed = (Feed)xmlSerializer.Deserialize(stream);

                                if (feed != null)
                                {
                                    lock (CachedFeeds)
                                    {
                                        // An existing key is always overwritten with the newer
                                        // feed, but a new key is stored only while fewer than
                                        // CacheSizeLimit feeds are held.
                                        if (CachedFeeds.ContainsKey(path))
                                        {
                                            CachedFeeds[path] = feed;
                                        }
                                        else if(CachedFeeds.Count < CacheSizeLimit)
                                        {
                                            CachedFeeds[path] = feed;
                                        }
                                    }
                                }

                                // Called even when the feed is null. An exception from
                                // deserialization, or from processFeed itself, lands in the catch
                                // below and leads to a call with null.
                                processFeed(feed);
                            }
                        }
                        catch
                        {
                            processFeed(null);
                        }
                    }, webRequest);
                }
            }
            catch
            {
                // Reached when the URI or the request cannot be created, for example when the
                // mapped path is not a valid absolute URI.
                processFeed(null);
            }
        }

        public static void DownloadTxtFile(Entry entry, ProcessFileBinary processFileBinary)
        {
            lock (DownloadLock)
            {
                try
                {
                    // For a missing entry or ID the method returns without invoking the callback
                    // at all.
                    if (entry == null || string.IsNullOrEmpty(entry.ID))
                    {
                        return;
                    }

                    // For an ID ending in ebooks/1342.opds, the text after the prefix is
                    // 1342.opds, and cutting at the last .opds leaves 1342. If the suffix is
                    // absent, LastIndexOf gives -1, Substring throws, and the outer catch reports
                    // null.
                    string idWithSuffix = entry.ID.Substring(entry.ID.IndexOf(GutenbergPathPrefix) + GutenbergPathPrefix.Length);
                    string id = idWithSuffix.Substring(0, idWithSuffix.LastIndexOf(GutenbergTxtPathSuffix));

                    // Checks the shared index before it is used and resets any out-of-range value
                    // to the first template.
                    if (_currentTxtPathFormatIndex < 0 || _currentTxtPathFormatIndex >= GutenbergTxtPathFormat.Length)
                    {
                        _currentTxtPathFormatIndex = 0;
                    }

                    HttpWebRequest webRequest =
                        (HttpWebRequest)
                        WebRequest.Create(
                            new Uri(OutsideAddress.Map(string.Format(GutenbergTxtPathFormat[_currentTxtPathFormatIndex], id)),
                                    UriKind.Absolute));

                    webRequest.AllowAutoRedirect = true;

                    webRequest.BeginGetResponse(r =>
                    {
                        try
                        {
                            using (Stream stream = ((HttpWebRequest) r.AsyncState).EndGetResponse(r).GetResponseStream())
                            {
                                // A response arrived, so the next download starts again from the
                                // first template.
                                _currentTxtPathFormatIndex = 0;

                                // A network stream has no Length, so the body is first
                                // copied into memory.
                                MemoryStream body = new MemoryStream();
                                stream.CopyTo(body);
                                body.Position = 0;
                                StreamReader streamReader = new StreamReader(body);
                                long length = streamReader.BaseStream.Length;
                                if (length > 0)
                                {
                                    // The whole body is copied into one array sized from the
                                    // memory stream's length; an empty body counts as a failure
                                    // and moves on to the next template.
                                    byte[] bytes = new byte[length];
                                    streamReader.BaseStream.Read(bytes, 0, (int) length);
                                    processFileBinary(bytes);
                                }
                                else
                                {
                                    // With three templates the chain runs 0, 1, 2: a failure at
                                    // index 0 or 1 advances the index and restarts the download,
                                    // and a failure at 2 resets it to 0 and reports null.
                                    if (_currentTxtPathFormatIndex < GutenbergTxtPathFormat.Length - 1)
                                    {
                                        _currentTxtPathFormatIndex++;
                                        DownloadTxtFile(entry, processFileBinary);
                                    }
                                    else
                                    {
                                        _currentTxtPathFormatIndex = 0;
                                        processFileBinary(null);
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // Errors thrown while ending the request or reading the body follow
                            // the same retry chain as an empty body.
                            if (_currentTxtPathFormatIndex < GutenbergTxtPathFormat.Length - 1)
                            {
                                _currentTxtPathFormatIndex++;
                                DownloadTxtFile(entry, processFileBinary);
                            }
                            else
                            {
                                _currentTxtPathFormatIndex = 0;
                                processFileBinary(null);
                            }
                        }
                    }, webRequest);
                }
                catch
                {
                    // Setup failures, such as the ID parsing above, report null at once without
                    // trying further templates.
                    processFileBinary(null);
                }
            }
        }

        public static bool IsGutenbergPath(string path)
        {
            // Case-sensitive prefix test; a null or empty path is never treated as a catalog path.
            if (!string.IsNullOrEmpty(path) && path.StartsWith(GutenbergPathPrefix))
            {
                return true;
            }
            return false;
        }

        public static bool IsGutenbergBook(string path)
        {
            // Book entries are catalog paths that end in the .opds suffix, such as
            // ebooks/1342.opds under the prefix.
            if (IsGutenbergPath(path) && path.EndsWith(GutenbergTxtPathSuffix))
            {
                return true;
            }
            return false;
        }

        public static BitmapImage GetImageFromEntry(Entry entry)
        {
            try
            {
                if (entry != null)
                {
                    // The checks run in order, so a next-page entry gets the next icon even if its
                    // ID looks like a book.
                    if (IsNextPageEntry(entry))
                    {
                        return new BitmapImage(new Uri("/Images/icon.next.128.png", UriKind.Relative));
                    }
                    
                    if (IsGutenbergBook(entry.ID))
                    {
                        return new BitmapImage(new Uri("/Images/icon.txt.128.png", UriKind.Relative));
                    }
                    
                    if (entry.Links != null && entry.Links.Length > 0)
                    {
                        foreach (Link link in entry.Links)
                        {
                            // Only image links whose href contains a comma are decoded. Everything
                            // after the first comma is read as base64 data, as in a data URI, and
                            // the first such link wins.
                            if (!string.IsNullOrEmpty(link.Type) && link.Type.StartsWith("image/") && !string.IsNullOrEmpty(link.Href) && link.Href.IndexOf(",") >= 0)
                            {
                                byte[] bytes = Convert.FromBase64String(link.Href.Substring(link.Href.IndexOf(",") + 1));

                                MemoryStream ms = new MemoryStream(bytes);
                                // The stream is already filled by the constructor. Writing the
                                // bytes again leaves its position at the end, so it is moved back
                                // to the start for the image to read.
                                ms.Write(bytes, 0, bytes.Length);
                                ms.Position = 0;

                                BitmapImage ret = new BitmapImage();
                                ret.SetSource(ms);
                                ms.Close();

                                return ret;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // Fallback for null entries, for entries with no usable image link, and for any decode
            // or image error swallowed above.
            return new BitmapImage(new Uri("/Images/icon.folder.128.png", UriKind.Relative));
        }

        public static string GetNextPagePath(Feed feed)
        {
            if (feed != null && feed.Links != null && feed.Links.Length > 0)
            {
                foreach (Link link in feed.Links)
                {
                    // Rel is compared ignoring case and only the first next link counts; a
                    // relative href such as /ebooks/x.opds is prefixed with the root to make it
                    // absolute.
                    if (!string.IsNullOrEmpty(link.Rel) && link.Rel.ToLower().Equals("next") && !string.IsNullOrEmpty(link.Href))
                    {
                        return link.Href.StartsWith(GutenbergRootPath) ? link.Href : GutenbergRootPath + link.Href;
                    }
                }
            }
            // Null means the feed has no further page.
            return null;
        }

        public static Entry GetNextPageEntry(Feed feed)
        {
            if (feed != null && feed.Links != null && feed.Links.Length > 0)
            {
                foreach (Link link in feed.Links)
                {
                    if (!string.IsNullOrEmpty(link.Rel) && link.Rel.ToLower().Equals("next") && !string.IsNullOrEmpty(link.Href))
                    {
                        string path = link.Href.StartsWith(GutenbergRootPath) ? link.Href : GutenbergRootPath + link.Href;
                        // Uses the same link selection as GetNextPagePath and wraps the absolute
                        // path in an entry whose title makes IsNextPageEntry and GetImageFromEntry
                        // treat it as a paging item.
                        return new Entry { ID = path, Title = GutenbergNextPageTitle };
                    }
                }
            }
            return null;
        }

        public static string GetTitlesSearchPath(string keywords)
        {
            if(keywords == null)
            {
                keywords = "";
            }

            // The keywords are URL-encoded so characters such as & or # stay inside the query
            // value. A null becomes an empty query.
            return string.Format(GutenbergTitleSearchPathFormat, HttpUtility.UrlEncode(keywords));
        }

        /// <summary>
        /// Remove audio books and languages sorting entries.
        /// </summary>
        public static ObservableCollection<Entry> FilterEntries(Entry[] entries)
        {
            // A null input gives a null result, not an empty collection.
            ObservableCollection<Entry> collection = null;

            if (entries != null)
            {
                collection = new ObservableCollection<Entry>();

                foreach (Entry entry in entries)
                {
                    // An entry is kept only if it is not an audio book, language or home entry and
                    // its ID starts with the catalog prefix; sort entries are not removed here.
                    if(entry != null && 
                        !IsAudioBookEntry(entry) && 
                        !IsLanguageEntry(entry) && 
                        !IsHomeEntry(entry) &&
                        IsGutenbergPath(entry.ID))
                    {
                        if (entry.Title != null)
                        {
                            // Carriage returns, line feeds, tabs and form feeds are deleted rather
                            // than replaced by spaces, and the change is made on the caller's own
                            // Entry objects.
                            entry.Title =
                                Regex.Replace(entry.Title, "(\r)|(\n)|(\t)|(\f)", "", RegexOptions.IgnoreCase);
                        }

                        collection.Add(entry);
                    }
                }
            }

            return collection;
        }

        private static bool IsAudioBookEntry(Entry entry)
        {
            if (entry != null && entry.Links != null)
            {
                foreach (Link link in entry.Links)
                {
                    // Audio books are spotted by their exact inline icon data. A link without a
                    // type or href is no audio book icon.
                    if (link != null && 
                        !string.IsNullOrEmpty(link.Type) && link.Type.ToLower().Equals("image/png") && 
                        GutenbergAudioBookImage.Equals(link.Href))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private static bool IsLanguageEntry(Entry entry)
        {
            // Matches any ID that contains the language query parameter anywhere in it.
            if(entry != null && 
                entry.ID != null && 
                entry.ID.Contains("default_prefix=languages"))
            {
                return true;
            }

            return false;
        }

        private static bool IsHomeEntry(Entry entry)
        {
            if (entry != null &&
                entry.ID != null &&
                entry.ID.Equals(GutenbergHomePath))
            {
                return true;
            }

            return false;
        }

        public static bool IsSortEntry(Entry entry)
        {
            if(entry != null && entry.Title != null)
            {
                // Recognises only these four titles, compared ignoring case under the current
                // culture.
                if(entry.Title.Equals("Sort Alphabetically", StringComparison.CurrentCultureIgnoreCase) || 
                    entry.Title.Equals("Sort by Quantity", StringComparison.CurrentCultureIgnoreCase) ||
                    entry.Title.Equals("Sort by Release Date", StringComparison.CurrentCultureIgnoreCase) ||
                    entry.Title.Equals("Sort by Popularity", StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsNextPageEntry(Entry entry)
        {
            // Any entry with this title counts, whether or not it came from GetNextPageEntry.
            if(entry != null && 
                entry.Title != null && 
                entry.Title.Equals(GutenbergNextPageTitle, StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }
    }
}
