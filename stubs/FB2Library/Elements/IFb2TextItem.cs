// Stand-in for the FB2Library's IFb2TextItem: an item of an FB2 text flow.
namespace FB2Library.Elements
{
    /// <summary>
    /// An item of a body, section, title, epigraph, cite or poem (paragraph, empty line, image,
    /// poem, stanza, cite). ToString gives its plain text.
    /// </summary>
    public interface IFb2TextItem
    {
    }
}
