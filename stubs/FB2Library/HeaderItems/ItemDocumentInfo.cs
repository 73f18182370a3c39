// Stand-in for the FB2Library's ItemDocumentInfo: the document-info header of an FB2 book.
using System.Xml.Linq;

namespace FB2Library.HeaderItems
{
    /// <summary>
    /// The document's identifier, read from a document-info element.
    /// </summary>
    public class ItemDocumentInfo
    {
        public ItemDocumentInfo()
        {
            Namespace = Fb2Const.Fb2DefaultNamespace;
        }

        /// <summary>
        /// The namespace the child elements are looked up in.
        /// </summary>
        public XNamespace Namespace { get; set; }

        /// <summary>
        /// The document id; null when the element has none.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// The name of the file the document was read from, as the caller sets it.
        /// </summary>
        public string FileName { get; set; }

        public void Load(XElement xDocumentInfo)
        {
            var xId = xDocumentInfo.Element(Namespace + "id");
            ID = xId == null ? null : xId.Value.Trim();
        }
    }
}
