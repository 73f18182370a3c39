// Stand-in for the FB2Library's BinaryItem: an FB2 binary (an embedded image).
using System;
using System.Xml.Linq;

namespace FB2Library.Elements
{
    /// <summary>
    /// The id, content type and decoded base64 data of a binary element.
    /// </summary>
    public class BinaryItem
    {
        public string Id { get; private set; }

        public string ContentType { get; private set; }

        public byte[] BinaryData { get; private set; }

        public void Load(XElement xBinary)
        {
            var xId = xBinary.Attribute("id");
            Id = xId == null ? null : xId.Value;
            var xContentType = xBinary.Attribute("content-type");
            ContentType = xContentType == null ? null : xContentType.Value;
            BinaryData = Convert.FromBase64String(xBinary.Value);
        }
    }
}
