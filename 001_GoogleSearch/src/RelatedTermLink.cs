/*
 * Anchor link for a related search term, with no members beyond link and title.
 */
namespace GoogleSearch
{
    public class RelatedTermLink : AnchorLink, IRelatedTermLink
    {

    }
}
