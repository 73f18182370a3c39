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
            foreach (var xItem in xCite.Elements())
            {
                if (xItem.Name.LocalName == "text-author")
                {
                    _textAuthors.Add(new ParagraphItem(xItem));
                }
                else
                {
                    Fb2Content.Add(_citeData, xItem);
                }
            }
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
