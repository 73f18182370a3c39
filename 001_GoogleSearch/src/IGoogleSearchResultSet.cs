/*
 * Contract for one page of results: the parsed page root, the result and link lists, and optional
 * next and previous paging links with checks for each.
 */
using System.Collections.Generic;
using HtmlAgilityPack;

namespace GoogleSearch
{
    public interface IGoogleSearchResultSet
    {
        HtmlNode Content { get; set; } 
        string Link { get; }
        List<GoogleSearchResult> Results { get; set; }
        List<RelatedTermLink> RelatedTermLinks { get; set; }
        List<PagingLink> PagingLinks { get; set; }

        bool HasNext();
        IPagingLink NextPagingLink { get; }
        bool HasPrevious();
        IPagingLink PreviousPagingLink { get; }


    }
}
