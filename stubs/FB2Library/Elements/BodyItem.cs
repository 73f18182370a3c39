// Stand-in for the FB2Library's BodyItem: an FB2 body.
using System.Collections.Generic;
using System.Xml.Linq;

namespace FB2Library.Elements
{
    /// <summary>
    /// A body: its name (such as "notes"; null for the main body), title, epigraphs and sections.
    /// </summary>
    public class BodyItem
    {
        private readonly List<EpigraphItem> _epigraphs = new List<EpigraphItem>();
        private readonly List<SectionItem> _sections = new List<SectionItem>();

        public string Name { get; private set; }

        /// <summary>
        /// The title; null when the body has none.
        /// </summary>
        public TitleItem Title { get; private set; }

        public List<EpigraphItem> Epigraphs
        {
            get { return _epigraphs; }
        }

        public List<SectionItem> Sections
        {
            get { return _sections; }
        }

        public void Load(XElement xBody)
        {
            var xName = xBody.Attribute("name");
            Name = xName == null ? null : xName.Value;
            _epigraphs.Clear();
            _sections.Clear();
            Title = Fb2Content.ReadTitled(xBody, _epigraphs, xItem =>
            {
                if (xItem.Name.LocalName == "section")
                {
                    _sections.Add(new SectionItem(xItem));
                }
            });
        }
    }
}
