// Part of the FB2Library stand-in: reads the text items of an FB2 element by their local names.
using System.Collections.Generic;
using System.Xml.Linq;
using FB2Library.Elements.Poem;

namespace FB2Library.Elements
{
    /// <summary>
    /// Turns FB2 text elements into items; elements that hold no text flow give null.
    /// </summary>
    internal static class Fb2Content
    {
        public static IFb2TextItem Read(XElement xItem)
        {
            switch (xItem.Name.LocalName)
            {
                case "p":
                case "subtitle":
                case "v":
                case "text-author":
                    return new ParagraphItem(xItem);
                case "empty-line":
                    return new EmptyLineItem();
                case "image":
                    return new ImageItem(xItem);
                case "poem":
                    return new PoemItem(xItem);
                case "stanza":
                    return new StanzaItem(xItem);
                case "cite":
                    return new CiteItem(xItem);
                default:
                    return null;
            }
        }

        public static void Add(List<IFb2TextItem> items, XElement xItem)
        {
            var item = Read(xItem);
            if (item != null)
            {
                items.Add(item);
            }
        }

        /// <summary>
        /// The value of the element's href attribute (l:href or xlink:href), or null.
        /// </summary>
        public static string GetHRef(XElement xElement)
        {
            foreach (var xAttribute in xElement.Attributes())
            {
                if (xAttribute.Name.LocalName == "href")
                {
                    return xAttribute.Value;
                }
            }
            return null;
        }
    }
}
