/*
 * Reads Feedbooks OPDS catalogs. Parse fetches an Atom document over HTTP, deserializes it into a
 * Feed and passes it to a callback, keeping up to 100 feeds in a per-instance cache keyed by path.
 * The other methods inspect the resulting Feed and Entry objects to find epub download links,
 * cover images and the next-page link. GetNextPageEntry turns that link into a marker Entry, which
 * IsNextPageEntry later recognizes by its title.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using RaccoonCore.Infrastructure;


namespace RaccoonCore.Atom
{
  public class FeedbooksReader : OpdsReaderBase, IOpdsReader
  {
    private const string Catalog_Name = "Feedbooks";
		private const string ROOT_CATALOG_ATOM = "http://www.feedbooks.com/site/free_books.atom";
    private const string OpdsLinkFileType = "application/epub+zip";
    private const string _opdsFileType = "epub";
    private const int CacheSizeLimit = 100;
    private const string AtomNamespace = "http://www.w3.org/2005/Atom";
    private const string OpdsNextPageTitle = "Next Page...";
    private const string OpdsBooksSearchPathFormat = "http://www.feedbooks.com/books/search.atom?query={0}";
    /// <summary>
    /// Shared between the calling thread and the response callback, so every read and write happens
    /// under a lock on this dictionary; keys are the exact path strings given to Parse.
    /// </summary>
    private readonly Dictionary<string, Feed> _cachedFeeds = new Dictionary<string, Feed>();

	  private string _feedbooksLinkAtomType = "application/atom+xml";

	  public FeedbooksReader()
	  {
	  }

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
    /// No credentials are attached to the request.
    /// </summary>
    public void Parse(string path, Action<Feed> processFeed, bool useCache)
    {
      Parse(path, processFeed, useCache,null, null);
    }

    /// <summary>
    /// Results reach processFeed in one of three ways: synchronously from the cache, asynchronously
    /// after the response is read, or as null when a step throws, such as a relative path rejected
    /// by the Uri constructor or a body that is not a valid Atom feed.
    /// </summary>
    public void Parse(string path, Action<Feed> processFeed, bool useCache, string user, string password)
    {

      try
      {
				Feed cachedFeed = null;
				lock (_cachedFeeds)
				{
					if (useCache && _cachedFeeds.ContainsKey(path))
						cachedFeed = _cachedFeeds[path];
				}
				// The callback runs after the lock is released, so it never holds the cache while
				// it works.
				if (cachedFeed != null)
				{
					processFeed(cachedFeed);
					return;
				}

	      Uri uri = new Uri(path, UriKind.Absolute);
        var request = (HttpWebRequest) WebRequest.Create(uri);
				request.AllowAutoRedirect = true;
        // Credentials are attached only when both user and password are non-empty; one alone is
        // ignored.
        if (!String.IsNullOrEmpty(user) && !String.IsNullOrEmpty(password))
          request.Credentials = new NetworkCredential(user, password);
        request.BeginGetResponse(r =>
                                  {
                                    try
                                    {
                                      using (Stream stream =
                                        ((HttpWebRequest) r.AsyncState).EndGetResponse(r).GetResponseStream())
                                      {
                                        var xmlSerializer = new XmlSerializer(typeof (Feed), AtomNamespace);
                                        Feed feed = (Feed) xmlSerializer.Deserialize(stream);
                                        if (feed != null)
                                        {
                                          // The feed is stored even when useCache is false. An
                                          // existing path is always refreshed, but a new path is
                                          // added only while fewer than CacheSizeLimit entries
                                          // exist; with 100 cached, a 101st distinct path is
                                          // fetched every time.
                                          lock (_cachedFeeds)
                                          {
																					if (_cachedFeeds.ContainsKey(path))
                                              _cachedFeeds[path] = feed;
                                            else
                                            {
                                              if (_cachedFeeds.Count < CacheSizeLimit)
																						  _cachedFeeds[path] = feed;
                                            }
                                          }
                                        }
                                        processFeed(feed);
                                      }
                                    }
                                    catch
                                    {
                                      processFeed(null);
                                    }
                                  }, request);
      }
      catch
      {
        processFeed(null);
      }
    }

    /// <summary>
    /// Returns null for a null array, otherwise a new collection without the null elements; for
    /// example [a, null, b] yields a then b.
    /// </summary>
    public ObservableCollection<Entry> FilterEntries(Entry[] entries)
    {
      ObservableCollection<Entry> results = null;
      if (entries != null)
      {
        results = new ObservableCollection<Entry>();
        foreach (Entry entry in entries)
        {
          if (entry != null)
            results.Add(entry);
        }
      }
      return results;
    }

    /// <summary>
    /// True only when the base-class path check passes and at least one link has the epub media
    /// type, compared ignoring case.
    /// </summary>
    public bool IsOpdsBook(Entry entry)
    {
      if (OpdsReaderBase.IsOpdsPath(entry) && entry.Links != null)
      {
        foreach (Link link in entry.Links)
        {
          if (!String.IsNullOrEmpty(link.Type) && link.Type.Equals(OpdsLinkFileType, StringComparison.CurrentCultureIgnoreCase))
            return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Returns the href of the first epub link that has one, or null; entry itself must not be
    /// null, since its Links are read without a check.
    /// </summary>
    public string GetOpdsBookDownloadPath(Entry entry)
    {
      if (entry.Links != null)
      {
        foreach (Link link in entry.Links)
        {
          if (!String.IsNullOrEmpty(link.Type) && link.Type.Equals(OpdsLinkFileType,StringComparison.CurrentCultureIgnoreCase) &&
              !String.IsNullOrEmpty(link.Href))
            return link.Href;
        }
      }
      return null;
    }

    /// <summary>
    /// Only the first link with an image type and a non-empty href decides the result. If that href
    /// contains a comma, as a data URI does, the text after the first comma is base64-decoded into
    /// the bitmap; otherwise the bitmap loads from the href as a URI. Any failure, such as bad
    /// base64 or an unparsable URI, returns null.
    /// </summary>
    public BitmapImage GetImageFromEntry(Entry entry)
    {
			try
			{
				if (entry != null && entry.Links != null && entry.Links.Length > 0)
				{
					foreach (Link link in entry.Links)
					{
						if (!String.IsNullOrEmpty(link.Type) && link.Type.StartsWith("image/") && !String.IsNullOrEmpty(link.Href) &&
								link.Href.IndexOf(",") >= 0)
						{
							byte[] bytes = Convert.FromBase64String(link.Href.Substring(link.Href.IndexOf(",") + 1));
							MemoryStream stream = new MemoryStream(bytes);
							stream.Write(bytes, 0, bytes.Length);
							stream.Position = 0;
							BitmapImage bmp = new BitmapImage();
							bmp.SetSource(stream);
							stream.Close();
							return bmp;
						}

						if (!String.IsNullOrEmpty(link.Type) && link.Type.StartsWith("image/") &&
								!String.IsNullOrEmpty(link.Rel) && link.Rel.Equals("http://opds-spec.org/image/thumbnail") &&
								!String.IsNullOrEmpty(link.Href))
						{
							return new BitmapImage {UriSource = new Uri(link.Href)};
						}						
						if (!String.IsNullOrEmpty(link.Type) && link.Type.StartsWith("image/") && !String.IsNullOrEmpty(link.Href))
						{
							return new BitmapImage {UriSource = new Uri(link.Href)};
						}
					}

				}
			}
			catch
			{
			}
			return null;
		}

		private static BitmapImage GetBitmapImage(Link link)
		{
			BitmapImage image = null;
			WebClient client = new WebClient();
			int okay = 0;
			client.OpenReadCompleted += (s, e) =>
			                            {
			                              if (e.Error == null)
			                              {
			                                byte[] bytes = new byte[e.Result.Length];
			                                e.Result.Read(bytes, 0, bytes.Length);
			                                MemoryStream stream = new MemoryStream(bytes);
			                                stream.Write(bytes, 0, bytes.Length);
			                                BitmapImage bmp = new BitmapImage();
			                                bmp.SetSource(stream);
			                                stream.Close();
			                                image = bmp;
			                                okay = 1;
			                              }
			                              else
			                              {
			                                okay = 2;
			                                image = null;
			                              }
			                            };
			//Hack: Dispatcher issue where we need to run the code on the UI thread
			DispatcherHelper.SafeDispatch(() => { client.OpenReadAsync(new Uri(link.Href)); });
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
		/// Needs a link whose rel equals the OPDS full-image relation exactly, with case counted;
		/// with none, or on any error, it returns null.
		/// </summary>
		public BitmapImage GetFullImageFromEntry(Entry entry)
    {
			try
			{
				if (entry != null && entry.Links != null && entry.Links.Length > 0)
				{
					foreach (Link link in entry.Links)
					{
						if (!String.IsNullOrEmpty(link.Type) && link.Type.StartsWith("image/") &&
								!String.IsNullOrEmpty(link.Rel) && link.Rel.Equals("http://opds-spec.org/image") &&
								!String.IsNullOrEmpty(link.Href))
						{
							return new BitmapImage {UriSource = new Uri(link.Href)};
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
    /// Builds a marker Entry rather than returning the link: its ID carries the next page's href
    /// and its Title the next-page text, so it can be listed like any entry. The rel is lowercased
    /// before comparison, so NEXT also counts.
    /// </summary>
    public Entry GetNextPageEntry(Feed feed)
    {
      if (feed != null && feed.Links != null && feed.Links.Length > 0)
      {
        foreach (Link link in feed.Links)
        {
          if (!String.IsNullOrEmpty(link.Rel) && link.Rel.ToLower().Equals("next") &&
              !String.IsNullOrEmpty(link.Href))
          {
            return new Entry
            {
              ID = link.Href,
              Title = OpdsNextPageTitle
            };
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Recognizes the marker by title alone, ignoring case, so a real entry with that title would
    /// also match.
    /// </summary>
    public bool IsNextPageEntry(Entry entry)
    {
      if (entry != null && entry.Title != null && entry.Title.Equals(OpdsNextPageTitle, StringComparison.CurrentCultureIgnoreCase))
        return true;
      return false;
    }

    /// <summary>
    /// A null keyword becomes an empty query; keywords are URL-encoded before being placed into the
    /// format, then mapped like the root catalog.
    /// </summary>
    public string GetSearchPath(string keywords)
    {
      if (keywords == null)
        keywords = "";

      return OutsideAddress.Map(String.Format(OpdsBooksSearchPathFormat, HttpUtility.UrlEncode(keywords)));
    }

	  public bool GetIsEntryFolder(Entry selectedItem)
	  {
		  return GetIsFolder(selectedItem);
	  }
  }
}
