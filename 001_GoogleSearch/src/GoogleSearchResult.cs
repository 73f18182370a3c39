/*
 * Plain data for one parsed result: its main link, summary, and the cached and similar links.
 */
namespace GoogleSearch
{
    public class GoogleSearchResult : IGoogleSearchResult
    {
        public string Link { get; set; }
        public string Title { get; set; }
        public string Summary { get; set; }
        public string CachedLink { get; set; }
        public string SimilarLink { get; set; }
    }
}
