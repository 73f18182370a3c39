// Stand-in for the FB2Library's TitleItem: the title of an FB2 body, section, poem or stanza.
using System.Collections.Generic;
using System.Xml.Linq;

namespace FB2Library.Elements
{
    /// <summary>
    /// The title's paragraphs and empty lines.
    /// </summary>
    public class TitleItem
    {
        private readonly List<IFb2TextItem> _titleData = new List<IFb2TextItem>();

        internal TitleItem(XElement xTitle)
        {
            foreach (var xItem in xTitle.Elements())
            {
                Fb2Content.Add(_titleData, xItem);
            }
        }

        public List<IFb2TextItem> TitleData
        {
            get { return _titleData; }
        }
    }
}
