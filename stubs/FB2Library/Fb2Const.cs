// Stand-in for the FB2Library's Fb2Const: the FictionBook 2.0 XML namespace.
using System.Xml.Linq;

namespace FB2Library
{
    /// <summary>
    /// Constants of the FictionBook 2.0 format.
    /// </summary>
    public static class Fb2Const
    {
        /// <summary>
        /// The namespace of FictionBook 2.0 elements.
        /// </summary>
        public static readonly XNamespace Fb2DefaultNamespace = "http://www.gribuser.ru/xml/fictionbook/2.0";
    }
}
