/*
 * Contract for any type that exposes a settable link address and title.
 */
namespace GoogleSearch
{
    public interface IAnchorLink
    {
        string Link { get; set; }
        string Title { get; set; }
    }
}
