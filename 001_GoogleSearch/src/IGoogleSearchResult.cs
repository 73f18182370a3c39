/*
 * Read-only view of one result's summary and extra links, plus its link and title.
 */
namespace GoogleSearch
{
    public interface IGoogleSearchResult : IAnchorLink
    {
        string Summary { get; }
        string CachedLink { get; }
        string SimilarLink { get; }

    }
}
