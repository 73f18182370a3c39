// Stand-in for the FB2Library's ImageItem: an FB2 image reference.
using System.Xml.Linq;

namespace FB2Library.Elements
{
    /// <summary>
    /// An image; HRef is its link, such as "#cover.jpg".
    /// </summary>
    public class ImageItem : IFb2TextItem
    {
        internal ImageItem(XElement xImage)
        {
            HRef = Fb2Content.GetHRef(xImage);
        }

        public string HRef { get; private set; }
    }
}
