using System.Xml.Serialization;

namespace RaccoonCore.Atom
{
    /// <summary>
    /// An Atom (OPDS) feed as XmlSerializer reads it: its links (paging) and its entries. Elements
    /// the readers do not use are skipped.
    /// </summary>
    [XmlRoot("feed", Namespace = Feed.AtomNamespace)]
    [XmlType(Namespace = Feed.AtomNamespace)]
    public class Feed
    {
        public const string AtomNamespace = "http://www.w3.org/2005/Atom";

        [XmlElement("link")]
        public Link[] Links { get; set; }

        /// <summary>
        /// Settable so a screen can append its made-up next-page entry.
        /// </summary>
        [XmlElement("entry")]
        public Entry[] Entries { get; set; }
    }
}
