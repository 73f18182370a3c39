// Stand-in for the FB2Library's ParagraphItem: an FB2 paragraph (p, subtitle, v, text-author).
using System.Collections.Generic;
using System.Xml.Linq;

namespace FB2Library.Elements
{
    /// <summary>
    /// A paragraph made of inline runs; ToString gives its text.
    /// </summary>
    public class ParagraphItem : IFb2TextItem
    {
        internal ParagraphItem(XElement xParagraph)
        {
            ParagraphData = SimpleText.ReadRuns(xParagraph);
        }

        public List<SimpleText> ParagraphData { get; private set; }

        public override string ToString()
        {
            return string.Concat(ParagraphData);
        }
    }
}
