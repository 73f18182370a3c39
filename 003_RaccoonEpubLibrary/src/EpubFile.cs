/*
 * Reads an EPUB zip from isolated storage and turns it into a flat list of paragraph entries plus
 * FB2-style title and document info. Load opens the archive and works through it in order:
 * container.xml gives the OPF path, the OPF gives chapters and metadata, and the NCX gives chapter
 * titles. It then builds title info from an FB2 title-info element made in memory and sets the
 * document ID. Unless only headers are wanted, it then loads every chapter. Each chapter load
 * reopens the archive and appends text, picture and break entries to the shared TextParagraphs
 * list, with running character totals kept in step in TextSizes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;
using FB2Library;
using FB2Library.Elements;
using FB2Library.HeaderItems;
using Fb2Library;
using HtmlAgilityPack;
using Ionic.Zip;

namespace RaccoonEpubLibrary
{
    /// <summary>
    /// Holds the parsed state of one book. Chapter loads append to shared paragraph lists, so
    /// entries pile up across chapters in the order the chapters are loaded.
    /// </summary>
    public class EpubFile : BaseIFile, IFile
    {
        /// <summary>
        /// Default namespace of the container.xml root, set by GetOpfPath so that rootfiles and
        /// rootfile are looked up under it.
        /// </summary>
        private XNamespace _fileNameSpace = XNamespace.None;
        /// <summary>
        /// Stays as no namespace; it is given to TitleInfo and DocumentInfo before they load, and
        /// is used to find the unqualified title-info child.
        /// </summary>
        private readonly XNamespace _fileFb2NameSpace = XNamespace.None;

        private const string EpubRootElements = "rootfiles";
        private const string EpubRootElement = "rootfile";

        private const string FullPathAttribute = "full-path";

        private const string ContainerPath = "META-INF/container.xml";

        private const string TitleInfoElementName = "title-info";
        private const string AnnotationElementName = "annotation";

        private const string Fb2NameSpace = "http://www.gribuser.ru/xml/fictionbook/2.0";
        private const string Fb2ParagraphElementName = "p";

        private readonly string _fileName;

        private FB2Library.HeaderItems.ItemDocumentInfo _documentInfo = new ItemDocumentInfo();
        private readonly ItemTitleInfo _titleInfo = new ItemTitleInfo();
        private BodyItem _mainBody;
        private readonly Dictionary<string, BinaryItem> _binaryObjects = new Dictionary<string, BinaryItem>();

        /// <summary>
        /// Archive path of the OPF package file, taken from the full-path attribute in
        /// container.xml.
        /// </summary>
        private string _opfPath = string.Empty;
        /// <summary>
        /// First folder of the OPF path with a trailing slash, e.g. "OEBPS/content.opf" gives
        /// "OEBPS/"; it is put in front of image and cover hrefs, which are relative to the OPF.
        /// </summary>
        private string _oebps = string.Empty;
        /// <summary>
        /// Metadata read by ProcessMetadataNode and later turned into document and title info by
        /// LoadDocumentInfo and LoadTitleInfo.
        /// </summary>
        private string _newBookId = string.Empty;
        private string _newTitle = string.Empty;
        private string _newAuthor = string.Empty;
        private string _newAnnotation = string.Empty;
        /// <summary>
        /// Authors split out of _newAuthor; the list is cleared at the start of each LoadTitleInfo
        /// run.
        /// </summary>
        private readonly List<TempAuthor> _tempAuthors = new List<TempAuthor>();
        /// <summary>
        /// Archive path of the cover image found in the manifest; GetCoverpageElement reads it.
        /// </summary>
        private string _coverFile = string.Empty;
        /// <summary>
        /// Flat list of the entries of every loaded chapter, matched index for index with
        /// TextSizes.
        /// </summary>
        private readonly List<ITextParagraph> _textParagraphs = new List<ITextParagraph>();

        public List<ITextParagraph> TextParagraphs
        {
            get { return _textParagraphs; }
        }

        /// <summary>
        /// Running character totals kept by the base class, one for each entry of TextParagraphs.
        /// </summary>
        public List<int> TextSizes
        {
            get { return MyTextSizes; }
        }

        /// <summary>
        /// Replaced by LoadChaptersFromOpf with the chapters in spine order.
        /// </summary>
        public List<IChapter> Chapters { get; set; }

        public string FileName
        {
            get { return _fileName; }
        }

        public ItemTitleInfo TitleInfo
        {
            get { return _titleInfo; }
        }

        public ItemDocumentInfo DocumentInfo
        {
            get { return _documentInfo; }
            set { _documentInfo = value; }
        }

        public Dictionary<string, BinaryItem> Images
        {
            get { return _binaryObjects; }
        }

        public BodyItem MainBody
        {
            get { return _mainBody; }
        }

        /// <summary>
        /// Only stores the name; nothing is read until Load is called.
        /// </summary>
        public EpubFile(string fileName)
        {
            _fileName = fileName;
            _documentInfo.FileName = fileName;
        }

        /// <summary>
        /// The clone shares the same DocumentInfo instance but holds no chapters or paragraphs, so
        /// it must be loaded again.
        /// </summary>
        public IFile Clone()
        {
            return new EpubFile(_fileName) { DocumentInfo = _documentInfo };
        }

        /// <summary>
        /// The three archive lookups must run in this order, because each one depends on fields set
        /// by the one before it. The caller's store is used only here; LoadChapter and the image
        /// methods later reopen _fileName from the application's own store.
        /// </summary>
        public void Load(string fileName, IsolatedStorageFile isoStorage, bool loadHeadersOnly)
        {
            using (var fs = isoStorage.OpenFile(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var zipFile = ZipFile.Read(fs))
                {
                    var entry = zipFile.Entries.Where(e => e.FileName == ContainerPath).FirstOrDefault();
                    if (entry != null)
                    {
                        GetOpfPath(entry.OpenReader());
                    }
                    entry = zipFile.Entries.Where(e => e.FileName == _opfPath).FirstOrDefault();
                    if (entry != null)
                    {
                        LoadChaptersFromOpf(entry.OpenReader());
                    }
                    // Takes the first entry whose lowercased name contains ".ncx".
                    entry = zipFile.Entries.Where(e => e.FileName.ToLower().Contains(".ncx")).FirstOrDefault();
                    if (entry != null)
                    {
                        LoadTocFromStream(entry.OpenReader());
                    }
                }
            }

            // Headers are built only when chapters were found. With loadHeadersOnly, chapters stay
            // unloaded and can be loaded later one at a time through LoadChapter.
            if (Chapters.Any())
            {
                LoadTitleInfo();
                LoadDocumentInfo();
                if (!loadHeadersOnly)
                {
                    foreach (var chapter in Chapters)
                        LoadChapter(chapter);
                }
            }
        }

        /// <summary>
        /// Parses the NCX with the HTML parser and compares element names in lowercase. Only the
        /// navPoints directly under navMap are visited; nested navPoints are not walked. A navPoint
        /// with playOrder 3 titles the chapter whose Order is 2, because Order counts from 0.
        /// </summary>
        private void LoadTocFromStream(Stream stream)
        {
            HtmlDocument htmlDocument = new HtmlDocument();
            htmlDocument.Load(stream);
            var html = htmlDocument.DocumentNode;
            var ncx = html.ChildNodes.Where(c => c.Name.ToLower() == "ncx").FirstOrDefault();
            if (ncx != null)
            {
                var navMap = ncx.ChildNodes.Where(c => c.Name.ToLower() == "navmap").FirstOrDefault();
                if (navMap != null)
                {
                    var navPointList = navMap.ChildNodes.Where(c => c.Name.ToLower() == "navpoint").ToList<HtmlNode>();
                    foreach (HtmlNode node in navPointList)
                    {
                        var attr = node.Attributes.Where(a => a.Name.ToLower() == "playorder").FirstOrDefault();
                        if (attr != null)
                        {
                            // A playOrder that is not an integer makes Convert throw, and that
                            // exception leaves Load.
                            int playOrder = Convert.ToInt32(attr.Value);
                            var chapter = Chapters.Where(c => ((Chapter)c).Order == playOrder - 1).FirstOrDefault();
                            var name = RemoveControlSymbolsFromSingleWord(node.InnerText);
                            if (chapter != null)
                            {
                                chapter.Title = name;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reopens the book by _fileName, finds the chapter's file next to the OPF and fills the
        /// chapter from it. Any exception is swallowed, which leaves the chapter unloaded. Chapters
        /// already marked Loaded are skipped, so repeated calls do not add their paragraphs twice.
        /// </summary>
        public void LoadChapter(IChapter chapter)
        {
            if (chapter.Loaded)
                return;
            try
            {
                using (var isoStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (var fs = isoStorage.OpenFile(_fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (var zipFile = ZipFile.Read(fs))
                        {

                            // The prefix is rebuilt from _opfPath the same way GetOpfPath builds
                            // _oebps. For example, OPF "OEBPS/content.opf" and href
                            // "Text/ch1.xhtml" give "OEBPS/Text/ch1.xhtml". Only the first folder
                            // is kept, so "a/b/content.opf" gives the prefix "a/".
                            string[] opfPathParts = _opfPath.Split(new[] { @"/" }, StringSplitOptions.RemoveEmptyEntries);
                            string oebps = opfPathParts.Length > 1 ? opfPathParts[0] + "/" : string.Empty;
                            string fileName = !string.IsNullOrEmpty(oebps) ? oebps + ((Chapter)chapter).ChapterName : ((Chapter)chapter).ChapterName;
                            
                            // Entry names are compared exactly, so a case difference between the
                            // href and the zip entry leaves the chapter unfound.
                            ZipEntry entry = zipFile.Entries.Where(e => e.FileName == fileName ).FirstOrDefault();
                            if ( ( entry != null ) && !entry.IsDirectory )
                            {
                                var stream = entry.OpenReader();
                                LoadHtmlChapterFromStream(chapter, stream);
                                stream.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Finds the html element among the document's top-level nodes, then its body, and appends
        /// all of the body's text to the shared lists.
        /// </summary>
        private void LoadHtmlChapterFromStream(IChapter chapter, Stream stream)
        {
            chapter.Words = new List<IWord>();
            HtmlDocument htmlDocument = new HtmlDocument();
            htmlDocument.Load(stream);
            var mainNode = htmlDocument.DocumentNode;
            var html = mainNode.ChildNodes.Where(cn => cn.Name == "htm" || cn.Name == "html" || cn.Name == "xhtml" || cn.Name == "xml").First();
            if (html == null)
                return;
            var body = html.ChildNodes.Where(cn => cn.Name.ToLowerInvariant() == "body").First();
            if (body != null)
            {
                // The count before any additions is the index of the chapter's first entry;
                // ParagraphIndex stores that index plus one.
                int startParIndex = TextParagraphs.Count > 0 ? TextParagraphs.Count : 0;
                chapter.ParagraphIndex = startParIndex + 1;
                AddParagraphsToFile(chapter, body);
                int paragraphCount = TextParagraphs.Count;
                // A SectionBreak entry ends the chapter. It is added only when the last entry is
                // not already a SectionBreak, and it copies the last running total so TextSizes
                // stays the same length as TextParagraphs.
                var pageBreak = new TextParagraph(ParagraphKind.SectionBreak, paragraphCount, string.Empty);
                if ((TextParagraphs.LastOrDefault() != null) && (TextParagraphs.Last().Kind != ParagraphKind.SectionBreak))
                {
                    TextParagraphs.Add(pageBreak);
                    TextSizes.Add(TextSizes.Last());
                }
                // The first entry of the chapter, if it has any, is forced bold, which makes its
                // opening line stand out as a heading.
                if (startParIndex < TextParagraphs.Count)
                    TextParagraphs[startParIndex].Bold = true;
            }
            chapter.Loaded = true;
        }

        /// <summary>
        /// Walks the tree depth-first, and only leaf nodes produce entries, so an element with
        /// children contributes only through its descendants. Each leaf with text becomes a Text
        /// entry followed by a ParagraphBreak. Each img with a src becomes a Picture entry followed
        /// by a ParagraphBreak. Leaves holding only whitespace are dropped.
        /// </summary>
        private void AddParagraphsToFile(IChapter chapter, HtmlNode htmlNode)
        {
            foreach (HtmlNode node in htmlNode.ChildNodes)
            {
                if (node.ChildNodes.Any())
                {
                    AddParagraphsToFile(chapter, node);
                }
                else if (node.Name == "img")
                {
                    HtmlAttribute attr = node.Attributes.Where(a => a.Name == "src").FirstOrDefault();
                    if (attr != null)
                    {
                        // The src is treated as relative to the OPF folder, e.g. "images/a.jpg"
                        // becomes "OEBPS/images/a.jpg", the archive name that GetImage or AddImage
                        // can look up.
                        string fileName = _oebps + attr.Value;
                        TextParagraphs.Add(new TextParagraph(ParagraphKind.Picture, TextParagraphs.Count, fileName));
                        // Pictures add no characters: both entries repeat the previous total, or 0
                        // when the list is empty.
                        int previousTextSize = TextSizes.Count == 0 ? 0 : TextSizes[TextSizes.Count - 1];
                        TextSizes.Add(previousTextSize);
                        TextParagraphs.Add(new TextParagraph(ParagraphKind.ParagraphBreak, TextParagraphs.Count, string.Empty));
                        TextSizes.Add(previousTextSize);
                    }
                }
                else if (node.InnerText.ToString(CultureInfo.InvariantCulture).Trim().Length > 0)
                {
                    // Italic and Bold look only at the direct parent, so text inside
                    // <i><span>x</span></i> stays plain.
                    TextParagraphs.Add(new TextParagraph(ParagraphKind.Text, TextParagraphs.Count, node.InnerText) { Italic = (node.ParentNode.Name == "i"), Bold = (node.ParentNode.Name == "b") });
                    // TextSizes holds a running total of characters, one value per paragraph
                    // entry. For example, texts "abc" and "de" give 3, 3, 5, 5: each total appears
                    // twice, once for the text and once for its following ParagraphBreak.
                    int textSize;
                    if (TextSizes.Count == 0)
                        textSize = node.InnerText.Length;
                    else
                    {
                        textSize = TextSizes[TextSizes.Count - 1];
                        textSize += node.InnerText.Length;
                    }
                    TextSizes.Add(textSize);
                    TextParagraphs.Add(new TextParagraph(ParagraphKind.ParagraphBreak, TextParagraphs.Count, string.Empty));
                    TextSizes.Add(textSize);
                }
            }
        }

        /// <summary>
        /// Replaces Chapters with the list built from the OPF.
        /// </summary>
        private void LoadChaptersFromOpf(Stream stream)
        {
            Chapters = LoadOpfFromStream(stream);
        }

        /// <summary>
        /// Parses the OPF with the HTML parser and takes the first package element, then within it
        /// the first metadata, manifest and spine. First throws when any of these is missing, and
        /// that exception leaves Load.
        /// </summary>
        private List<IChapter> LoadOpfFromStream(Stream stream)
        {
            var chapters = new List<IChapter>();
            HtmlDocument htmlDocument = new HtmlDocument();
            htmlDocument.Load(stream);
            var mainNode = htmlDocument.DocumentNode;
            var package = mainNode.ChildNodes.Where(cn => cn.Name.ToLowerInvariant() == "package").First();
            var metadata = package.ChildNodes.Where(cn => cn.Name.ToLowerInvariant() == "metadata").First();
            var manifest = package.ChildNodes.Where(cn => cn.Name.ToLowerInvariant() == "manifest").First();
            var spine = package.ChildNodes.Where(cn => cn.Name.ToLowerInvariant() == "spine").First();
            // Metadata fields set here are read later by LoadTitleInfo and LoadDocumentInfo.
            ProcessMetadataNode(metadata);
            ProcessManifestWithSpines(manifest, spine, chapters);
            return chapters;
        }

        /// <summary>
        /// Makes one Chapter for each manifest item that has both an id and an href ending in html,
        /// htm, xhtml or xml. It then gives each chapter its spine position, sorts by that
        /// position, looks up the cover image and renumbers the chapters.
        /// </summary>
        private void ProcessManifestWithSpines(HtmlNode manifest, HtmlNode spine, List<IChapter> chapters)
        {
            if (manifest == null)
                return;

            chapters.AddRange(
                manifest.ChildNodes
                .Where(childNode => childNode.Attributes.Contains("id") && childNode.Attributes.Contains("href"))
                .Select(childNode => new
                {
                    childNode,
                    Id = childNode.Attributes.Where(a => a.Name.ToLowerInvariant() == "id").First().Value
                })
                .Select(a => new
                {
                    a.childNode,
                    a.Id,
                    href = a.childNode.Attributes.Where(c => c.Name.ToLowerInvariant() == "href").First().Value
                })
                .Where(a => a.href.EndsWith("html", StringComparison.OrdinalIgnoreCase) || a.href.EndsWith("htm", StringComparison.OrdinalIgnoreCase) || a.href.EndsWith("xhtml", StringComparison.OrdinalIgnoreCase) || a.href.EndsWith("xml", StringComparison.OrdinalIgnoreCase))
                .Select(a => new
                {
                    a,
                    chapterName = a.href
                })
                .Select(a => new Chapter()
                {
                    ChapterName = a.chapterName,
                    Id = a.a.Id
                })
                .Cast<IChapter>());


            // Without a spine the method stops here, so chapters stay in manifest order and no
            // cover is looked up.
            if (spine == null)
                return;

            // Order counts itemrefs, not matches: an itemref that names no chapter still uses up a
            // number. For example, a non-HTML item between two chapters leaves them with orders 0
            // and 2.
            int order = 0;
            foreach (string value in spine.ChildNodes
                .Where(childNode => childNode.Name.ToLowerInvariant() == "itemref")
                .Where(childNode => childNode.Attributes.Contains("idref"))
                .Select(childNode => childNode.Attributes["idref"].Value))
            {
                string tvalue = value;
                // Every chapter that has this id gets the same order.
                foreach (Chapter chapter in chapters.Cast<Chapter>().Where(c => tvalue == c.Id))
                {
                    chapter.Order = order;
                }
                order++;
            }

            // List.Sort is not stable, so chapters with equal Order can come out in any relative
            // order.
            chapters.Sort(CompareChapters);

            // The cover is a manifest item whose id contains "cover", matched case-sensitively,
            // and whose href ends in jpg, jpeg, png or gif, in any case. If several items match,
            // the last one wins.
            foreach (var childNode in manifest.ChildNodes)
            {
                var idAttr = childNode.Attributes.Where(a => a.Name.ToLower() == "id" && a.Value.Contains("cover")).FirstOrDefault();
                var hrefAttr = childNode.Attributes.Where(a => a.Name.ToLower() == "href" &&
                                                        (a.Value.ToLower().EndsWith("jpg") ||
                                                         a.Value.ToLower().EndsWith("jpeg") ||
                                                         a.Value.ToLower().EndsWith("png") ||
                                                         a.Value.ToLower().EndsWith("gif"))).FirstOrDefault();
                if (idAttr != null && hrefAttr != null)
                {
                    _coverFile = _oebps + hrefAttr.Value;
                }
            }

            // Renumbering after the sort makes Order run 0, 1, 2 and so on in reading order.
            // LoadTocFromStream matches NCX playOrder values, which count from 1, against these.
            for (int i = 0; i < chapters.Count; i++)
                chapters[i].Order = i;
        }

        /// <summary>
        /// Reads only the direct children of metadata. Names include the dc: prefix and are
        /// compared in lowercase, except dc:description, which must match exactly.
        /// </summary>
        private void ProcessMetadataNode(HtmlNode metadata)
        {
            if (metadata == null)
                return;
            var title = metadata.ChildNodes.Where(cn => cn.Name.ToLowerInvariant() == "dc:title").FirstOrDefault();
            if (title != null)
            {
                _newTitle = title.InnerText;
            }

            // All creators are joined with ", ", e.g. "A B" and "C" give "A B, C". The trailing
            // separator is cut off once at least two characters have been built.
            var creators = metadata.ChildNodes.Where(cn => cn.Name.ToLowerInvariant() == "dc:creator");
            foreach (var creator in creators)
            {
                _newAuthor = _newAuthor + creator.InnerText + ", ";
            }
            if (_newAuthor.Length >= 2)
                _newAuthor = _newAuthor.Substring(0, _newAuthor.Length - 2);

            var identifier = metadata.ChildNodes.Where(cn => cn.Name.ToLowerInvariant() == "dc:identifier").FirstOrDefault();
            if (identifier != null)
            {
                _newBookId = identifier.InnerText;
            }

            var desc = metadata.ChildNodes.Where(cn => cn.Name == "dc:description").FirstOrDefault();
            if (desc != null)
            {
                _newAnnotation = desc.InnerText;
            }
        }

        /// <summary>
        /// Reads one archive entry, looked up by exact name, into memory and decodes it as a
        /// bitmap. It returns null for an empty name or when the entry is missing or is a
        /// directory. The bytes are copied into a MemoryStream so that the bitmap's source outlives
        /// the archive, which is disposed on return.
        /// </summary>
        public ImageSource GetImage(string imageName)
        {
            using (var isoStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var fs = isoStorage.OpenFile(_fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (var zipFile = ZipFile.Read(fs))
                    {
                        if (!string.IsNullOrEmpty(imageName))
                        {
                            ZipEntry entry = zipFile.Entries.Where(e => e.FileName == imageName).FirstOrDefault();
                            if ((entry != null) && !entry.IsDirectory)
                            {
                                var stream = entry.OpenReader();
                                byte[] data = GetDataFromStream(stream);
                                var ms = new MemoryStream(data);
                                var bi = new BitmapImage();
                                bi.SetSource(ms);
                                return bi;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Both methods hand the shared paragraph list to helpers in the base class.
        /// </summary>
        public int GetTextLength(int index)
        {
            return base.GetTextLength(TextParagraphs, index);
        }

        public int FindParagraphByTextLength(int length)
        {
            return base.FindParagraphByTextLength(length, TextParagraphs);
        }

        /// <summary>
        /// Reads the stream to its end in 2048-byte chunks, keeping each chunk with its filled
        /// length, then copies them into one array of exactly the total size. For example, 5000
        /// bytes that arrive as 2048, 2048 and 904 give a 5000-byte result. The stream is not
        /// closed here.
        /// </summary>
        private static byte[] GetDataFromStream(Stream stream)
        {
            var data = new List<byte[]>();
            var len = new List<int>();
            long size = 0;
            while (true)
            {
                var tempData = new byte[2048];
                int tempLen = stream.Read(tempData, 0, 2048);
                if (tempLen <= 0)
                    break;
                data.Add(tempData);
                len.Add(tempLen);
                size += tempLen;
            }
            var result = new byte[size];
            long offset = 0;
            for (int i = 0; i < data.Count; i++)
            {
                for (int j = 0; j < len[i]; j++)
                {
                    result[offset + j] = data[i][j];
                }
                offset += len[i];
            }
            return result;
        }

        /// <summary>
        /// Reads container.xml with LINQ to XML and takes the first rootfile under rootfiles, both
        /// in the root's default namespace. It stores the full-path value in _opfPath and its first
        /// folder in _oebps. Any exception, including the one thrown for an empty document, is
        /// swallowed, and both fields keep their earlier values.
        /// </summary>
        private void GetOpfPath(Stream stream)
        {
            var settings = new XmlReaderSettings()
            {
                IgnoreWhitespace = true
            };
            using (XmlReader xmlReader = XmlReader.Create(stream, settings))
            {
                try
                {
                    XDocument document = XDocument.Load(xmlReader, LoadOptions.PreserveWhitespace);
                    if (document.Root == null)
                        throw new ArgumentException("Document's root is NULL (empty document passed)");
                    _fileNameSpace = document.Root.GetDefaultNamespace();
                    var element = document.Root.Element(_fileNameSpace + EpubRootElements);
                    if (element != null)
                    {
                        var subElement = element.Element(_fileNameSpace + EpubRootElement);
                        if (subElement != null)
                        {
                            var attribute = subElement.Attribute(FullPathAttribute);
                            if (attribute != null)
                            {
                                _opfPath = attribute.Value;
                            }
                            // A path with a single segment, such as "content.opf", gives no
                            // prefix, so chapter and image paths are used as written.
                            string[] opfPathParts = _opfPath.Split(new[] { @"/" }, StringSplitOptions.RemoveEmptyEntries);
                            _oebps = opfPathParts.Length > 1 ? opfPathParts[0] + "/" : string.Empty;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns a negative number, zero or a positive number when c1's Order is below, equal to
        /// or above c2's.
        /// </summary>
        private static int CompareChapters(IChapter c1, IChapter c2)
        {
            return c1.Order - c2.Order;
        }

        /// <summary>
        /// Splits the joined author string back apart at commas, and each name at spaces: the first
        /// word becomes the first name and the rest the last name. For example, "Jan van Dam" gives
        /// "Jan" and "van Dam " with a trailing space, which GetAuthorElements trims; "Cher" gives
        /// an empty last name. It then builds an FB2 title-info element and loads TitleInfo from
        /// it, ignoring any error.
        /// </summary>
        private void LoadTitleInfo()
        {
            _tempAuthors.Clear();
            string authors = _newAuthor;
            string[] authorNames = authors.Split(',');
            foreach (string author in authorNames)
            {
                string[] nameParts = author.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                if (nameParts.Length == 0)
                    continue;
                string firstPart = nameParts[0];
                string lastPart = string.Empty;
                if (nameParts.Length > 2)
                {
                    for (int i = 1; i < nameParts.Length; i++)
                    {
                        lastPart = lastPart + nameParts[i] + " ";
                    }
                }
                else
                    lastPart = nameParts.Length == 1 ? string.Empty : nameParts[1];
                _tempAuthors.Add(new TempAuthor
                {
                    FirstName = firstPart,
                    LastName = lastPart
                });
            }

            XNamespace ns = Fb2NameSpace;
            // Children are built in FB2 order: genre, authors, book-title, annotation, coverpage.
            // The author array is spread into separate children, and a null coverpage is skipped
            // by the XElement constructor. Building the coverpage also reads the archive and adds
            // the cover to Images.
            var descriptionElement = new XElement(ns + "Description", new XElement(TitleInfoElementName, new object[] { GetGenreElement(), GetAuthorElements(), GetBookTitleElement(), GetAnnotationElement(), GetCoverpageElement() }));
            // The outer element is in the FB2 namespace, but title-info is made with no namespace,
            // so it is found with the empty _fileFb2NameSpace.
            var titleInfoElement = descriptionElement.Element(_fileFb2NameSpace + TitleInfoElementName);
            if (titleInfoElement != null)
            {
                TitleInfo.Namespace = _fileFb2NameSpace;
                try
                {
                    TitleInfo.Load(titleInfoElement);
                }
                catch (Exception)
                {

                }
            }
        }

        private static XElement GetGenreElement()
        {
            return new XElement("genre", "Unknown");
        }

        private XElement GetBookTitleElement()
        {
            return new XElement("book-title", _newTitle);
        }

        private object[] GetAuthorElements()
        {
            // Each author also gets a new GUID as its id, so ids differ between loads of the same
            // book.
            return _tempAuthors.Select(ta =>
                new XElement("author",
                             new XElement("first-name", ta.FirstName),
                             new XElement("last-name", ta.LastName.TrimEnd()),
                             new XElement("id", Guid.NewGuid())
                ))
                .Cast<object>()
                .ToArray();
        }

        /// <summary>
        /// An annotation with one p is always produced; it is empty when no description was read.
        /// </summary>
        private XElement GetAnnotationElement()
        {
            if (!string.IsNullOrEmpty(_newAnnotation))
            {
                return new XElement(AnnotationElementName, new XElement("p", _newAnnotation));
            }
            return new XElement(AnnotationElementName, new XElement("p", string.Empty));
        }

        /// <summary>
        /// Reads the cover image, stores it in Images as an FB2 binary item, and returns a
        /// coverpage whose xlink href points to that id with a leading '#'. It returns null when no
        /// cover was found, when the entry is missing or is a directory, or when building or adding
        /// the binary item throws. A second call on the same instance meets the key already in
        /// Images, so it also returns null. The content type is always written as image/jpg,
        /// whatever the extension.
        /// </summary>
        private XElement GetCoverpageElement()
        {
            var id = string.Empty;
            using (var isoStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var fs = isoStorage.OpenFile(_fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (var zipFile = ZipFile.Read(fs))
                    {
                        if (!string.IsNullOrEmpty(_coverFile))
                        {
                            ZipEntry entry = zipFile.Entries.Where(e => e.FileName == _coverFile).FirstOrDefault();
                            if ((entry != null) && !entry.IsDirectory)
                            {
                                var stream = entry.OpenReader();
                                byte[] data = GetDataFromStream(stream);
                                try
                                {
                                    var binaryElement = new XElement(Fb2Const.Fb2DefaultNamespace + "binary");
                                    binaryElement.Add(new XAttribute("content-type", "image/jpg"));
                                    binaryElement.Add(new XAttribute("id", id));
                                    binaryElement.Value = Convert.ToBase64String(data);
                                    var bi = new BinaryItem();
                                    bi.Load(binaryElement);
                                    Images.Add(id, bi);
                                }
                                catch (Exception)
                                {
                                    return null;
                                }
                            }
                            else
                                return null;
                        }
                        else
                            return null;
                    }
                }
            }

            XNamespace ns = "http://www.w3.org/1999/xlink";
            var imageElement = new XElement("image", new XAttribute(ns + "href", string.Format("#{0}", id)));
            return new XElement("coverpage", imageElement);
        }

        /// <summary>
        /// Sets the namespace and uses the OPF identifier as the document ID; any error from the
        /// setter is ignored.
        /// </summary>
        private void LoadDocumentInfo()
        {
            DocumentInfo.Namespace = _fileFb2NameSpace;
            try
            {
                DocumentInfo.ID = _newBookId;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Works like GetImage but stores the entry as an FB2 binary item in Images, keyed by its
        /// archive path, such as a Picture entry's file name. Adding a name that is already present
        /// makes Dictionary.Add throw; the exception is caught, so the first stored copy is kept.
        /// </summary>
        public void AddImage(string imageName)
        {
            using (var isoStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var fs = isoStorage.OpenFile(_fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (var zipFile = ZipFile.Read(fs))
                    {
                        if (!string.IsNullOrEmpty(imageName))
                        {
                            ZipEntry entry = zipFile.Entries.Where(e => e.FileName == imageName).FirstOrDefault();
                            if ((entry != null) && !entry.IsDirectory)
                            {
                                var stream = entry.OpenReader();
                                byte[] data = GetDataFromStream(stream);
                                try
                                {
                                    var binaryElement = new XElement(Fb2Const.Fb2DefaultNamespace + "binary");
                                    binaryElement.Add(new XAttribute("content-type", "image/jpg"));
                                    binaryElement.Add(new XAttribute("id", imageName));
                                    binaryElement.Value = Convert.ToBase64String(data);
                                    var bi = new BinaryItem();
                                    bi.Load(binaryElement);
                                    Images.Add(imageName, bi);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
