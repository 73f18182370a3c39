// Stand-in for the FB2Library's SimpleText: an inline FB2 text run with its style.
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;

namespace FB2Library.Elements
{
    /// <summary>
    /// Plain text, or an inline element (emphasis is italic, strong is bold, links and the other
    /// inline elements are plain) with its nested runs.
    /// </summary>
    public class SimpleText
    {
        private readonly List<SimpleText> _children = new List<SimpleText>();
        private readonly string _text;

        internal SimpleText(string text)
        {
            _text = text;
        }

        internal SimpleText(XElement xInline)
        {
            if (xInline.Name.LocalName == "emphasis")
            {
                Style = TextStyles.Italic;
            }
            else if (xInline.Name.LocalName == "strong")
            {
                Style = TextStyles.Bold;
            }
            _children = ReadRuns(xInline);
        }

        public TextStyles Style { get; private set; }

        /// <summary>
        /// The runs of an element's text nodes and inline elements; inline images give none.
        /// </summary>
        internal static List<SimpleText> ReadRuns(XElement xElement)
        {
            var runs = new List<SimpleText>();
            foreach (var node in xElement.Nodes())
            {
                var xText = node as XText;
                if (xText != null)
                {
                    runs.Add(new SimpleText(xText.Value));
                    continue;
                }
                var xInline = node as XElement;
                if (xInline != null && xInline.Name.LocalName != "image")
                {
                    runs.Add(new SimpleText(xInline));
                }
            }
            return runs;
        }

        public override string ToString()
        {
            var builder = new StringBuilder(_text);
            foreach (var child in _children)
            {
                builder.Append(child);
            }
            return builder.ToString();
        }
    }
}
