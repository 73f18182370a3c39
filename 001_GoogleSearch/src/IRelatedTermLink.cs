/*
 * Empty marker interface that tags related-term links.
 */
namespace GoogleSearch
{
    public interface IRelatedTermLink
    {
    }
}
