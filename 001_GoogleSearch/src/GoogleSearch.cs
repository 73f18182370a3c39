/*
 * Runs a Google search synchronously on top of asynchronous web requests. When no cookie is held,
 * Search first gets a session cookie from the shared GoogleCookieGenerator and keeps only the part
 * before the first semicolon. DownloadResultSet then fetches the page and parses it into an
 * HtmlAgilityPack node. Both steps hand the request to DispatcherHelper.SafeDispatch, then block
 * in AwaitNonDefault until a callback fills a local variable. The cookie stays in the instance and
 * is reused by later searches. FormatQuery, GetUri and GetRequestHeaders build and strip query
 * strings and headers around the static URL constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using HtmlAgilityPack;
using System.Net;
using RaccoonCore.Infrastructure;

namespace GoogleSearch
{
    public class GoogleSearch : IGoogleSearch
    {
        /// <summary>
        /// Session cookie as a name=value pair; while null or empty, Search fetches a new one.
        /// </summary>
        string _cookie;
        Dictionary<string, string> _requestHeaders;
        static int _counter = 0;
        static string _googleCookie = null;
        static int _maxRequest = 100;

        private GoogleSearch()
        {

        }

        static GoogleSearch _instance;
        /// <summary>
        /// Created on first access with no cookie, so its first Search fetches one.
        /// </summary>
        public static GoogleSearch Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new GoogleSearch();

                return _instance;
            }
        }

        /// <summary>
        /// Starts with a given cookie, which Search then uses without fetching.
        /// </summary>
        public GoogleSearch(string cookie)
        {
            _cookie = cookie;
        }

        public string Cookie
        {

            get { return _cookie; }
            set { _cookie = value; }
        }

        /// <summary>
        /// Blocks the calling thread until the cookie and the page have arrived or failed, so the
        /// call must not come from the thread that dispatched the work. A failure goes to failure
        /// and gives null.
        /// </summary>
        public IGoogleSearchResultSet Search(string query, Action<GoogleSearchResultSet> success, Action<Exception> failure)
        {
            // Runs only when no cookie is held; a cookie set through the constructor or Cookie
            // skips this fetch.
            if (string.IsNullOrEmpty(_cookie))
            {
                string myCookie = null;
                RaccoonCore.Infrastructure.DispatcherHelper.SafeDispatch(() =>
                {
                    CookieGenerator.GetCookies(cookie =>
                    {
                        myCookie = cookie;
                    }, error =>
                    {
                        // failure runs before myCookie is set to empty, so it has finished before
                        // the wait below is released.
                        failure(error);
                        myCookie = string.Empty;
                    });
                });

                // Waits until myCookie is non-null; a failed cookie fetch sets it empty and the
                // search ends there.
                DispatcherHelper.AwaitNonDefault<string>(ref myCookie);
                if (myCookie.Length == 0)
                    return null;

                // Keeps the first segment, e.g. "A=1; path=/" gives "A=1".
                string[] cookieVals = myCookie.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                _cookie = cookieVals[0];
            }

            // The query goes to WebRequest.Create unchanged, so it must be an absolute URL, such
            // as one built by GetUri.
            return DownloadResultSet(query, failure);
        }


        IGoogleSearchResultSet DownloadResultSet(string search, Action<Exception> failure)
        {
            CookieContainer cookieJar = new CookieContainer();

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(search);

            request.CookieContainer = cookieJar;

            // The session cookie is sent under its own name and value, split from the name=value
            // pair kept in Cookie.
            Cookie cookie = new Cookie(Cookie.Split('=')[0], Cookie.Substring(Cookie.IndexOf('=') + 1));

            // The cookie is scoped to the mapped Google address, so the container sends it only
            // with requests to a matching host.
            Uri uri = new Uri(RaccoonCore.Infrastructure.OutsideAddress.Map(GOOGLE_URL));
            cookieJar.Add(uri, cookie);


            // Same User-Agent string as the one in GetRequestHeaders.
            request.Headers["User-Agent"] = "Mozilla/5.0 (Windows; U; Windows NT 6.0; en-US; rv:1.9.0.1) Gecko/2008070208 Firefox/3.0.1";



            GoogleSearchResultSet rs = null;
            // The response handler hands every exception to failure and sets an empty rs.
            RaccoonCore.Infrastructure.DispatcherHelper.SafeDispatch(() =>
            {
                request.BeginGetResponse(res =>
                {
                    try
                    {
                        HttpWebRequest resRequest = (HttpWebRequest)res.AsyncState;
                        HttpWebResponse response = (HttpWebResponse)resRequest.EndGetResponse(res);

                        using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                        {
                            try
                            {
                                HtmlDocument doc = new HtmlDocument();
                                doc.Load(sr);
                                HtmlNode node = doc.DocumentNode;
                                // rs becomes non-null only after the whole page has loaded, so the
                                // wait below sees a finished document.
                                rs = new GoogleSearchResultSet { Content = node };
                            }
                            catch (Exception ex)
                            {
                                // Rethrown so the outer handler reports it to failure and sets the
                                // empty rs.
                                throw;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        failure(ex);
                        rs = new GoogleSearchResultSet();
                    }
                }, request);
            });
            // Waits for rs to be non-null; a failed request gives an empty rs and null here.
            DispatcherHelper.AwaitNonDefault<GoogleSearchResultSet>(ref rs);
            return rs.Content != null ? rs : null;
        }



        /// <summary>
        /// Strips the host first and then the "/search?" prefix, because the prefix is only matched
        /// at the start; e.g. GOOGLE_URL followed by "/search?q=cats" becomes "/search?q=cats",
        /// then "q=cats".
        /// </summary>
        public string FormatQuery(string query)
        {
            string querystring = RemoveHttp(query);
            querystring = RemoveSearchPrefix(querystring);
            return querystring;
        }

        public string RemoveSearchPrefix(string query)
        {

            // Only a leading prefix is removed; a prefix found elsewhere in the query stays.
            if (query.StartsWith(GOOGLE_QUERYSTRING_SEARCH_PREFIX))
            {
                int index = GOOGLE_QUERYSTRING_SEARCH_PREFIX.Length;
                //We dont want to include the searchquery-prefix in the results
                string resultQuery = query.Substring(index);

                return resultQuery;
            }
            return query;
        }

        public string RemoveHttp(string query)
        {
            // Compares against the unmapped GOOGLE_URL, so a query with another scheme or a mapped
            // address is returned unchanged.
            if (query.StartsWith(GOOGLE_URL))
            {
                int index = GOOGLE_URL.Length;
                //We dont want to include the host part in our querystring
                string resultQuery = query.Substring(index);
                return resultQuery;
            }
            return query;
        }


        public object GetGetMethod(string uri)
        {
            return null;
        }

        /// <summary>
        /// Built once and cached; the Cookie entry holds the cookie as it was on the first call, so
        /// a later change to Cookie is not reflected here.
        /// </summary>
        public Dictionary<string, string> GetRequestHeaders()
        {
            if (_requestHeaders == null)
            {
                _requestHeaders = new Dictionary<string, string>();

                _requestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows; U; Windows NT 6.0; en-US; rv:1.9.0.1) Gecko/2008070208 Firefox/3.0.1");

                _requestHeaders.Add("Accept", "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8");

                _requestHeaders.Add("Accept-Language", "en-us,en;q=0.5");
                _requestHeaders.Add("Cookie", Cookie);


            }

            return _requestHeaders;
        }

        /// <summary>
        /// Appends the query without encoding, e.g. "q=cats" gives GOOGLE_URL followed by
        /// "/search?q=cats"; FormatQuery undoes this.
        /// </summary>
        public string GetUri(string query)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GOOGLE_SEARCH_URL);
            sb.Append(query);
            return sb.ToString();
        }

        #region Static

        public static string GOOGLE_URL = "http://www.google.com";
        public static string GOOGLE_QUERYSTRING_SEARCH_PREFIX = "/search?";
        /// <summary>
        /// Static initializers run in textual order, so GOOGLE_URL and the prefix are set before
        /// this concatenation; placed above them, those parts would be empty.
        /// </summary>
        public static string GOOGLE_SEARCH_URL = GOOGLE_URL + GOOGLE_QUERYSTRING_SEARCH_PREFIX;
        /// <summary>
        /// One generator shared by all instances.
        /// </summary>
        private static readonly GoogleCookieGenerator CookieGenerator = new GoogleCookieGenerator();

        #endregion
    }
}
