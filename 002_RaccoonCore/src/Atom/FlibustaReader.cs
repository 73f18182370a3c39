/*
 * Reads OPDS Atom catalogs for the catalog named in Catalog_Name. Parse downloads a feed
 * asynchronously, deserializes it with XmlSerializer and hands it to a callback, keeping a bounded
 * per-URL cache. The other methods work on entries of an already parsed Feed: they decide which
 * entries are books or folders, pick the download link, load cover images, and turn a feed's
 * "next" link into a synthetic entry that IsNextPageEntry later recognizes. Root and search
 * addresses pass through OutsideAddress.Map before use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using RaccoonCore.Infrastructure;
using RaccoonCore.Settings;

namespace RaccoonCore.Atom
{
    public class FlibustaReader : OpdsReaderBase, IOpdsReader
    {
        /// <summary>
        /// Parsed feeds keyed by the exact request path. The dictionary is shared between the
        /// calling thread and response callbacks, so every access takes a lock on it.
        /// </summary>
        private readonly Dictionary<string, Feed> _cachedFeeds = new Dictionary<string, Feed>();
        private const string Catalog_Name = "Flibusta";
        private const string ROOT_CATALOG_ATOM = "http://www.flibusta.net/opds";
        private const string OpdsLinkFileType = "application/fb2+zip";
        private const string _opdsFileType = ".fb2.zip";
        /// <summary>
        /// Maximum number of distinct paths kept in _cachedFeeds. Nothing is ever evicted, so once
        /// the cache is full only paths already in it get refreshed.
        /// </summary>
        private const int CacheSizeLimit = 100;
        private const string AtomNamespace = "http://www.w3.org/2005/Atom";
        /// <summary>
        /// Title given to synthetic next-page entries; IsNextPageEntry matches on this same text.
        /// </summary>
        private const string OpdsNextPageTitle = "Next Page...";
        /// <summary>
        /// Search template; {0} receives the URL-encoded keywords.
        /// </summary>
        private const string OpdsBooksSearchPathFormat = "http://www.feedbooks.com/books/search.atom?query={0}";
        private string _feedbooksLinkAtomType = "application/atom+xml";

        public string Name
        {
            get { return Catalog_Name; }
        }

        public string OpdsFileType
        {
            get { return _opdsFileType; }
        }

        public string RootCatalog
        {
            get { return OutsideAddress.Map(ROOT_CATALOG_ATOM); }
        }

        /// <summary>
        /// Overload without credentials, so the request is sent anonymously.
        /// </summary>
        public void Parse(string path, Action<Feed> processFeed, bool useCache)
        {
            Parse(path, processFeed, useCache, null, null);
        }

        /// <summary>
        /// Delivers the result through processFeed instead of returning it. A cache hit, looked up
        /// only when useCache is true, invokes the callback synchronously. Otherwise the callback
        /// runs later from the asynchronous response handler. Any failure, including a path that is
        /// not an absolute URI, ends in processFeed(null), so callers must handle null.
        /// </summary>
        public void Parse(string path, Action<Feed> processFeed, bool useCache, string user, string password)
        {
            try
            {
                Feed cachedFeed = null;
                // Only the lookup is locked; processFeed is called after the lock is released, so
                // consumer code never runs while _cachedFeeds is held.
                lock (_cachedFeeds)
                {
                    if (useCache && _cachedFeeds.ContainsKey(path))
                    {
                        cachedFeed = _cachedFeeds[path];
                    }
                }
                if (cachedFeed != null)
                {
                    processFeed(cachedFeed);
                }
                else
                {
                    var webRequest = (HttpWebRequest) WebRequest.Create(new Uri(path, UriKind.Absolute));
                    webRequest.AllowAutoRedirect = true;
                    // Credentials are attached only when both user and password are non-empty;
                    // supplying just one sends an anonymous request.
                    if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(password))
                    {
                        webRequest.Credentials = new NetworkCredential(user, password);
                    }
                    // The request itself is passed as the async state, so the callback can call
                    // EndGetResponse on it.
                    webRequest.BeginGetResponse(result =>
                    {
                        try
                        {
                            using (Stream stream = ((HttpWebRequest) result.AsyncState).EndGetResponse(result).GetResponseStream())
                            {
                                // The Atom namespace is the default, so the Feed type maps to
                                // Atom-qualified elements.
                                var xmlSerializer = new XmlSerializer(typeof (Feed), AtomNamespace);
                                var feed = (Feed) xmlSerializer.Deserialize(stream);
                                if (feed != null)
                                {
                                    // The fresh feed is stored even when useCache was false.
                                    // Example: with 100 paths cached, a reply for a new path is
                                    // delivered but not stored, while a reply for one of those 100
                                    // replaces the stored feed.
                                    lock (_cachedFeeds)
                                    {
                                        if (_cachedFeeds.ContainsKey(path))
                                        {
                                            _cachedFeeds[path] = feed;
                                        }
                                        else if (_cachedFeeds.Count < CacheSizeLimit)
                                        {
                                            _cachedFeeds[path] = feed;
                                        }
                                    }
                                }
                                // A null result from Deserialize skips caching but is still passed
                                // on.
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
                processFeed(null);
            }
        }

        /// <summary>
        /// Returns null for a null array. Otherwise it returns a new collection holding the
        /// non-null entries in their original order; for example, [a, null, b] becomes {a, b}.
        /// </summary>
        public ObservableCollection<Entry> FilterEntries(Entry[] entries)
        {
            ObservableCollection<Entry> filteredEntries = null;
            if (entries != null)
            {
                filteredEntries = new ObservableCollection<Entry>();
                foreach (var entry in entries)
                {
                    if (entry != null)
                    {
                        filteredEntries.Add(entry);
                    }
                }

            }
            return filteredEntries;
        }

        /// <summary>
        /// True only when IsOpdsPath accepts the entry (its first link's type mentions
        /// opds-catalog) and some link has the fb2-zip media type, compared ignoring case.
        /// </summary>
        public bool IsOpdsBook(Entry entry)
        {
            if (OpdsReaderBase.IsOpdsPath(entry) && entry.Links != null)
            {
                foreach (var link in entry.Links)
                {
                    if (!string.IsNullOrEmpty(link.Type) && link.Type.Equals(OpdsLinkFileType, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Expects a non-null entry. Returns the href of the first fb2-zip link that has one, or
        /// null.
        /// </summary>
        public string GetOpdsBookDownloadPath(Entry entry)
        {
            if (entry.Links != null)
            {
                foreach (var link in entry.Links)
                {
                    if (!string.IsNullOrEmpty(link.Type) && link.Type.Equals(OpdsLinkFileType, StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrEmpty(link.Href))
                    {
                        return link.Href;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// The first link with an image/ type and a non-empty href decides the result. If its href
        /// contains a comma, the text after the first comma is base64-decoded into an in-memory
        /// bitmap. Otherwise a BitmapImage pointing at the href is returned. Any exception, such as
        /// invalid base64 or a relative URI, yields null.
        /// </summary>
        public BitmapImage GetImageFromEntry(Entry entry)
        {
            try
            {
                if (entry != null && entry.Links != null && entry.Links.Length > 0)
                {
                    foreach (var link in entry.Links)
                    {
                        if (!string.IsNullOrEmpty(link.Type) && link.Type.StartsWith("image/") &&
                            !string.IsNullOrEmpty(link.Href) && link.Href.IndexOf(",") >= 0)
                        {
                            byte[] bin = Convert.FromBase64String(link.Href.Substring(link.Href.IndexOf(",") + 1));
                            var stream = new MemoryStream(bin);
                            stream.Write(bin, 0, bin.Length);
                            // Rewinds the stream so SetSource reads the image from its start.
                            stream.Position = 0;
                            var image = new BitmapImage();
                            image.SetSource(stream);
                            stream.Close();
                            return image;
                        }
                        if (!string.IsNullOrEmpty(link.Type) && link.Type.StartsWith("image/") && !string.IsNullOrEmpty(link.Rel) && link.Rel.Equals("http://opds-spec.org/image/thumbnail") && !string.IsNullOrEmpty(link.Href))
                        {
                            return new BitmapImage() { UriSource = new Uri(link.Href) };
                        }
                        if (!string.IsNullOrEmpty(link.Type) && link.Type.StartsWith("image/") && !string.IsNullOrEmpty(link.Href))
                        {
                            return new BitmapImage() { UriSource = new Uri(link.Href) };
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        private static BitmapImage GetBitmapImage(Link link)
        {
            BitmapImage image = null;
            var client = new WebClient();
            var downld = 0;
            client.OpenReadCompleted += (s, e) =>
                                            {
                                                if (e.Error != null)
                                                {
                                                    downld = 2;
                                                    image = null;
                                                }
                                                else
                                                {
                                                    var data = new byte[e.Result.Length];
                                                    e.Result.Read(data, 0, data.Length);
                                                    var stream = new MemoryStream(data);
                                                    stream.Write(data, 0, data.Length);
                                                    var bitmap = new BitmapImage();
                                                    bitmap.SetSource(stream);
                                                    stream.Close();
                                                    image = bitmap;
                                                    downld = 1;
                                                }
                                            };
            DispatcherHelper.SafeDispatch(() => client.OpenReadAsync(new Uri(link.Href)));
            return image;
        }

        /// <summary>
        /// Thumbnails use the same link selection as GetImageFromEntry.
        /// </summary>
        public BitmapImage GetThumbnailImageFromEntry(Entry entry)
        {
            return GetImageFromEntry(entry);
        }

        /// <summary>
        /// Only a link whose rel exactly equals the OPDS full-image relation counts (the comparison
        /// is case-sensitive). The first such link with an href wins. A null entry, no match or a
        /// malformed URI gives null.
        /// </summary>
        public BitmapImage GetFullImageFromEntry(Entry entry)
        {
            try
            {
                if (entry != null && entry.Links != null && entry.Links.Length > 0)
                {
                    foreach (var link in entry.Links)
                    {
                        if (!string.IsNullOrEmpty(link.Type) && link.Type.StartsWith("image/") &&
                            !string.IsNullOrEmpty(link.Rel) && link.Rel.Equals("http://opds-spec.org/image") &&
                            !string.IsNullOrEmpty(link.Href))
                        {
                            return new BitmapImage() { UriSource = new Uri(link.Href) };
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Converts the feed's first link whose rel is "next" in any letter case into a synthetic
        /// entry. Its ID holds the link's href and its Title is OpdsNextPageTitle. Returns null
        /// when the feed has no such link.
        /// </summary>
        public Entry GetNextPageEntry(Feed feed)
        {
            if (feed != null && feed.Links != null && feed.Links.Length > 0)
            {
                foreach (var link in feed.Links)
                {
                    if (link.Rel != null && !string.IsNullOrEmpty(link.Rel) && link.Rel.ToLower().Equals("next") && !string.IsNullOrEmpty(link.Href))
                    {
                        return new Entry() { ID = link.Href, Title = OpdsNextPageTitle };
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Recognition is by title alone, ignoring case, so any entry titled like OpdsNextPageTitle
        /// counts.
        /// </summary>
        public bool IsNextPageEntry(Entry entry)
        {
            if (entry != null && entry.Title != null && entry.Title.Equals(OpdsNextPageTitle, StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Null keywords become an empty query. Keywords are URL-encoded before being placed in the
        /// template, so spaces or ampersands cannot break the query string.
        /// </summary>
        public string GetSearchPath(string keywords)
        {
            if (keywords == null)
                keywords = "";
            return OutsideAddress.Map(string.Format(OpdsBooksSearchPathFormat, HttpUtility.UrlEncode(keywords)));
        }

        /// <summary>
        /// Same answer as IsOpdsPath, through the base class.
        /// </summary>
        public bool GetIsEntryFolder(Entry selectedItem)
        {
            return GetIsFolder(selectedItem);
        }
    }
}
