using System.Xml.Serialization;

namespace RaccoonCore.Atom
{
    /// <summary>
    /// An entry's Atom author; only the name is read.
    /// </summary>
    [XmlType(Namespace = Feed.AtomNamespace)]
    public class author
    {
        [XmlElement("name")]
        public string Name { get; set; }
    }
}
