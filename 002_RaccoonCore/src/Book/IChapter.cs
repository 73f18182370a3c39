using System.Collections.Generic;

namespace Fb2Library
{
    /// <summary>
    /// A chapter of a book: its title for the contents list, its place among the chapters, and
    /// the index of its first entry in the book's paragraph list.
    /// </summary>
    public interface IChapter
    {
        string Title { get; set; }

        int Order { get; set; }

        List<IWord> Words { get; set; }

        /// <summary>
        /// True once the chapter's text is in the book's paragraph list.
        /// </summary>
        bool Loaded { get; set; }

        int ParagraphIndex { get; set; }
    }
}
