// Stand-in for the FB2Library's AnnotationItem: the annotation of an FB2 book.
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace FB2Library.Elements
{
    /// <summary>
    /// The annotation's text items; ToString gives their text, one item a line.
    /// </summary>
    public class AnnotationItem
    {
        private readonly List<IFb2TextItem> _content = new List<IFb2TextItem>();

        internal AnnotationItem(XElement xAnnotation)
        {
            foreach (var xItem in xAnnotation.Elements())
            {
                Fb2Content.Add(_content, xItem);
            }
        }

        public override string ToString()
        {
            return string.Join(Environment.NewLine, _content);
        }
    }
}
