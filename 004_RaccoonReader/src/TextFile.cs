/*
 * Presents a plain-text book through the FB2-based reader model. Callers fill TextParagraphs
 * first. Load then builds an FB2 title-info element from paragraph 2 (title) and paragraph 3
 * (author), plus an annotation made of the opening paragraphs, loads it into TitleInfo, and sets
 * DocumentInfo's ID from the file name. When those paragraphs are missing or lack the expected
 * labels, the title falls back to the file name and the author to "Unknown author".
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Xml.Linq;
using FB2Library;
using FB2Library.Elements;
using FB2Library.HeaderItems;
using Fb2Library;

namespace RaccoonReader
{
    public class TextFile : BaseIFile, IFile
    {
        private const string TitleInfoElementName = "title-info";        
        /// <summary>
        /// These are the paragraph positions read for the "Title: ..." and "Author: ..." lines;
        /// TitleIndex also sizes the annotation in GetAnnotationElement.
        /// </summary>
        private const int TitleIndex = 2;
        private const int AuthorIndex = 3;

        private readonly string _fileName;
        private readonly Dictionary<string, BinaryItem> _binaryObjects = new Dictionary<string, BinaryItem>();
        /// <summary>
        /// XNamespace.None matches the unqualified title-info element that LoadTitleInfo creates,
        /// so the lookup for that element succeeds.
        /// </summary>
        private readonly XNamespace _fileNameSpace = XNamespace.None;
        private readonly ItemTitleInfo _itemTitleInfo = new ItemTitleInfo();

        private ItemDocumentInfo _itemDocumentInfo = new ItemDocumentInfo();
        private readonly List<ITextParagraph> _textParagraphs = new List<ITextParagraph>();
        private List<string> _paragraphs;

        public TextFile(string fileName)
        {
            _fileName = fileName;
            Chapters = new List<IChapter>();
        }

        #region Realization of IFile

        public List<IChapter> Chapters { get; set; }

        ///<summary>Все параграфы</summary>
        public List<ITextParagraph> TextParagraphs { get { return _textParagraphs; } }
        ///<summary>Размеры шрифтов в паргафах</summary>
        public List<int> TextSizes { get { return MyTextSizes; } }

        ///<summary>Имя файла</summary>
        public string FileName { get { return _fileName; } }

        ///<summary>Информация о титуле</summary>
        public ItemTitleInfo TitleInfo { get { return _itemTitleInfo; } }
        ///<summary>Информация о публикации</summary>
        public ItemDocumentInfo DocumentInfo { get { return _itemDocumentInfo; } set { _itemDocumentInfo = value; } }

        public Dictionary<string, BinaryItem> Images { get { return _binaryObjects; } }
       

        public string Title { get {
            try
            {
                // Needs at least three paragraphs, with the third containing "Title". Any
                // exception, such as from a line with nothing after a colon, is swallowed and the
                // file name is returned.
                if (_textParagraphs.Count > TitleIndex && !string.IsNullOrEmpty(_textParagraphs[TitleIndex].Data) &&
                _textParagraphs[TitleIndex].Data.Contains("Title"))
                {
                    return ReturnInfo(TitleIndex);
                }
            }
            catch (Exception)
            {
            }
            return _fileName; } }

        private string ReturnInfo(int index)
        {
            // Empty pieces are dropped and the second piece is returned untrimmed, so "Title: War"
            // gives " War". A line with no second piece throws IndexOutOfRangeException, which
            // both callers catch.
            var res = _textParagraphs[index].Data.Split(new[] {":"}, StringSplitOptions.RemoveEmptyEntries);
            return res[1];
        }

        public string Author { get {
            try
            {
                if (_textParagraphs.Count > AuthorIndex && !string.IsNullOrEmpty(_textParagraphs[AuthorIndex].Data) &&
                _textParagraphs[AuthorIndex].Data.Contains("Author"))
                {
                    return ReturnInfo(AuthorIndex);
                }
            }
            catch (Exception)
            {
            }
            return "Unknown author"; 
        } }

        ///<summary>Главное тело книги</summary>
        public BodyItem MainBody { get { return null; } }


        /// <summary>
        /// Returns a new instance holding only the file name; paragraphs, chapters and loaded title
        /// or document info are not carried over.
        /// </summary>
        public IFile Clone()
        {
            return new TextFile(_fileName);
        }

        public void LoadChapter(IChapter chapter)
        {
        }

        public ImageSource GetImage(string imageName)
        {
            return null;
        }

        /// <summary>
        /// Both methods delegate to inherited helpers, passing this file's paragraph list.
        /// </summary>
        public int GetTextLength(int index) { return GetTextLength(TextParagraphs, index); }

        public int FindParagraphByTextLength(int length) { return FindParagraphByTextLength(length, TextParagraphs); }

        public List<string> Paragraphs
        {
            get { return _paragraphs; }
        }

        #endregion

        #region Loaders

        /// <summary>
        /// Reads the paragraphs, so they must be filled first. Called before that, the title info
        /// gets the file name as title and an unknown author.
        /// </summary>
        public void Load(bool loadHeadersOnly)
        {
            LoadTitleInfo();
            LoadDocumentInfo();
        }

        private void LoadDocumentInfo()
        {
            DocumentInfo.Namespace = _fileNameSpace;
            try
            {
                // If computing the ID throws, the exception is swallowed and the ID keeps its
                // previous value.
                DocumentInfo.ID = MD5Core.GetDeterministicGuid(FileName).ToString();
            }catch(Exception)
            {
            }
        }


        private void LoadTitleInfo()
        {
            var author = Author;
            // "A B C" gives first name "A" and last name "B C". "A B" gives last name "B". A
            // single word leaves the last name empty, and only spaces leave both empty.
            var parts = author.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            var firstName = parts.Length > 0 ? parts[0] : string.Empty;
            // With more than two words, each later word is appended with a trailing space that is
            // trimmed when the element is built. The fallback "Unknown author" becomes first name
            // "Unknown" and last name "author".
            var lastName = string.Empty;
            if (parts.Length > 2)
            {
                for (var i = 1; i < parts.Length; i++)
                {
                    lastName += parts[i] + " ";
                }
            }else if (parts.Length > 1)
            {
                lastName = parts[1];
            }
            XNamespace ns = "http://www.gribuser.ru/xml/fictionbook/2.0";
            // Only the wrapper uses the FictionBook namespace; its children are unqualified, which
            // is why the title-info lookup below uses the empty namespace. A fresh random GUID
            // becomes the author id on every load.
            var titleInfo = new XElement(ns + "Description", new XElement(TitleInfoElementName,
                    new XElement("genre", "Unknown"),
                    new XElement("author", new XElement("first-name", firstName), new XElement("last-name", lastName.TrimEnd()), new XElement("id", Guid.NewGuid())),
                    new XElement("book-title", Title), 
                        GetAnnotationElement(),
                        new XElement("coverpage")));
            var titleElement = titleInfo.Element(_fileNameSpace + TitleInfoElementName);
            if (titleElement != null)
            {
                TitleInfo.Namespace = _fileNameSpace;
                try{
                    // Any exception from parsing is swallowed, so Load does not fail here.
                    TitleInfo.Load(titleElement);
                }catch(Exception)
                {
                }
            }
        }

        private XElement GetAnnotationElement()
        {
            var annotationParagraphs = new List<XElement>();
            // TitleIndex * 3 + 1 is 7. With eight or more paragraphs, the first seven (indices 0
            // to 6) become annotation paragraphs; otherwise the annotation holds one empty
            // paragraph.
            if (_textParagraphs.Count > TitleIndex * 3 + 1)
            {
                for (var i = 0; i < TitleIndex * 3 + 1; i++)
            {
                var p = new XElement("p", _textParagraphs[i].Data);
                annotationParagraphs.Add(p);
            }
                return new XElement("annotation", annotationParagraphs);
            }else
            {
                return new XElement("annotation", new XElement("p", ""));
            }
        }

        #endregion
    }
}
