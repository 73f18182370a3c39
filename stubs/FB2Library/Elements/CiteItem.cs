// Stand-in for the FB2Library's CiteItem: an FB2 cite.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace FB2Library.Elements
{
    /// <summary>
    /// The cite's paragraphs, subtitles, poems and empty lines, and its text authors.
    /// </summary>
    public class CiteItem : IFb2TextItem
    {
        private readonly List<IFb2TextItem> _citeData = new List<IFb2TextItem>();
        private readonly List<ParagraphItem> _textAuthors = new List<ParagraphItem>();

        internal CiteItem(XElement xCite)
        {
            Fb2Content.ReadWithAuthors(xCite, _citeData, _textAuthors);
        }

        public List<IFb2TextItem> CiteData
        {
            get { return _citeData; }
        }

        public List<ParagraphItem> TextAuthors
        {
            get { return _textAuthors; }
        }

        public override string ToString()
        {
            return string.Join(Environment.NewLine, _citeData.Cast<object>().Concat(_textAuthors));
        }
    }
}
