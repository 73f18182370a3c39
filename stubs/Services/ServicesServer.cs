// Stand-in for the outside servers the app calls: the OPDS catalogues (Feedbooks, Flibusta,
// Ebooksgratuits, Gutenberg), the Live sign-in and storage API, and Google's cookie and image
// search. A small HTTP server on 127.0.0.1 whose every answer is computed from one folder of book
// files and images; the app reaches it through RACCOON_SERVICES_URL. This part listens, routes
// and serves the folder's files.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace RaccoonServices
{
    public partial class ServicesServer : IDisposable
    {
        /// <summary>
        /// Entries per page of a catalogue or of the image results; past it a page links the next.
        /// </summary>
        public const int PageSize = 10;

        private readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// Serves folder on 127.0.0.1:port; port 0 takes a free port.
        /// </summary>
        public ServicesServer(string folder, int port = 0)
        {
            Folder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar);
            Port = port != 0 ? port : FreePort();
            Url = "http://127.0.0.1:" + Port;
            _listener.Prefixes.Add(Url + "/");
        }

        public string Folder { get; private set; }

        public int Port { get; private set; }

        /// <summary>
        /// The server's address without a trailing slash, the value for RACCOON_SERVICES_URL.
        /// </summary>
        public string Url { get; private set; }

        public ServicesServer Start()
        {
            _listener.Start();
            Task.Run(Listen);
            return this;
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // The listener was closed.
                    return;
                }
                var answered = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                var request = context.Request;
                var rawPath = request.RawUrl.Split('?')[0];
                var baseUrl = request.Url.GetLeftPart(UriPartial.Authority);
                reply = Route(Uri.UnescapeDataString(rawPath), request.QueryString, baseUrl);
            }
            catch (Exception e)
            {
                reply = Reply.Text(500, e.Message);
            }

            var response = context.Response;
            try
            {
                response.StatusCode = reply.Status;
                response.ContentType = reply.ContentType;
                if (reply.Location != null)
                {
                    response.RedirectLocation = reply.Location;
                }
                if (reply.Cookie != null)
                {
                    response.Headers.Add("Set-Cookie", reply.Cookie);
                }
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                response.Close();
            }
            catch (Exception)
            {
                // The client went away.
                response.Abort();
            }
        }

        private Reply Route(string path, NameValueCollection query, string baseUrl)
        {
            if (path == "/")
            {
                return GoogleHome();
            }
            if (path == "/search")
            {
                return GoogleImageSearch(query, baseUrl);
            }
            if (path == "/authorize")
            {
                return LiveAuthorize(query);
            }
            if (path.StartsWith(LiveApiPrefix))
            {
                return LiveApi(path.Substring(LiveApiPrefix.Length), query, baseUrl);
            }
            if (path.StartsWith(DownloadPrefix))
            {
                return FileReply(path.Substring(DownloadPrefix.Length));
            }
            if (path.StartsWith(ImagesPrefix))
            {
                return FileReply(path.Substring(ImagesPrefix.Length));
            }
            return Opds(path, query, baseUrl) ?? Reply.Text(404, "Not found: " + path);
        }

        #region Folder

        private const string DownloadPrefix = "/download/";
        private const string ImagesPrefix = "/images/";

        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif" };

        /// <summary>
        /// The full path of a relative path ('/' separated) inside the folder, or null when it
        /// leads outside.
        /// </summary>
        private string FullPath(string relativePath)
        {
            var full = Path.GetFullPath(Path.Combine(Folder, relativePath.TrimStart('/')));
            return full == Folder || full.StartsWith(Folder + Path.DirectorySeparatorChar) ? full : null;
        }

        private string RelativePath(string fullPath)
        {
            return Path.GetRelativePath(Folder, fullPath).Replace(Path.DirectorySeparatorChar, '/');
        }

        private static bool IsHidden(string fullPath)
        {
            return Path.GetFileName(fullPath).StartsWith(".");
        }

        /// <summary>
        /// A relative path as an address path: each part escaped, '/' between them.
        /// </summary>
        private static string EscapePath(string relativePath)
        {
            return string.Join("/", relativePath.Split('/').Select(Uri.EscapeDataString));
        }

        /// <summary>
        /// An id computed from a relative path: its URL-safe base64, e.g. "sub/a.epub" gives
        /// "c3ViL2EuZXB1Yg".
        /// </summary>
        private static string PathId(string relativePath)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(relativePath)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static string PathFromId(string id)
        {
            var base64 = id.Replace('-', '+').Replace('_', '/');
            base64 += new string('=', (4 - base64.Length % 4) % 4);
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }

        private Reply FileReply(string relativePath)
        {
            var full = FullPath(relativePath);
            if (full == null || !File.Exists(full))
            {
                return Reply.Text(404, "No such file: " + relativePath);
            }
            return new Reply { ContentType = ContentType(full), Body = File.ReadAllBytes(full) };
        }

        private static string ContentType(string fileName)
        {
            var name = fileName.ToLowerInvariant();
            if (name.EndsWith(".epub")) return "application/epub+zip";
            if (name.EndsWith(".zip")) return "application/zip";
            if (name.EndsWith(".fb2")) return "text/xml";
            if (name.EndsWith(".txt")) return "text/plain";
            if (name.EndsWith(".jpg") || name.EndsWith(".jpeg")) return "image/jpeg";
            if (name.EndsWith(".png")) return "image/png";
            if (name.EndsWith(".gif")) return "image/gif";
            return "application/octet-stream";
        }

        /// <summary>
        /// The image beside a file with its base name (e.g. "Book.jpg" beside "Book.epub"), or null.
        /// </summary>
        private static string ImageBeside(string fullPath, string baseName)
        {
            var folder = Path.GetDirectoryName(fullPath);
            return ImageExtensions.Select(extension => Path.Combine(folder, baseName + extension)).FirstOrDefault(File.Exists);
        }

        #endregion

        private sealed class Reply
        {
            public int Status = 200;
            public string ContentType;
            public byte[] Body = new byte[0];
            public string Location;
            public string Cookie;

            public static Reply Text(int status, string text, string contentType = "text/plain; charset=utf-8")
            {
                return new Reply { Status = status, ContentType = contentType, Body = Encoding.UTF8.GetBytes(text) };
            }
        }
    }
}
