// Stand-in for the FB2Library's EmptyLineItem: an FB2 empty-line.
namespace FB2Library.Elements
{
    /// <summary>
    /// An empty line; it has no text.
    /// </summary>
    public class EmptyLineItem : IFb2TextItem
    {
        public override string ToString()
        {
            return string.Empty;
        }
    }
}
