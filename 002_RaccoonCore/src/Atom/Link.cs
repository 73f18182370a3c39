using System.Xml.Serialization;

namespace RaccoonCore.Atom
{
    /// <summary>
    /// An Atom link; its type and rel say whether it leads to a catalogue, a book file, an image
    /// or the next page.
    /// </summary>
    [XmlType(Namespace = Feed.AtomNamespace)]
    public class Link
    {
        [XmlAttribute("href")]
        public string Href { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlAttribute("rel")]
        public string Rel { get; set; }
    }
}
