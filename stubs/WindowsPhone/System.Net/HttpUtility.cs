// Stand-in for the Windows Phone 8 SDK's System.Net.HttpUtility: URL encoding, handed on to
// System.Net.WebUtility.
using System;

namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlEncode(string url)
        {
            return WebUtility.UrlEncode(url);
        }

        public static string UrlDecode(string url)
        {
            return WebUtility.UrlDecode(url);
        }
    }
}
