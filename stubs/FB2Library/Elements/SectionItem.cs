// Stand-in for the FB2Library's SectionItem: an FB2 section.
using System.Collections.Generic;
using System.Xml.Linq;

namespace FB2Library.Elements
{
    /// <summary>
    /// A section: its title, epigraphs, nested sections and text items (paragraphs, subtitles,
    /// empty lines, images, poems, cites) in document order.
    /// </summary>
    public class SectionItem : IFb2TextItem
    {
        private readonly List<EpigraphItem> _epigraphs = new List<EpigraphItem>();
        private readonly List<SectionItem> _subSections = new List<SectionItem>();
        private readonly List<IFb2TextItem> _content = new List<IFb2TextItem>();

        internal SectionItem(XElement xSection)
        {
            Title = Fb2Content.ReadTitled(xSection, _epigraphs, xItem =>
            {
                if (xItem.Name.LocalName == "section")
                {
                    _subSections.Add(new SectionItem(xItem));
                }
                else
                {
                    Fb2Content.Add(_content, xItem);
                }
            });
        }

        /// <summary>
        /// The title; null when the section has none.
        /// </summary>
        public TitleItem Title { get; private set; }

        public List<EpigraphItem> Epigraphs
        {
            get { return _epigraphs; }
        }

        public List<SectionItem> SubSections
        {
            get { return _subSections; }
        }

        public List<IFb2TextItem> Content
        {
            get { return _content; }
        }
    }
}
