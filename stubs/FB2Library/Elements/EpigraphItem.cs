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
            foreach (var xItem in xEpigraph.Elements())
            {
                if (xItem.Name.LocalName == "text-author")
                {
                    _textAuthors.Add(new ParagraphItem(xItem));
                }
                else
                {
                    Fb2Content.Add(_epigraphData, xItem);
                }
            }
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
