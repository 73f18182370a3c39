// Stand-in for the FB2Library's AuthorType: an author of an FB2 book.
using System.Xml.Linq;

namespace FB2Library.Elements
{
    /// <summary>
    /// The author's name parts; each is null when the author element has no such part.
    /// </summary>
    public class AuthorType
    {
        public TextFieldType FirstName { get; private set; }

        public TextFieldType LastName { get; private set; }

        internal static AuthorType Load(XElement xAuthor, XNamespace ns)
        {
            return new AuthorType
            {
                FirstName = TextFieldType.Load(xAuthor.Element(ns + "first-name")),
                LastName = TextFieldType.Load(xAuthor.Element(ns + "last-name"))
            };
        }
    }
}
