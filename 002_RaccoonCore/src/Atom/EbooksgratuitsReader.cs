/*
 * Fetches OPDS Atom feeds over HTTP, keeps the parsed feeds in a per-URL cache, and pulls EPUB
 * download links, cover images and next-page links out of feed entries. Parse is the entry point:
 * it returns a cached feed straight away, or starts an asynchronous request whose callback
 * deserializes the response, stores it in the shared cache and hands it to the caller's callback.
 * Failures are reported by passing null to that callback rather than by throwing. The other
 * methods inspect the Link arrays of entries and feeds that Parse has produced.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Xml.Serialization;
using RaccoonCore.Infrastructure;

namespace RaccoonCore.Atom;

public class EbooksgratuitsReader : OpdsReaderBase, IOpdsReader
{
	private const string Catalog_Name = "Ebooksgratuits";

	private const string ROOT_CATALOG_ATOM = "http://www.ebooksgratuits.com/opds/index.php";

	private const string OpdsLinkFileType = "application/epub+zip";

	private const string _opdsFileType = "epub";

	/// <summary>
	/// Limits how many distinct paths are cached. Once 100 paths are stored, new paths are no
	/// longer added, but paths already in the cache are still refreshed.
	/// </summary>
	private const int CacheSizeLimit = 100;

	private const string AtomNamespace = "http://www.w3.org/2005/Atom";

	private const string OpdsNextPageTitle = "Next Page...";

	private const string OpdsBooksSearchPathFormat = "http://www.feedbooks.com/books/search.atom?query={0}";

	/// <summary>
	/// Keyed by the feed path passed to Parse. It is locked both by the caller's thread and by the
	/// response callback, because the callback runs when the response arrives, not during the Parse
	/// call.
	/// </summary>
	private readonly Dictionary<string, Feed> _cachedFeeds = new Dictionary<string, Feed>();

	private string _feedbooksLinkAtomType = "application/atom+xml";

	public string Name
	{
		get
		{
			return "Ebooksgratuits";
		}
	}

	public string OpdsFileType
	{
		get
		{
			return "epub";
		}
	}

	public string RootCatalog
	{
		get
		{
			return OutsideAddress.Map("http://www.ebooksgratuits.com/opds/index.php");
		}
	}

	public void Parse(string path, Action<Feed> processFeed, bool useCache)
	{
		Parse(path, processFeed, useCache, null, null);
	}

	public void Parse(string path, Action<Feed> processFeed, bool useCache, string user, string password)
	{
		try
		{
			Feed cachedFeed = null;
			lock (_cachedFeeds)
			{
				// When useCache is false, the lookup is skipped, but the fetched feed is still
				// written into the cache by the callback.
				if (useCache && _cachedFeeds.ContainsKey(path))
				{
					cachedFeed = _cachedFeeds[path];
				}
			}
			if (cachedFeed != null)
			{
				// A cache hit calls processFeed synchronously before Parse returns, while a miss
				// calls it later, so callers must handle both timings.
				processFeed(cachedFeed);
				return;
			}
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(path, UriKind.Absolute));
			request.AllowAutoRedirect = true;
			// Credentials are attached only when both the user and the password are non-empty.
			if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(password))
			{
				request.Credentials = new NetworkCredential(user, password);
			}
			AsyncCallback callback = delegate(IAsyncResult r)
			{
				try
				{
					using (Stream stream = ((WebRequest)r.AsyncState).EndGetResponse(r).GetResponseStream())
					{
						// The Atom namespace is passed as the default namespace, so unprefixed
						// feed elements bind to the Feed type.
						Feed feed = (Feed)new XmlSerializer(typeof(Feed), "http://www.w3.org/2005/Atom").Deserialize(stream);
						if (feed != null)
						{
							lock (_cachedFeeds)
							{
								// Example: with 100 paths already cached, a known path is
								// overwritten here, but a new path falls through and is not
								// stored.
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
						// processFeed is called even when deserialization yields null.
						processFeed(feed);
					}
				}
				catch
				{
					processFeed(null);
				}
			};
			// The request itself is passed as the async state, which lets the callback call
			// EndGetResponse on it.
			request.BeginGetResponse(callback, request);
		}
		catch
		{
			// Synchronous failures, such as a relative path rejected by the Uri constructor, are
			// also reported as a null feed.
			processFeed(null);
		}
	}

	/// <summary>
	/// Returns null for null input. Otherwise it returns a new collection that keeps the order of
	/// the entries and drops null items.
	/// </summary>
	public ObservableCollection<Entry> FilterEntries(Entry[] entries)
	{
		ObservableCollection<Entry> observableCollection = null;
		if (entries != null)
		{
			observableCollection = new ObservableCollection<Entry>();
			foreach (Entry item in entries)
			{
				if (item != null)
				{
					observableCollection.Add(item);
				}
			}
		}
		return observableCollection;
	}

	/// <summary>
	/// An entry is treated as a book only if the base-class path check passes and at least one link
	/// has the EPUB MIME type, compared case-insensitively.
	/// </summary>
	public bool IsOpdsBook(Entry entry)
	{
		if (OpdsReaderBase.IsOpdsPath(entry) && entry.Links != null)
		{
			foreach (Link link in entry.Links)
			{
				if (!string.IsNullOrEmpty(link.Type) && link.Type.Equals("application/epub+zip", StringComparison.CurrentCultureIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Returns the href of the first EPUB-typed link that has a non-empty href, or null if there is
	/// none.
	/// </summary>
	public string GetOpdsBookDownloadPath(Entry entry)
	{
		if (entry.Links != null)
		{
			foreach (Link link in entry.Links)
			{
				if (!string.IsNullOrEmpty(link.Type) && link.Type.Equals("application/epub+zip", StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrEmpty(link.Href))
				{
					return link.Href;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Links are checked in order, and the first image-typed link decides the result. An href
	/// containing a comma is decoded as base64 from the text after the first comma; any other image
	/// link becomes a BitmapImage that loads from its URI.
	/// </summary>
	public BitmapImage GetImageFromEntry(Entry entry)
	{
		try
		{
			if (entry != null && entry.Links != null && entry.Links.Length > 0)
			{
				foreach (Link link in entry.Links)
				{
					if (!string.IsNullOrEmpty(link.Type) && link.Type.StartsWith("image/") && !string.IsNullOrEmpty(link.Href) && link.Href.IndexOf(",") >= 0)
					{
						byte[] array = Convert.FromBase64String(link.Href.Substring(link.Href.IndexOf(",") + 1));
						MemoryStream memoryStream = new MemoryStream(array);
						memoryStream.Write(array, 0, array.Length);
						memoryStream.Position = 0;
						BitmapImage image = new BitmapImage();
						image.SetSource(memoryStream);
						memoryStream.Close();
						return image;
					}
					if (!string.IsNullOrEmpty(link.Type) && link.Type.StartsWith("image/") && !string.IsNullOrEmpty(link.Rel) && link.Rel.Equals("http://opds-spec.org/image/thumbnail") && !string.IsNullOrEmpty(link.Href))
					{
						return new BitmapImage
						{
							UriSource = new Uri(link.Href)
						};
					}
					if (!string.IsNullOrEmpty(link.Type) && link.Type.StartsWith("image/") && !string.IsNullOrEmpty(link.Href))
					{
						return new BitmapImage
						{
							UriSource = new Uri(link.Href)
						};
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
		WebClient client = new WebClient();
		int result = 0;
		client.OpenReadCompleted += delegate(object s, OpenReadCompletedEventArgs e)
		{
			// On success, the response is copied into a byte array and turned into a bitmap;
			// result is set to 1 on success and 2 on error.
			if (e.Error == null)
			{
				byte[] array = new byte[e.Result.Length];
				e.Result.Read(array, 0, array.Length);
				MemoryStream memoryStream = new MemoryStream(array);
				memoryStream.Write(array, 0, array.Length);
				BitmapImage bitmap = new BitmapImage();
				bitmap.SetSource(memoryStream);
				memoryStream.Close();
				image = bitmap;
				result = 1;
			}
			else
			{
				result = 2;
				image = null;
			}
		};
		DispatcherHelper.SafeDispatch(delegate
		{
			client.OpenReadAsync(new Uri(link.Href));
		});
		return image;
	}

	/// <summary>
	/// Uses the same link preference as GetImageFromEntry, so the first image link is returned even
	/// if it is not marked as a thumbnail.
	/// </summary>
	public BitmapImage GetThumbnailImageFromEntry(Entry entry)
	{
		return GetImageFromEntry(entry);
	}

	public BitmapImage GetFullImageFromEntry(Entry entry)
	{
		try
		{
			if (entry != null && entry.Links != null && entry.Links.Length > 0)
			{
				foreach (Link link in entry.Links)
				{
					// The rel must equal the full-image relation exactly (case-sensitive), so
					// links with the thumbnail relation do not match.
					if (!string.IsNullOrEmpty(link.Type) && link.Type.StartsWith("image/") && !string.IsNullOrEmpty(link.Rel) && link.Rel.Equals("http://opds-spec.org/image") && !string.IsNullOrEmpty(link.Href))
					{
						return new BitmapImage
						{
							UriSource = new Uri(link.Href)
						};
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
	/// Builds a placeholder entry whose ID holds the next page's href and whose Title is the marker
	/// text that IsNextPageEntry recognizes.
	/// </summary>
	public Entry GetNextPageEntry(Feed feed)
	{
		if (feed != null && feed.Links != null && feed.Links.Length > 0)
		{
			foreach (Link link in feed.Links)
			{
				// The rel is lower-cased first, so values such as "Next" also match.
				if (!string.IsNullOrEmpty(link.Rel) && link.Rel.ToLower().Equals("next") && !string.IsNullOrEmpty(link.Href))
				{
					return new Entry
					{
						ID = link.Href,
						Title = "Next Page..."
					};
				}
			}
		}
		return null;
	}

	public bool IsNextPageEntry(Entry entry)
	{
		if (entry != null && entry.Title != null && entry.Title.Equals("Next Page...", StringComparison.CurrentCultureIgnoreCase))
		{
			return true;
		}
		return false;
	}

	public string GetSearchPath(string keywords)
	{
		// A null keyword string becomes empty, so the formatted search URL is always built.
		if (keywords == null)
		{
			keywords = "";
		}
		return OutsideAddress.Map(string.Format("http://www.feedbooks.com/books/search.atom?query={0}", HttpUtility.UrlEncode(keywords)));
	}

	public bool GetIsEntryFolder(Entry selectedItem)
	{
		return OpdsReaderBase.GetIsFolder(selectedItem);
	}
}
