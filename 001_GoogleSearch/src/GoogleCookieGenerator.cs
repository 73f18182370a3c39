/*
 * Fetches the Google home page through the address mapped by OutsideAddress.Map and reports the
 * first Set-Cookie header value to the success callback. The request runs asynchronously, and
 * GetCookies returns before the response arrives, so the cookie reaches the caller only through
 * the callbacks. Errors that occur while starting the request go to failure before GetCookies
 * returns.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using HtmlAgilityPack;

namespace GoogleSearch
{
    public class GoogleCookieGenerator : IGoogleCookieGenerator
    {
        public static string GOOGLE_URL = "http://www.google.com";


        public string GetCookies(Action<string> success, Action<Exception> failure)
        {

            HttpWebRequest request;

            StringBuilder sb = new StringBuilder();

            try
            {
                request = (HttpWebRequest)WebRequest.Create(new Uri(RaccoonCore.Infrastructure.OutsideAddress.Map(GOOGLE_URL), UriKind.Absolute));

                request.BeginGetResponse(res =>
                {
                    try
                    {
                        HttpWebRequest resRequest = (HttpWebRequest)res.AsyncState;
                        HttpWebResponse response = (HttpWebResponse)resRequest.EndGetResponse(res);

                        foreach (var head in response.Headers)
                        {
                            // Header names are compared case-insensitively by lowering both sides.
                            if (head.ToString().ToLowerInvariant() == "Set-Cookie".ToLowerInvariant())
                            {
                                string value = response.Headers[head.ToString()];

                                sb.Append(value);

                                // Success is called with the first Set-Cookie header only. When
                                // there is no such header, failure is called below.
                                success(sb.ToString());
                                break;
                            }
                        }
                        response.Close();
                        if (sb.Length == 0)
                            failure(new Exception("No cookies found"));
                    }
                    catch (Exception ex1)
                    {
                        // Any error while reading the response is reported as this same exception
                        // instead of the original one.
                        failure(new Exception("No cookies found"));
                    }
                }, request);


            }
            catch (Exception ex)
            {
                // Errors from creating or starting the request reach failure on the calling
                // thread, carrying only the message.
                failure(new Exception(ex.Message));
            }


            // The return value is null; the cookie is delivered only through success.
            return null;

        }



    }
}
