// Stand-in for the FB2Library's CoverPage: the coverpage of an FB2 book.
using System.Collections.Generic;
using System.Xml.Linq;

namespace FB2Library.Elements
{
    /// <summary>
    /// The cover's images in document order.
    /// </summary>
    public class CoverPage
    {
        private readonly List<ImageItem> _coverpageImages = new List<ImageItem>();

        internal CoverPage(XElement xCoverpage)
        {
            foreach (var xImage in xCoverpage.Elements())
            {
                if (xImage.Name.LocalName == "image")
                {
                    _coverpageImages.Add(new ImageItem(xImage));
                }
            }
        }

        public List<ImageItem> CoverpageImages
        {
            get { return _coverpageImages; }
        }
    }
}
