// Stand-in for the FB2Library's EpigraphItem: an FB2 epigraph.
using System.Collections.Generic;
using System.Xml.Linq;

namespace FB2Library.Elements
{
    /// <summary>
    /// The epigraph's paragraphs, poems, cites and empty lines, and its text authors.
    /// </summary>
    public class EpigraphItem
    {
        private readonly List<IFb2TextItem> _epigraphData = new List<IFb2TextItem>();
        private readonly List<ParagraphItem> _textAuthors = new List<ParagraphItem>();

        internal EpigraphItem(XElement xEpigraph)
        {
            Fb2Content.ReadWithAuthors(xEpigraph, _epigraphData, _textAuthors);
        }

        public List<IFb2TextItem> EpigraphData
        {
            get { return _epigraphData; }
        }

        public List<ParagraphItem> TextAuthors
        {
            get { return _textAuthors; }
        }
    }
}
