/*
 * Flattens a parsed FB2 book into three lists on the file source during construction: a flat
 * paragraph list, a parallel list of running character totals and a chapter list. The constructor
 * hands the main body to PreprocessFb2File. That method clears paragraphs and sizes, emits the
 * cover, body title and epigraphs, then walks the sections recursively. Content items are sent by
 * exact runtime type to the poem, stanza, cite or plain-text handlers. Every handler that adds a
 * paragraph also adds one size entry, so TextSizes[i] is the total text length up to and including
 * paragraph i. The finished file source is then handed to the book service.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using FB2Library;
using FB2Library.Elements;
using FB2Library.Elements.Poem;
using Fb2Library;
using RaccoonReader.Services;
using RaccoonCore.Settings;

namespace RaccoonReader.Paginators
{
    public class Fb2Paginator : BasePaginator
    {
        /// <summary>
        /// Same object as the constructor's fileSource, cast to Fb2File so its paragraph, size and
        /// chapter lists can be written directly.
        /// </summary>
        private readonly Fb2File _fileSource;

        public Fb2Paginator(IFile fileSource, IAppSettings appSettings)
			: base(fileSource, appSettings)
		{
            // Throws InvalidCastException when given any IFile that is not an Fb2File.
            _fileSource = (Fb2File)fileSource;
            
            PreprocessFb2File(fileSource.MainBody);
		}

        protected void PreprocessFb2File(BodyItem mainBody)
        {
            // With no main body nothing is cleared or rebuilt and the book service is not updated,
            // so earlier paragraphs stay as they were.
            if (mainBody == null) return;
            // Only paragraphs and sizes are reset here; Chapters is not cleared, so
            // ProcessBookTitle appends its Order 0 chapter to whatever the list already holds.
            _fileSource.TextParagraphs.Clear();
            _fileSource.TextSizes.Clear();
            ProcessBookTitle(mainBody);
            ProcessBookSections(mainBody.Sections);

            // The service receives the file source only after the paragraph, size and chapter
            // lists have been built.
            var bookService = IoC.Get<IBookService>();
            if (bookService != null)
            {
                bookService.FileSource = _fileSource;
            }
        }

        /// <summary>
        /// For each top-level section the order is: title (registered as a new chapter), epigraphs,
        /// all subsections, then the section's own content, followed by at most one section break.
        /// </summary>
        private void ProcessBookSections(IEnumerable<SectionItem> sections)
        {
            foreach (var section in sections)
            {
                if (section.Title != null && section.Title.TitleData != null)
                {
                    var chapter = new TextChapter();
                    ProcessTitleData(section.Title.TitleData, chapter);
                }
                var epigraphs = section.Epigraphs;
                ProcessEpigraphs(epigraphs);

                var subsections = section.SubSections;
                ProcessSubsections(subsections);
                
                ProcessSectionContent(section.Content);

                // Built before the check but added only if something precedes it and the last
                // paragraph is not already a section break, so sections that end together yield
                // one break instead of several.
                var paragraph = new TextParagraph(ParagraphKind.SectionBreak, _fileSource.TextParagraphs.Count, string.Empty);
                if (_fileSource.TextParagraphs.LastOrDefault() != null && _fileSource.TextParagraphs.Last().Kind != ParagraphKind.SectionBreak)
                {
                    _fileSource.TextParagraphs.Add(paragraph);
                    // A section break adds no text, so it repeats the previous running total; 0 is
                    // the fallback when no size exists yet.
                    var size = _fileSource.TextSizes.Any() ? _fileSource.TextSizes.Last() : 0;
                    _fileSource.TextSizes.Add(size);
                }
            }
        }

        /// <summary>
        /// Delegates directly; SectionItem entries inside content are skipped there, because
        /// subsections arrive through SubSections.
        /// </summary>
        private void ProcessSectionContent(IEnumerable<IFb2TextItem> content)
        {
            ProcessContentItem(content);
        }

        /// <summary>
        /// Emits each epigraph's lines as italic paragraphs, followed by its authors. Poems and
        /// cites inside an epigraph go to their own handlers, matched by exact type, so a subclass
        /// falls to the plain-text path.
        /// </summary>
        private void ProcessEpigraphs(IEnumerable<EpigraphItem> epigraphs)
        {
            foreach (var epigraph in epigraphs)
            {
                foreach (var epigraphItem in epigraph.EpigraphData)
                {
                    if (epigraphItem.GetType() == typeof (PoemItem))
                    {
                        ProcessPoemItem((PoemItem) epigraphItem);
                        continue;
                    }
                    if (epigraphItem.GetType() == typeof (CiteItem))
                    {
                        ProcessCiteItem((CiteItem) epigraphItem);
                        continue;
                    }
                    _fileSource.TextParagraphs.Add(new TextParagraph(ParagraphKind.Text, _fileSource.TextParagraphs.Count, epigraphItem.ToString()){Italic = true});

                    // Running total is the previous total plus this line's length, or just the
                    // length when no entry exists yet. E.g. a total of 120 and a 30-character line
                    // give 150, and the break after it also records 150.
                    int lastSize;
                    if (_fileSource.TextSizes.Count == 0)
                    {
                        lastSize = epigraphItem.ToString().Length; 
                    }
                    else
                    {
                        lastSize = _fileSource.TextSizes[_fileSource.TextSizes.Count - 1];
                        lastSize += epigraphItem.ToString().Length;    
                    }
                    _fileSource.TextSizes.Add(lastSize);

                    var paragraph = new TextParagraph(ParagraphKind.ParagraphBreak, _fileSource.TextParagraphs.Count, string.Empty);
                    _fileSource.TextParagraphs.Add(paragraph);
                    _fileSource.TextSizes.Add(lastSize);
                }

                foreach (var textAuthor in epigraph.TextAuthors)
                {
                    _fileSource.TextParagraphs.Add(new TextParagraph(ParagraphKind.Text, _fileSource.TextParagraphs.Count, textAuthor.ToString()) { Italic = true });

                    int lastSize;
                    if (_fileSource.TextSizes.Count == 0)
                    {
                        lastSize = textAuthor.ToString().Length;
                    }
                    else
                    {
                        lastSize = _fileSource.TextSizes[_fileSource.TextSizes.Count - 1];
                        lastSize += textAuthor.ToString().Length;
                    }
                    _fileSource.TextSizes.Add(lastSize);

                    var paragraph = new TextParagraph(ParagraphKind.ParagraphBreak, _fileSource.TextParagraphs.Count, string.Empty);
                    _fileSource.TextParagraphs.Add(paragraph);
                    _fileSource.TextSizes.Add(lastSize);
                }
            }
        }

        /// <summary>
        /// Recurses into deeper subsections before this subsection's own title, epigraphs and
        /// content, so the nested sections' paragraphs come first in the output.
        /// </summary>
        private void ProcessSubsections(IEnumerable<SectionItem> subsections)
        {
            foreach (var section in subsections)
            {
                if (section.SubSections.Count>0)
                {
                    ProcessSubsections(section.SubSections);
                }
                if (section.Title != null && section.Title.TitleData != null)
                {
                    var chapter = new TextChapter();
                    ProcessTitleData(section.Title.TitleData, chapter);
                }
                if (section.Epigraphs != null) 
                    ProcessEpigraphs(section.Epigraphs);
                
                if(section.Content != null)
                    ProcessContentItem(section.Content);
                var textParagraphs = _fileSource.TextParagraphs;
                var lastIndex = textParagraphs.Count;

                var paragraph = new TextParagraph(ParagraphKind.SectionBreak, lastIndex, string.Empty);
                if (_fileSource.TextParagraphs.LastOrDefault() != null && _fileSource.TextParagraphs.Last().Kind != ParagraphKind.SectionBreak)
                {
                    _fileSource.TextParagraphs.Add(paragraph);
                    // Last() cannot meet an empty list here: the check above requires a paragraph,
                    // and sizes grow in step with paragraphs.
                    var size = _fileSource.TextSizes.Last();
                    _fileSource.TextSizes.Add(size);
                }
            }
        }

        /// <summary>
        /// Nested sections are skipped, and cites, poems and stanzas go to their handlers. Images
        /// become picture paragraphs and everything else becomes a text paragraph, each followed by
        /// a paragraph break.
        /// </summary>
        private void ProcessContentItem(IEnumerable<IFb2TextItem> contentItems)
        {
            foreach (var contentItem in contentItems)
            {
                if (contentItem.GetType() == typeof (SectionItem))
                {
                    continue;
                }
                if (contentItem.GetType() == typeof (CiteItem))
                {
                    ProcessCiteItem(contentItem as CiteItem);
                    continue;
                }
                if (contentItem.GetType() == typeof (PoemItem))
                {
                    ProcessPoemItem(contentItem as PoemItem);
                    continue;
                }
                if (contentItem.GetType() == typeof (StanzaItem))
                {
                    ProcessStanzaItem(contentItem as StanzaItem);
                    continue;
                }
                // Only the first run of a paragraph decides italics for the whole paragraph; see
                // GetTextStyles.
                var textStyle = GetTextStyles(contentItem);

                if (contentItem.GetType() == typeof (ImageItem))
                {
                    // The paragraph text holds the image reference from HRef, not readable text.
                    _fileSource.TextParagraphs.Add(new TextParagraph(ParagraphKind.Picture, _fileSource.TextParagraphs.Count, ((ImageItem) contentItem).HRef));

                    // Images contribute no characters, so both the picture and its break repeat
                    // the current total, or 0 if nothing precedes them.
                    var lastSize = _fileSource.TextSizes.Count == 0 ? 0 : _fileSource.TextSizes[_fileSource.TextSizes.Count - 1];
                    _fileSource.TextSizes.Add(lastSize);

                    var paragraph = new TextParagraph(ParagraphKind.ParagraphBreak, _fileSource.TextParagraphs.Count, string.Empty);
                    _fileSource.TextParagraphs.Add(paragraph);
                    _fileSource.TextSizes.Add(lastSize);
                }
                else
                {
                    _fileSource.TextParagraphs.Add(new TextParagraph(ParagraphKind.Text, _fileSource.TextParagraphs.Count, contentItem.ToString()){Italic = textStyle == TextStyles.Italic});

                    int lastSize;
                    if (_fileSource.TextSizes.Count == 0)
                    {
                        lastSize = contentItem.ToString().Length;
                    }
                    else
                    {
                        lastSize = _fileSource.TextSizes[_fileSource.TextSizes.Count - 1];
                        lastSize += contentItem.ToString().Length;
                    }
                    _fileSource.TextSizes.Add(lastSize);

                    var paragraph = new TextParagraph(ParagraphKind.ParagraphBreak, _fileSource.TextParagraphs.Count, string.Empty);
                    _fileSource.TextParagraphs.Add(paragraph);
                    _fileSource.TextSizes.Add(lastSize);
                }
            }
        }

        /// <summary>
        /// Stanza titles are emitted as bold paragraphs but passed no chapter, so they never enter
        /// the chapter list; each line becomes its own paragraph plus break.
        /// </summary>
        private void ProcessStanzaItem(StanzaItem stanzaItem)
        {
            if (stanzaItem.Title != null && stanzaItem.Title.TitleData != null)
            {
                ProcessTitleData(stanzaItem.Title.TitleData, null);
            }
            foreach (var line in stanzaItem.Lines)
            {
                var textStyle = GetTextStyles(line);

                _fileSource.TextParagraphs.Add(new TextParagraph(ParagraphKind.Text, _fileSource.TextParagraphs.Count, line.ToString()){Italic = textStyle == TextStyles.Italic});
                int lastSize;
                if (_fileSource.TextSizes.Count == 0)
                {
                    lastSize = line.ToString().Length;
                }
                else
                {
                    lastSize = _fileSource.TextSizes[_fileSource.TextSizes.Count - 1];
                    lastSize += line.ToString().Length;
                }
                _fileSource.TextSizes.Add(lastSize);

                var paragraph = new TextParagraph(ParagraphKind.ParagraphBreak, _fileSource.TextParagraphs.Count, string.Empty);
                _fileSource.TextParagraphs.Add(paragraph);
                _fileSource.TextSizes.Add(lastSize);
            }
        }

        /// <summary>
        /// Title without a chapter, then epigraphs, then content; stanzas in the content reach
        /// ProcessStanzaItem through ProcessContentItem.
        /// </summary>
        private void ProcessPoemItem(PoemItem poemItem)
        {
            if (poemItem.Title != null && poemItem.Title.TitleData != null)
            {
                ProcessTitleData(poemItem.Title.TitleData, null);
            }
            ProcessEpigraphs(poemItem.Epigraphs);
            ProcessContentItem(poemItem.Content);
        }

        /// <summary>
        /// Cite body first, then each author as an italic paragraph with its break.
        /// </summary>
        private void ProcessCiteItem(CiteItem citeItem)
        {
            ProcessContentItem(citeItem.CiteData);
            foreach (var textAuthor in citeItem.TextAuthors)
            {
                _fileSource.TextParagraphs.Add(new TextParagraph(ParagraphKind.Text, _fileSource.TextParagraphs.Count, textAuthor.ToString()) { Italic = true });

                int lastSize;
                if (_fileSource.TextSizes.Count == 0)
                {
                    lastSize = textAuthor.ToString().Length;
                }
                else
                {
                    lastSize = _fileSource.TextSizes[_fileSource.TextSizes.Count - 1];
                    lastSize += textAuthor.ToString().Length;
                }
                _fileSource.TextSizes.Add(lastSize);
                var paragraph = new TextParagraph(ParagraphKind.ParagraphBreak, _fileSource.TextParagraphs.Count, string.Empty);
                _fileSource.TextParagraphs.Add(paragraph);
                _fileSource.TextSizes.Add(lastSize);
            }
        }

        /// <summary>
        /// Adds the Order 0 chapter for the main body, then emits the cover picture, the body title
        /// and the body epigraphs before any section.
        /// </summary>
        private void ProcessBookTitle(BodyItem mainBody)
        {
            var mainBodyChapter = new TextChapter() { Order = 0, Loaded = true };
            _fileSource.Chapters.Add(mainBodyChapter);

            // Only the first coverpage image is used; the title info is read through the base
            // class's FileSource.
            if (FileSource.TitleInfo.Cover != null && FileSource.TitleInfo.Cover.CoverpageImages.Count != 0)
            {
                var imageSource = FileSource.TitleInfo.Cover.CoverpageImages[0].HRef;
                // Removes the first character when the reference contains '#', e.g. "#cover.jpg"
                // becomes "cover.jpg".
                if (imageSource.Contains("#"))
                    imageSource = imageSource.Substring(1, imageSource.Length - 1);
                _fileSource.TextParagraphs.Add(new TextParagraph(ParagraphKind.Picture, _fileSource.TextParagraphs.Count, imageSource));

                var lastSize = _fileSource.TextSizes.Count == 0 ? 0 : _fileSource.TextSizes[_fileSource.TextSizes.Count - 1];
                _fileSource.TextSizes.Add(lastSize);

                var paragraph = new TextParagraph(ParagraphKind.ParagraphBreak, _fileSource.TextParagraphs.Count, string.Empty);
                _fileSource.TextParagraphs.Add(paragraph);
                _fileSource.TextSizes.Add(lastSize);
            }

            if (mainBody.Title != null && mainBody.Title.TitleData != null)
            {
                var titleData = mainBody.Title.TitleData;
                ProcessTitleData(titleData, null);
            }
            
            ProcessEpigraphs(mainBody.Epigraphs);
        }

        /// <summary>
        /// Emits each title item as a bold paragraph, italic when its first run is italic. A given
        /// chapter is updated for every item, so the last item's text becomes its title. Its
        /// ParagraphIndex is the paragraph count right after the title paragraph is added, which is
        /// the index of the break that follows. E.g. a title paragraph at index 10 gives
        /// ParagraphIndex 11.
        /// </summary>
        private void ProcessTitleData(IEnumerable<IFb2TextItem> titleData, IChapter chapter)
        {
            foreach (var titleItem in titleData)
            {
                var textStyle = GetTextStyles(titleItem);
                var textStyleItalic = textStyle == TextStyles.Italic;
                _fileSource.TextParagraphs.Add(new TextParagraph(ParagraphKind.Text, _fileSource.TextParagraphs.Count, titleItem.ToString()){Italic = textStyleItalic, Bold = true});
                if (chapter != null)
                {
                    chapter.Title = titleItem.ToString();
                    chapter.ParagraphIndex = _fileSource.TextParagraphs.Count;
                    // For a multi-line title the same chapter object is already in the list with
                    // its index just updated, so this lookup finds it and it is not added twice.
                    var addedChapterExist = _fileSource.Chapters.FirstOrDefault(ch => ch.ParagraphIndex == chapter.ParagraphIndex);
                    if (addedChapterExist == null)
                    {
                        _fileSource.Chapters.Add(chapter);
                    }
                    // Renumbers every chapter to its list position, keeping Order continuous from
                    // the main body chapter at 0.
                    for (var chapterOrder = 0; chapterOrder < _fileSource.Chapters.Count; chapterOrder++)
                    {
                        _fileSource.Chapters[chapterOrder].Order = chapterOrder;
                    }
                }
                int lastSize;
                if (_fileSource.TextSizes.Count == 0)
                {
                    lastSize = titleItem.ToString().Length;
                }
                else
                {
                    lastSize = _fileSource.TextSizes[_fileSource.TextSizes.Count - 1];
                    lastSize += titleItem.ToString().Length;
                }
                _fileSource.TextSizes.Add(lastSize);
                
                var paragraph = new TextParagraph(ParagraphKind.ParagraphBreak, _fileSource.TextParagraphs.Count, string.Empty);
                _fileSource.TextParagraphs.Add(paragraph);
                _fileSource.TextSizes.Add(lastSize);
            }
        }

        /// <summary>
        /// Returns the style of a ParagraphItem's first run when that run is SimpleText. Any other
        /// item, an empty paragraph or a first run of another type yields None.
        /// </summary>
        private static TextStyles GetTextStyles(IFb2TextItem contentItem)
        {
            var beingStyled = TextStyles.None;
            var paragraph = contentItem as ParagraphItem;
            if (paragraph != null && paragraph.ParagraphData.Any())
            {
                var simpleText = paragraph.ParagraphData[0] as SimpleText;
                if (simpleText != null)
                    beingStyled = simpleText.Style;
            }
            return beingStyled;
        }
    }
}
