// Stand-in for the FB2Library's StanzaItem: a stanza of an FB2 poem.
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace FB2Library.Elements.Poem
{
    /// <summary>
    /// A stanza: its title and its lines (v).
    /// </summary>
    public class StanzaItem : IFb2TextItem
    {
        private readonly List<ParagraphItem> _lines = new List<ParagraphItem>();

        internal StanzaItem(XElement xStanza)
        {
            foreach (var xItem in xStanza.Elements())
            {
                if (xItem.Name.LocalName == "title")
                {
                    Title = new TitleItem(xItem);
                }
                else if (xItem.Name.LocalName == "v")
                {
                    _lines.Add(new ParagraphItem(xItem));
                }
            }
        }

        /// <summary>
        /// The title; null when the stanza has none.
        /// </summary>
        public TitleItem Title { get; private set; }

        public List<ParagraphItem> Lines
        {
            get { return _lines; }
        }

        public override string ToString()
        {
            return string.Join(Environment.NewLine, _lines);
        }
    }
}
