/*
 * Holds the parsed root node of a fetched page, plus the result, related-term and paging lists
 * that the result set factory fills in.
 */
using System.Collections.Generic;
using HtmlAgilityPack;

namespace GoogleSearch
{
    public class GoogleSearchResultSet : IGoogleSearchResultSet
    {
        public HtmlNode Content { get; set; }
        public string Link { get; set; }
        public List<GoogleSearchResult> Results { get; set; }
        public List<RelatedTermLink> RelatedTermLinks { get; set; }
        public List<PagingLink> PagingLinks { get; set; }

        /// <summary>
        /// HasNext and HasPrevious only test whether NextPagingLink or PreviousPagingLink has been
        /// assigned; nothing in this class derives them from PagingLinks.
        /// </summary>
        public bool HasNext()
        {
            return (NextPagingLink != null);
        }
        public IPagingLink NextPagingLink { get; set; }
        public bool HasPrevious()
        {
            return (PreviousPagingLink != null);
        }

        public IPagingLink PreviousPagingLink { get; set; }
    }
}
