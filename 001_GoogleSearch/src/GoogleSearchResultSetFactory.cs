using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HtmlAgilityPack;
using System.IO;

namespace GoogleSearch
{
    /// <summary>
    /// Singleton parser that turns a fetched results page into results, related terms and paging
    /// links.
    /// </summary>
    public class GoogleSearchResultSetFactory : IGoogleSearchResultSetFactory
    {
        /// <summary>
        /// These lists are instance fields; each GetResultSet call starts them anew, so a returned
        /// set holds only its own search's links.
        /// </summary>
        List<GoogleSearchResult> _results = new List<GoogleSearchResult>();
        List<RelatedTermLink> _relatedTermLinks = new List<RelatedTermLink>();
        List<PagingLink> _pagingLinks = new List<PagingLink>(); 

        private GoogleSearchResultSetFactory()
        {
        }

        static GoogleSearchResultSetFactory _instance;
        public static GoogleSearchResultSetFactory Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new GoogleSearchResultSetFactory();

                return _instance;
            }
        }

        /// <summary>
        /// Blocks until the page has been fetched, then parses it synchronously and gives the set to
        /// success; failure is passed through to the search, and a failed search gives null.
        /// </summary>
        public IGoogleSearchResultSet GetResultSet(string query, Action<GoogleSearchResultSet> success, Action<Exception> failure)
        {
            // The cast requires Search to return a GoogleSearchResultSet; null means the search
            // failed and has told failure.
            GoogleSearchResultSet googleSet = (GoogleSearchResultSet)GoogleSearch.Instance.Search(query, success, failure);
            if (googleSet == null)
                return null;

            HtmlNode n = googleSet.Content;

            _results = new List<GoogleSearchResult>();
            _relatedTermLinks = new List<RelatedTermLink>();
            _pagingLinks = new List<PagingLink>();

            GetSearchResults(n, _results);
            GetRelatedTermLinks(n, _relatedTermLinks);
            GetPagingLinks(n, _pagingLinks);

            // Walks the img tags but stores nothing, so it does not change the returned set.
            GetImagesLinks(n);

            // NextPagingLink and PreviousPagingLink are never set here, so HasNext and HasPrevious
            // stay false.
            googleSet.Results = _results;
            googleSet.RelatedTermLinks = _relatedTermLinks;
            googleSet.PagingLinks = _pagingLinks; 

            success(googleSet);
            return googleSet;
        }

        public void GetImagesLinks(HtmlNode node)
        {
            IEnumerable<HtmlNode> images =
                node.Descendants("img").Where(n => n.Attributes.Contains("src"));

            foreach (HtmlNode image in images)
            {
                HtmlAttribute attr = image.Attributes.Where(a => a.Name == "src").FirstOrDefault();
                if (attr != null)
                {
                    string link = attr.Value;
                }
            }
        }

        #region Paging
        /// <summary>
        /// Depth-first search for the paging table; once a match is found its subtree is parsed and
        /// not searched further.
        /// </summary>
        public void GetPagingLinks(HtmlNode node, List<PagingLink> links)
        {
            bool loop = true;

            //Check if we have a valid paging table
            if (IsValidPagingTable(node))
            {
                //If we have a valid paging table, parse the paging links inside it
                GetPagingLinksInTable(node, links);
                loop = false;
            }

            //Do not continue to the children in the table
            if (!loop) return;

            //If its not the table we want, continue to the children
            HtmlNodeCollection children = node.ChildNodes;
            if (children == null || children.Count <= 0) return;
            for (int i = 0; i < children.Count; i++)
            {
                HtmlNode child = children[i];
                GetPagingLinks(child, links);
            }

        }

        /// <summary>
        /// Same walk as GetPagingLinks, but it looks for the related-term table.
        /// </summary>
        public void GetRelatedTermLinks(HtmlNode node, List<RelatedTermLink> links)
        {
            bool loop = true; 

            //Check if we have a valid related term table
            if (IsValidRelatedTermTable(node))
            {
                //If we have a valid related term, parse it
                GetRelatedTermLinksInTable(node, links);
                loop = false; 
            }

            //Do not continue after the table
            if (!loop) return; 

            //If its not the table, continue to the children
            HtmlNodeCollection children = node.ChildNodes;
            if (children == null || children.Count <= 0) return;
            for (int i = 0; i < children.Count; i++)
            {
                HtmlNode child = children[i];
                GetRelatedTermLinks(child, links);
            }
        }

        /// <summary>
        /// Collects the hrefs of anchors at any depth; nested anchors are skipped because the walk
        /// stops at the first anchor.
        /// </summary>
        public void GetLinksInTable(HtmlNode node, List<string> links)
        {
            bool loop = true; 

            //If its an anchor, retrieve the href
            if (node.NodeType == HtmlNodeType.Element)
                if (node.Name == "a")
                {
                    string linkName = GetAnchorHrefAttributeValue(node);
                    links.Add(linkName);
                    loop = false;
                }

            //Do not continue to the children in the table
            if (!loop) return;

            //If its not the table we want, continue to the children
            HtmlNodeCollection children = node.ChildNodes;
            if (children == null || children.Count <= 0) return;
            for (int i = 0; i < children.Count; i++)
            {
                HtmlNode child = children[i];
                GetLinksInTable(child, links);
            }
        }

        public void GetRelatedTermLinksInTable(HtmlNode node, List<RelatedTermLink> links)
        {
            bool loop = true;

            //If its an anchor, retrieve the href
            if (node.NodeType == HtmlNodeType.Element)
                if (node.Name == "a")
                {
                    string linkName = GetAnchorHrefAttributeValue(node);
                    string linkTitle = GetAnchorContent(node);

                    RelatedTermLink link = new RelatedTermLink();
                    link.Link = linkName;
                    link.Title = linkTitle;

                    links.Add(link);
                    loop = false;
                }

            //Do not continue to the children in the table
            if (!loop) return;

            //If its not the table we want, continue to the children
            HtmlNodeCollection children = node.ChildNodes;
            if (children == null || children.Count <= 0) return;
            for (int i = 0; i < children.Count; i++)
            {
                HtmlNode child = children[i];
                GetRelatedTermLinksInTable(child, links);
            }

        }

        /// <summary>
        /// Every anchor inside the paging table becomes one PagingLink, in document order.
        /// </summary>
        public void GetPagingLinksInTable(HtmlNode node, List<PagingLink> links)
        {
            bool loop = true;

            //If its an anchor, retrieve the href
            if (node.NodeType == HtmlNodeType.Element)
                if (node.Name == "a")
                {
                    string linkName = GetAnchorHrefAttributeValue(node);
                    string linkTitle = GetAnchorContent(node);

                    bool next = IsPagingLinkNext(linkTitle);
                    bool previous = IsPagingLinkPrevious(linkTitle);
                    // Non-numeric titles such as "Next" give page 0, not -1, because TryParse
                    // writes 0 when it fails.
                    int page = GetPagingTitleAsInt(linkTitle);

                    PagingLink link = new PagingLink();
                    link.Link = linkName;
                    link.Title = linkTitle;
                    link.PageNumber = page;
                    link.Next = next;
                    link.Previous = previous;

                    // An anchor with no text is treated as the previous-page link, which overrides
                    // the flags worked out above.
                    if (String.IsNullOrEmpty(linkTitle))
                    {
                        link.Title = "Previous"; 
                        link.Previous = true;   
                    }


                    links.Add(link);
                    loop = false;
                }

            //Do not continue to the children in the table
            if (!loop) return;

            //If its not the table we want, continue to the children
            HtmlNodeCollection children = node.ChildNodes;
            if (children == null || children.Count <= 0) return;
            for (int i = 0; i < children.Count; i++)
            {
                HtmlNode child = children[i];
                GetPagingLinksInTable(child, links);
            }

        }



        /// <summary>
        /// TryParse does not throw, so the -1 fallback is never reached.
        /// </summary>
        public int GetPagingTitleAsInt(string title)
        {
            try
            {
                int result;
                int.TryParse(title, out result);
                return result;
            }
            catch (Exception ex) { }
            return -1;
        }

        /// <summary>
        /// Match ignores case and surrounding whitespace, so " NEXT " counts as next.
        /// </summary>
        public bool IsPagingLinkNext(string title)
        {
            string str = title.Trim().ToLowerInvariant(); 
            return str == "next";
        }

        public bool IsPagingLinkPrevious(string title)
        {
            string str = title.Trim().ToLowerInvariant();  
            return str == "previous";
        }

        public string GetAnchorHrefAttributeValue(HtmlNode node)
        {
            HtmlAttributeCollection attributes = node.Attributes;
            HtmlAttribute link = attributes["href"];
            string value = link.Value;

            StringBuilder sb = new StringBuilder();
            // The check is a plain prefix test, so "https" links also count as absolute.
            if (!value.StartsWith("http"))
                sb.Append(RaccoonCore.Infrastructure.OutsideAddress.Map(GoogleSearch.GOOGLE_URL));

            sb.Append(value);

            return sb.ToString();
        }

        #endregion

        #region Parsing

        #region Table Detection

        /// <summary>
        /// <table id="brs" bgcolor="#f5f5f5">
        /// </summary>
        public bool IsValidRelatedTermTable(HtmlNode node)
        {
            return IsValidTable(node, "brs");
        }

        /// <summary>
        /// <table id="nav" width="100%" cellpadding="0" cellspacing="0">
        /// </summary>
        public bool IsValidPagingTable(HtmlNode node)
        {
            return IsValidTable(node, "nav");
        }

        /// <summary>
        /// True only for a table element whose id exactly equals value; the comparison is
        /// case-sensitive.
        /// </summary>
        public bool IsValidTable(HtmlNode node, string value)
        {
            if (node.NodeType == HtmlNodeType.Element)
            {
                if (node.Name == "table")
                {
                    HtmlAttributeCollection attributes = node.Attributes;
                    if (attributes != null)
                    {
                        HtmlAttribute id = attributes["id"];
                        if (id != null && id.Value == value)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        #endregion

        #region Parse And Retrieve

        /// <summary>
        /// Each li with class "rg_li" becomes one result, and the walk does not descend into it.
        /// </summary>
        public void GetSearchResults(HtmlNode node, List<GoogleSearchResult> results)
        {
            bool loop = true;

            //Check if we have a valid li result
            if (IsValidLinkListItem(node))
            {
                //If we have a valid li result, parse it
                GoogleSearchResult result = GetSearchResult(node);
                results.Add(result);
                loop = false;
            }

            //Do not continue to the children in the valid li
            if (!loop) return;

            //If its not the parent we want, continue to the children
            HtmlNodeCollection children = node.ChildNodes;
            if (children == null || children.Count <= 0) return;
            for (int i = 0; i < children.Count; i++)
            {
                HtmlNode child = children[i];
                GetSearchResults(child, results);
            }
        }

        /// <summary>
        /// Throws when the item has no anchor or the anchor has no href.
        /// </summary>
        public GoogleSearchResult GetSearchResult(HtmlNode liNode)
        {
            //<a href="" means, that we have the link for the main search
            HtmlNode link = GetChildElementByName(liNode, "a");
            string googleLink = link.Attributes["href"].Value;
            //The important part of the link is the part containing "imgurl=". We want everything after that
            List<string> linkList = googleLink.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            string shortimglink = linkList.FirstOrDefault(s => s.Contains("imgurl="));
            string imglink = !string.IsNullOrEmpty(shortimglink) ? shortimglink.Substring(shortimglink.IndexOf("imgurl=") + 7) : string.Empty;
            //Sometimes the link ends with "&amp". These are not necessary, so we remove it.
            if (imglink.EndsWith("&amp"))
            {
                imglink = imglink.Remove(imglink.Length - 4, 4);
            }
            //In the div child we have the summary text plus two additional links
            HtmlNode div = GetChildElementByName(liNode, "div");
            string summary = GetSummary(div);
            List<string> links = GetLinksFromDiv(div);
            string cachedLink = null;
            string similarLink = null;
            if (links != null)
            {
                // The first span anchor is taken as the cached link and the second as the similar
                // link; either is null when missing.
                cachedLink = links.Count > 0 ? links[0] : null;
                similarLink = links.Count > 1 ? links[1] : null;
            }

            return new GoogleSearchResult { Link = imglink, Summary = summary, CachedLink = cachedLink, SimilarLink = similarLink };
        }

        /// <summary>
        /// Searches all descendants, not only direct children, and returns null when nothing
        /// matches.
        /// </summary>
        public HtmlNode GetChildElementByName(HtmlNode node, string nodeName)
        {
            //Loop over all the descendants of a given node and returns the first child with the given nodename
            //For instance: get all the decsendants of the li node, and return the first child with the "a" node 
            return node.Descendants().FirstOrDefault(n => n.Name == nodeName && n.NodeType == HtmlNodeType.Element);
        }

        /// <summary>
        /// Reads anchors only from the first span child that has children, then stops.
        /// </summary>
        public List<string> GetLinksFromDiv(HtmlNode div)
        {
            if (div == null) return null;

            //The div element has a span child. The links are located below the child node "span"
            List<string> result = new List<string>();
            HtmlNodeCollection divChildren = div.ChildNodes;
            if (divChildren != null && divChildren.Count > 0)
            {
                for (int i = 0; i < divChildren.Count; i++)
                {
                    HtmlNode child = divChildren[i];
                    if (child.NodeType == HtmlNodeType.Element && child.Name == "span")
                    {
                        HtmlNodeCollection spanChildren = child.ChildNodes;
                        if (spanChildren != null && spanChildren.Count > 0)
                        {
                            for (int x = 0; x < spanChildren.Count; x++)
                            {
                                HtmlNode anchor = spanChildren[x];
                                if (anchor.NodeType == HtmlNodeType.Element && anchor.Name == "a")
                                {
                                    HtmlAttributeCollection attrs = anchor.Attributes;
                                    if (attrs != null)
                                    {
                                        HtmlAttribute urlattr = attrs["href"];
                                        if (urlattr != null)
                                        {
                                            string value = urlattr.Value;
                                            StringBuilder sb = new StringBuilder();
                                            if (!value.StartsWith("http"))
                                                sb.Append(RaccoonCore.Infrastructure.OutsideAddress.Map(GoogleSearch.GOOGLE_URL));

                                            sb.Append(value);

                                            result.Add(sb.ToString());
                                        }
                                    }
                                }
                            }
                            //We can return the result, since we have all anchor values
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Joins text nodes with the first child of each em or b element; any other element is
        /// dropped.
        /// </summary>
        public string GetSummary(HtmlNode div)
        {
            if (div == null) return null;

            //The highlighted text is represented with the node "em"
            StringBuilder sb = new StringBuilder();
            HtmlNodeCollection children = div.ChildNodes;
            // Children is read without a null check, unlike the other walks.
            for (int i = 0; i < children.Count; i++)
            {
                HtmlNode node = children[i];
                if (node.NodeType == HtmlNodeType.Element)
                {
                    if ((node.Name == "em" || node.Name == "b") && node.HasChildNodes)
                    {
                        sb.Append(node.ChildNodes[0].InnerText);
                    }
                }
                else if (node.NodeType == HtmlNodeType.Text)
                {
                    sb.Append(node.InnerText);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// For each element child only the first child's text is kept; for example
        /// "&lt;b&gt;2&lt;/b&gt;" gives "2".
        /// </summary>
        public string GetAnchorContent(HtmlNode anchor)
        {
            StringBuilder sb = new StringBuilder();

            HtmlNodeCollection children = anchor.ChildNodes;
            if (children.Count > 0)
            {
                //Needed for each anchor title. Some titles are just plain texts. 
                //Some anchors have sub texts. These sub texts are indicated with a <b> element
                for (int i = 0; i < children.Count; i++)
                {
                    HtmlNode node = children[i];

                    if (node.NodeType == HtmlNodeType.Element)
                    {
                        if (node.ChildNodes.Count > 0)
                        {
                            HtmlNode child = node.ChildNodes[0];

                            if (child != null)
                                sb.Append(child.InnerText);
                        }
                    }
                    else if (node.NodeType == HtmlNodeType.Text)
                    {
                        sb.Append(node.InnerText);
                    }

                }
            }

            return sb.ToString();
        }
        #endregion

        #region Validation

        /// <summary>
        /// Matches only when the class attribute is exactly "rg_li"; an element with several
        /// classes does not match.
        /// </summary>
        public bool IsValidLinkListItem(HtmlNode node)
        {
            if (node.NodeType == HtmlNodeType.Element)
            {
                string name = node.Name;
                if (name == "li")
                {
                    HtmlAttributeCollection attributes = node.Attributes;
                    if (attributes != null)
                    {
                        HtmlAttribute cssClass = attributes["class"];
                        if (cssClass != null && cssClass.Value == "rg_li")
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Returns null when loading fails.
        /// </summary>
        public HtmlDocument GetDocument(Stream content)
        {
            try
            {
                HtmlDocument doc = new HtmlDocument();
                doc.Load(content);
                return doc;
            }
            catch (Exception ex) { }
            return null;
        }

        #endregion
    }
}
