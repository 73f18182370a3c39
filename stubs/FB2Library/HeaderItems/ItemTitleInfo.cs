// Stand-in for the FB2Library's ItemTitleInfo: the title-info header of an FB2 book.
using System.Collections.Generic;
using System.Xml.Linq;
using FB2Library.Elements;

namespace FB2Library.HeaderItems
{
    /// <summary>
    /// The book's title, authors, annotation and cover, read from a title-info element.
    /// </summary>
    public class ItemTitleInfo
    {
        private readonly List<AuthorType> _bookAuthors = new List<AuthorType>();

        public ItemTitleInfo()
        {
            Namespace = Fb2Const.Fb2DefaultNamespace;
        }

        /// <summary>
        /// The namespace the child elements are looked up in.
        /// </summary>
        public XNamespace Namespace { get; set; }

        /// <summary>
        /// The book title; null when the element has none.
        /// </summary>
        public TextFieldType BookTitle { get; private set; }

        public List<AuthorType> BookAuthors
        {
            get { return _bookAuthors; }
        }

        /// <summary>
        /// The annotation; null when the element has none.
        /// </summary>
        public AnnotationItem Annotation { get; private set; }

        /// <summary>
        /// The cover page; null when the element has none.
        /// </summary>
        public CoverPage Cover { get; private set; }

        public void Load(XElement xTitleInfo)
        {
            _bookAuthors.Clear();
            foreach (var xAuthor in xTitleInfo.Elements(Namespace + "author"))
            {
                _bookAuthors.Add(AuthorType.Load(xAuthor, Namespace));
            }
            BookTitle = TextFieldType.Load(xTitleInfo.Element(Namespace + "book-title"));

            var xAnnotation = xTitleInfo.Element(Namespace + "annotation");
            Annotation = xAnnotation == null ? null : new AnnotationItem(xAnnotation);

            var xCoverpage = xTitleInfo.Element(Namespace + "coverpage");
            Cover = xCoverpage == null ? null : new CoverPage(xCoverpage);
        }
    }
}
