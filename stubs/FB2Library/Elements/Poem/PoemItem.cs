// Stand-in for the FB2Library's PoemItem: an FB2 poem.
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace FB2Library.Elements.Poem
{
    /// <summary>
    /// A poem: its title, epigraphs and stanzas.
    /// </summary>
    public class PoemItem : IFb2TextItem
    {
        private readonly List<EpigraphItem> _epigraphs = new List<EpigraphItem>();
        private readonly List<IFb2TextItem> _content = new List<IFb2TextItem>();

        internal PoemItem(XElement xPoem)
        {
            Title = Fb2Content.ReadTitled(xPoem, _epigraphs, xItem =>
            {
                if (xItem.Name.LocalName == "stanza")
                {
                    _content.Add(new StanzaItem(xItem));
                }
            });
        }

        /// <summary>
        /// The title; null when the poem has none.
        /// </summary>
        public TitleItem Title { get; private set; }

        public List<EpigraphItem> Epigraphs
        {
            get { return _epigraphs; }
        }

        public List<IFb2TextItem> Content
        {
            get { return _content; }
        }

        public override string ToString()
        {
            return string.Join(Environment.NewLine, _content);
        }
    }
}
