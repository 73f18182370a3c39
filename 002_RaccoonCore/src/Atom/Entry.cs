using System.Xml.Serialization;

namespace RaccoonCore.Atom
{
    /// <summary>
    /// One Atom entry: a catalogue folder or a book, told apart by the types of its links.
    /// </summary>
    [XmlType(Namespace = Feed.AtomNamespace)]
    public class Entry
    {
        [XmlElement("id")]
        public string ID { get; set; }

        [XmlElement("title")]
        public string Title { get; set; }

        [XmlElement("link")]
        public Link[] Links { get; set; }

        [XmlElement("author")]
        public author Author { get; set; }

        [XmlElement("summary")]
        public string Summary { get; set; }

        /// <summary>
        /// The entry's content as text; for type="html" this is the escaped markup.
        /// </summary>
        [XmlElement("content")]
        public string Content { get; set; }
    }
}
