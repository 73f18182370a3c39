/*
 * Contract for a paging link's page number and its next or previous flags.
 */
namespace GoogleSearch
{
    public interface IPagingLink
    {
        int PageNumber { get; set; }
        bool Previous { get; set; }
        bool Next { get; set; }

    }
}
