// Part of the FB2Library stand-in: reads the text items of an FB2 element by their local names.
using System;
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
        /// Reads the children of a body, section or poem: gives its title (the last; null when it
        /// has none), adds its epigraphs, and hands every other child to other.
        /// </summary>
        public static TitleItem ReadTitled(XElement xParent, List<EpigraphItem> epigraphs, Action<XElement> other)
        {
            TitleItem title = null;
            foreach (var xItem in xParent.Elements())
            {
                switch (xItem.Name.LocalName)
                {
                    case "title":
                        title = new TitleItem(xItem);
                        break;
                    case "epigraph":
                        epigraphs.Add(new EpigraphItem(xItem));
                        break;
                    default:
                        other(xItem);
                        break;
                }
            }
            return title;
        }

        /// <summary>
        /// Reads the children of an epigraph or cite: text authors to authors, other text items to
        /// items.
        /// </summary>
        public static void ReadWithAuthors(XElement xParent, List<IFb2TextItem> items, List<ParagraphItem> authors)
        {
            foreach (var xItem in xParent.Elements())
            {
                if (xItem.Name.LocalName == "text-author")
                {
                    authors.Add(new ParagraphItem(xItem));
                }
                else
                {
                    Add(items, xItem);
                }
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
