// Stand-in for Google: the home page (GET /), which sets the session cookie, and the image search
// (GET /search?...&q=...), a results page in Google's old HTML shape listing the folder's images
// whose names hold every word of the query: an li.rg_li per image with its "/imgres?imgurl=..."
// link, the related terms table (id "brs") and the paging table (id "nav").
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace RaccoonServices
{
    public partial class ServicesServer
    {
        private static Reply GoogleHome()
        {
            // The home page here has an empty body, unlike Google's, and does nothing but set the
            // NID cookie.
            var reply = Reply.Text(200, "<html><head><title>Google</title></head><body></body></html>", "text/html; charset=utf-8");
            reply.Cookie = "NID=" + Guid.NewGuid().ToString("N") + "; path=/; HttpOnly";
            return reply;
        }

        private Reply GoogleImageSearch(NameValueCollection query, string baseUrl)
        {
            var text = query["q"] ?? string.Empty;
            var words = text.Split(new[] { ' ', '+' }, StringSplitOptions.RemoveEmptyEntries);
            // Results come only from the names of image files under the folder, each holding every
            // query word, and not from Google's own index or ranking.
            var images = Directory.EnumerateFiles(Folder, "*", SearchOption.AllDirectories)
                .Where(file => ImageExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()) &&
                               RelativePath(file).Split('/').All(part => !part.StartsWith(".")) &&
                               words.All(word => Path.GetFileNameWithoutExtension(file).IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0))
                .OrderBy(RelativePath, StringComparer.OrdinalIgnoreCase)
                .ToList();

            int start;
            if (!int.TryParse(query["start"], out start) || start < 0)
            {
                start = 0;
            }

            var html = new StringBuilder();
            html.Append("<html><head><title>").Append(WebUtility.HtmlEncode(text)).Append(" - Google Search</title></head><body>\n");
            html.Append("<div id=\"rg\"><ul>\n");
            foreach (var image in images.Skip(start).Take(PageSize))
            {
                var address = baseUrl + ImagesPrefix + EscapePath(RelativePath(image));
                var link = "/imgres?imgurl=" + address + "&imgrefurl=" + baseUrl + "/&tbnid=" + PathId(RelativePath(image));
                html.Append("<li class=\"rg_li\"><a href=\"").Append(WebUtility.HtmlEncode(link)).Append("\">");
                html.Append("<img src=\"").Append(WebUtility.HtmlEncode(address)).Append("\"></a>");
                html.Append("<div>").Append(WebUtility.HtmlEncode(Path.GetFileName(image))).Append("</div></li>\n");
            }
            html.Append("</ul></div>\n");

            if (words.Length > 1)
            {
                html.Append("<table id=\"brs\"><tr>");
                foreach (var word in words)
                {
                    html.Append("<td>").Append(SearchAnchor(word, 0, word)).Append("</td>");
                }
                html.Append("</tr></table>\n");
            }

            if (images.Count > PageSize)
            {
                html.Append("<table id=\"nav\"><tr>");
                if (start > 0)
                {
                    html.Append("<td>").Append(SearchAnchor(text, Math.Max(0, start - PageSize), "Previous")).Append("</td>");
                }
                for (var page = 0; page * PageSize < images.Count; page++)
                {
                    html.Append("<td>").Append(SearchAnchor(text, page * PageSize, (page + 1).ToString())).Append("</td>");
                }
                if (start + PageSize < images.Count)
                {
                    html.Append("<td>").Append(SearchAnchor(text, start + PageSize, "Next")).Append("</td>");
                }
                html.Append("</tr></table>\n");
            }
            html.Append("</body></html>\n");
            return Reply.Text(200, html.ToString(), "text/html; charset=utf-8");
        }

        private static string SearchAnchor(string text, int start, string title)
        {
            var href = "/search?tbm=isch&q=" + Uri.EscapeDataString(text).Replace("%20", "+") + (start > 0 ? "&start=" + start : string.Empty);
            return "<a href=\"" + WebUtility.HtmlEncode(href) + "\">" + WebUtility.HtmlEncode(title) + "</a>";
        }
    }
}
