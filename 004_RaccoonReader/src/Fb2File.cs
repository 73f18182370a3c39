using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using FB2Library.Elements;
using FB2Library.HeaderItems;
using Fb2Library;

namespace RaccoonReader
{
    /// <summary>
    /// FB2 book. Load reads the header, the embedded images and the main body; the paragraph,
    /// size and chapter lists stay empty until Fb2Paginator fills them from the body.
    /// </summary>
    public class Fb2File : BaseIFile, IFile
    {
        private const string DescriptionElementName = "description";
        private const string TitleInfoElementName = "title-info";
        private const string DocumentInfoElementName = "document-info";
        private const string BodyElementName = "body";
        private const string BinaryElementName = "binary";

        private readonly string _fileName;
        private readonly Dictionary<string, BinaryItem> _binaryObjects = new Dictionary<string, BinaryItem>();
        private readonly ItemTitleInfo _itemTitleInfo = new ItemTitleInfo();
        private readonly List<ITextParagraph> _textParagraphs = new List<ITextParagraph>();

        private ItemDocumentInfo _itemDocumentInfo = new ItemDocumentInfo();
        private BodyItem _mainBody;

        public Fb2File(string filename)
        {
            _fileName = filename;
            Chapters = new List<IChapter>();
        }

        #region Realization of IFile

        public List<IChapter> Chapters { get; set; }

        public List<ITextParagraph> TextParagraphs { get { return _textParagraphs; } }

        public List<int> TextSizes { get { return MyTextSizes; } }

        public string FileName { get { return _fileName; } }

        public ItemTitleInfo TitleInfo { get { return _itemTitleInfo; } }

        public ItemDocumentInfo DocumentInfo { get { return _itemDocumentInfo; } set { _itemDocumentInfo = value; } }

        /// <summary>
        /// The binaries by id, e.g. "cover.jpg" for an image linked as "#cover.jpg".
        /// </summary>
        public Dictionary<string, BinaryItem> Images { get { return _binaryObjects; } }

        /// <summary>
        /// The first body without a name (named bodies hold notes); null when only the headers
        /// were loaded.
        /// </summary>
        public BodyItem MainBody { get { return _mainBody; } }

        /// <summary>
        /// A new, unloaded book for the same file that keeps the document info (the book's id).
        /// </summary>
        public IFile Clone()
        {
            return new Fb2File(_fileName) { DocumentInfo = _itemDocumentInfo };
        }

        /// <summary>
        /// The whole text is in the paragraph list once the paginator has run, so a chapter needs
        /// no loading of its own.
        /// </summary>
        public void LoadChapter(IChapter chapter)
        {
        }

        /// <summary>
        /// Decodes the binary an image link names, with or without the leading "#"; null when the
        /// book has no such binary.
        /// </summary>
        public ImageSource GetImage(string imageName)
        {
            BinaryItem binary;
            if (string.IsNullOrEmpty(imageName) || !_binaryObjects.TryGetValue(imageName.TrimStart('#'), out binary))
            {
                return null;
            }
            var image = new BitmapImage();
            image.SetSource(new MemoryStream(binary.BinaryData));
            return image;
        }

        public int GetTextLength(int index) { return GetTextLength(TextParagraphs, index); }

        public int FindParagraphByTextLength(int length) { return FindParagraphByTextLength(length, TextParagraphs); }

        #endregion

        #region Loaders

        /// <summary>
        /// Reads the title and document info and the binaries (the library shows the cover);
        /// the main body only when loadHeadersOnly is false. Elements are looked up in the
        /// namespace of the document's root.
        /// </summary>
        public void Load(XDocument doc, bool loadHeadersOnly)
        {
            var root = doc.Root;
            var ns = root.Name.Namespace;

            var description = root.Element(ns + DescriptionElementName);
            if (description != null)
            {
                var titleInfo = description.Element(ns + TitleInfoElementName);
                if (titleInfo != null)
                {
                    TitleInfo.Namespace = ns;
                    TitleInfo.Load(titleInfo);
                }
                var documentInfo = description.Element(ns + DocumentInfoElementName);
                if (documentInfo != null)
                {
                    DocumentInfo.Namespace = ns;
                    DocumentInfo.Load(documentInfo);
                }
            }
            // A book without an id gets the one the reader keys its place by, as a text book does.
            if (DocumentInfo.ID == null)
            {
                DocumentInfo.ID = MD5Core.GetDeterministicGuid(FileName).ToString();
            }

            foreach (var binaryElement in root.Elements(ns + BinaryElementName))
            {
                var binary = new BinaryItem();
                binary.Load(binaryElement);
                if (binary.Id != null && !_binaryObjects.ContainsKey(binary.Id))
                {
                    _binaryObjects.Add(binary.Id, binary);
                }
            }

            if (!loadHeadersOnly)
            {
                var bodyElement = root.Elements(ns + BodyElementName).FirstOrDefault(b => b.Attribute("name") == null);
                if (bodyElement != null)
                {
                    _mainBody = new BodyItem();
                    _mainBody.Load(bodyElement);
                }
            }
        }

        #endregion
    }
}
