// Stand-in for the OPDS catalogues the readers fetch (Feedbooks, Flibusta, Ebooksgratuits,
// Gutenberg): Atom feeds computed from the folder, in the form each reader parses. A folder's
// subfolders are navigation entries, its books acquisition entries whose link carries the type the
// reader looks for (with the author the book's own metadata names, and image links when an image of
// the book's base name lies beside it), more than PageSize entries page on through rel="next", and
// search lists the books whose file name contains the query. Feedbooks, Flibusta and Ebooksgratuits
// get absolute links on this server; Gutenberg gets its own ids (http://m.gutenberg.org/ebooks/...)
// and relative links, as its reader expects, and its text files by id.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace RaccoonServices
{
    public partial class ServicesServer
    {
        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";

        private const string NavigationType = "application/atom+xml;profile=opds-catalog;kind=navigation";
        private const string GutenbergIdPrefix = "http://m.gutenberg.org/ebooks/";

        private static readonly Catalogue[] Catalogues =
        {
            new Catalogue { Name = "Feedbooks", Path = "/site/free_books.atom", SearchPath = "/books/search.atom", Extension = ".epub", LinkType = "application/epub+zip" },
            new Catalogue { Name = "Flibusta", Path = "/opds", Extension = ".fb2.zip", LinkType = "application/fb2+zip" },
            new Catalogue { Name = "Ebooksgratuits", Path = "/opds/index.php", Extension = ".epub", LinkType = "application/epub+zip" },
            new Catalogue { Name = "Project Gutenberg", Path = "/ebooks/", RootQuery = "format=opds", SearchPath = "/ebooks/search.opds/", Extension = ".txt", LinkType = "text/plain", Gutenberg = true },
        };

        /// <summary>
        /// Gutenberg's text addresses: /cache/epub/{id}/pg{id}.txt, /files/{id}/{id}-0.txt and
        /// /files/{id}/{id}.txt.
        /// </summary>
        private static readonly Regex GutenbergText = new Regex(@"^/(?:cache/epub/(?<id>[\w-]+)/pg\k<id>|files/(?<id>[\w-]+)/\k<id>(?:-0)?)\.txt$");

        private sealed class Catalogue
        {
            public string Name;
            public string Path;
            public string RootQuery;
            public string SearchPath;
            public string Extension;
            public string LinkType;
            public bool Gutenberg;
        }

        /// <summary>
        /// The catalogue answer for path, or null when no catalogue has that path.
        /// </summary>
        private Reply Opds(string path, NameValueCollection query, string baseUrl)
        {
            var text = GutenbergText.Match(path);
            if (text.Success)
            {
                string relativePath;
                try
                {
                    relativePath = PathFromId(text.Groups["id"].Value);
                }
                catch (FormatException)
                {
                    return Reply.Text(404, "No such book");
                }
                return relativePath.EndsWith(".txt", StringComparison.OrdinalIgnoreCase) ? FileReply(relativePath) : Reply.Text(404, "No such book");
            }

            foreach (var catalogue in Catalogues)
            {
                if (SamePath(path, catalogue.Path))
                {
                    return Listing(catalogue, path, query, baseUrl, false);
                }
                if (catalogue.SearchPath != null && SamePath(path, catalogue.SearchPath))
                {
                    return Listing(catalogue, path, query, baseUrl, true);
                }
            }
            return null;
        }

        private static bool SamePath(string path, string catalogPath)
        {
            return path.TrimEnd('/') == catalogPath.TrimEnd('/');
        }

        /// <summary>
        /// One page of a folder (its subfolders, then its books) or of a search's books.
        /// </summary>
        private Reply Listing(Catalogue catalogue, string path, NameValueCollection query, string baseUrl, bool search)
        {
            List<string> items;
            string title;
            if (search)
            {
                var words = query["query"] ?? string.Empty;
                items = Directory.EnumerateFiles(Folder, "*", SearchOption.AllDirectories)
                    .Where(file => IsBook(catalogue, file) && RelativePath(file).Split('/').All(part => !part.StartsWith(".")) &&
                                   Path.GetFileName(file).IndexOf(words, StringComparison.OrdinalIgnoreCase) >= 0)
                    .OrderBy(RelativePath, StringComparer.OrdinalIgnoreCase)
                    .ToList();
                title = catalogue.Name + ": " + words;
            }
            else
            {
                var folder = FullPath(query["folder"] ?? string.Empty);
                if (folder == null || !Directory.Exists(folder))
                {
                    return Reply.Text(404, "No such folder");
                }
                items = Directory.GetDirectories(folder).Where(directory => !IsHidden(directory)).OrderBy(directory => directory, StringComparer.OrdinalIgnoreCase)
                    .Concat(Directory.GetFiles(folder).Where(file => IsBook(catalogue, file)).OrderBy(file => file, StringComparer.OrdinalIgnoreCase))
                    .ToList();
                title = folder == Folder ? catalogue.Name : catalogue.Name + ": " + Path.GetFileName(folder);
            }

            int start;
            if (!int.TryParse(query["start"], out start) || start < 0)
            {
                start = 0;
            }

            var selfHref = Href(catalogue, baseUrl, path + QueryString(query, null));
            var feed = new XElement(Atom + "feed",
                new XElement(Atom + "id", selfHref),
                new XElement(Atom + "title", title),
                new XElement(Atom + "updated", Updated(DateTime.UtcNow)),
                Link("self", NavigationType, selfHref));
            if (start + PageSize < items.Count)
            {
                feed.Add(Link("next", NavigationType, Href(catalogue, baseUrl, path + QueryString(query, start + PageSize))));
            }
            foreach (var item in items.Skip(start).Take(PageSize))
            {
                feed.Add(Directory.Exists(item) ? FolderEntry(catalogue, baseUrl, item) : BookEntry(catalogue, baseUrl, item));
            }

            var xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + feed;
            return Reply.Text(200, xml, "application/atom+xml; charset=utf-8");
        }

        private static bool IsBook(Catalogue catalogue, string file)
        {
            return !IsHidden(file) && file.EndsWith(catalogue.Extension, StringComparison.OrdinalIgnoreCase);
        }

        private XElement FolderEntry(Catalogue catalogue, string baseUrl, string folder)
        {
            var query = (catalogue.RootQuery != null ? catalogue.RootQuery + "&" : string.Empty) + "folder=" + Uri.EscapeDataString(RelativePath(folder));
            var href = Href(catalogue, baseUrl, catalogue.Path + "?" + query);
            return new XElement(Atom + "entry",
                new XElement(Atom + "title", Path.GetFileName(folder)),
                new XElement(Atom + "id", catalogue.Gutenberg ? GutenbergIdPrefix + "?" + query : href),
                new XElement(Atom + "updated", Updated(Directory.GetLastWriteTimeUtc(folder))),
                Link("subsection", NavigationType, href));
        }

        private XElement BookEntry(Catalogue catalogue, string baseUrl, string file)
        {
            var relativePath = RelativePath(file);
            var name = Path.GetFileName(file);
            var baseName = name.Substring(0, name.Length - catalogue.Extension.Length);
            var id = PathId(relativePath);
            var download = catalogue.Gutenberg ? string.Format("/cache/epub/{0}/pg{0}.txt", id) : DownloadPrefix + EscapePath(relativePath);

            var entry = new XElement(Atom + "entry",
                new XElement(Atom + "title", baseName),
                AuthorElement(file),
                new XElement(Atom + "id", catalogue.Gutenberg ? GutenbergIdPrefix + id + ".opds" : baseUrl + DownloadPrefix + EscapePath(relativePath)),
                new XElement(Atom + "updated", Updated(File.GetLastWriteTimeUtc(file))),
                new XElement(Atom + "summary", relativePath),
                Link("http://opds-spec.org/acquisition", catalogue.LinkType, Href(catalogue, baseUrl, download)));

            var image = ImageBeside(file, baseName);
            if (image != null)
            {
                var imageHref = Href(catalogue, baseUrl, ImagesPrefix + EscapePath(RelativePath(image)));
                entry.Add(Link("http://opds-spec.org/image", ContentType(image), imageHref));
                entry.Add(Link("http://opds-spec.org/image/thumbnail", ContentType(image), imageHref));
            }
            return entry;
        }

        /// <summary>
        /// The author element of a book, with the name its own metadata gives (an epub's
        /// dc:creator, an fb2's first and last name, also inside a zip), or null when it names none.
        /// </summary>
        private static XElement AuthorElement(string file)
        {
            string text;
            try
            {
                text = BookMetadata(file);
            }
            catch (Exception)
            {
                return null;
            }
            var creator = Regex.Match(text, @"<dc:creator[^>]*>([^<]+)</dc:creator>");
            var name = creator.Success ? creator.Groups[1].Value
                : (Regex.Match(text, @"<first-name>([^<]*)</first-name>").Groups[1].Value + " " + Regex.Match(text, @"<last-name>([^<]*)</last-name>").Groups[1].Value).Trim();
            return name.Length > 0 ? new XElement(Atom + "author", new XElement(Atom + "name", WebUtility.HtmlDecode(name))) : null;
        }

        /// <summary>
        /// The text that holds a book's metadata: an epub's package file, an fb2 (zipped or not), or
        /// nothing for other files.
        /// </summary>
        private static string BookMetadata(string file)
        {
            var name = file.ToLowerInvariant();
            if (name.EndsWith(".fb2"))
            {
                return File.ReadAllText(file);
            }
            if (!name.EndsWith(".epub") && !name.EndsWith(".zip"))
            {
                return string.Empty;
            }
            using (var zip = ZipFile.OpenRead(file))
            {
                var entry = zip.Entries.FirstOrDefault(e => e.FullName.EndsWith(".opf", StringComparison.OrdinalIgnoreCase) || e.FullName.EndsWith(".fb2", StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                {
                    return string.Empty;
                }
                using (var reader = new StreamReader(entry.Open()))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private static XElement Link(string rel, string type, string href)
        {
            return new XElement(Atom + "link", new XAttribute("rel", rel), new XAttribute("type", type), new XAttribute("href", href));
        }

        /// <summary>
        /// Absolute on this server, except for Gutenberg, whose reader puts its own root before a
        /// relative link.
        /// </summary>
        private static string Href(Catalogue catalogue, string baseUrl, string pathAndQuery)
        {
            return catalogue.Gutenberg ? pathAndQuery : baseUrl + pathAndQuery;
        }

        /// <summary>
        /// The request's query again, with start set to the given value when there is one.
        /// </summary>
        private static string QueryString(NameValueCollection query, int? start)
        {
            var parts = new List<string>();
            foreach (string key in query)
            {
                if (key != null && !(start.HasValue && key == "start"))
                {
                    parts.Add(Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(query[key] ?? string.Empty));
                }
            }
            if (start.HasValue)
            {
                parts.Add("start=" + start.Value);
            }
            return parts.Count > 0 ? "?" + string.Join("&", parts) : string.Empty;
        }

        private static string Updated(DateTime time)
        {
            return time.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
        }
    }
}
