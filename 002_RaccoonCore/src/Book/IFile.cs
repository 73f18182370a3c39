using System.Collections.Generic;
using System.Windows.Media;
using FB2Library.Elements;
using FB2Library.HeaderItems;

namespace Fb2Library
{
    /// <summary>
    /// A loaded book of any format: its header as FB2 title and document info, its chapters, and
    /// its text as one flat list of entries with a parallel list of running character totals.
    /// </summary>
    public interface IFile
    {
        string FileName { get; }

        ItemTitleInfo TitleInfo { get; }

        ItemDocumentInfo DocumentInfo { get; set; }

        List<ITextParagraph> TextParagraphs { get; }

        /// <summary>
        /// TextSizes[i] is the number of text characters in entries 0 to i.
        /// </summary>
        List<int> TextSizes { get; }

        List<IChapter> Chapters { get; set; }

        Dictionary<string, BinaryItem> Images { get; }

        BodyItem MainBody { get; }

        /// <summary>
        /// A new, unloaded book for the same file.
        /// </summary>
        IFile Clone();

        void LoadChapter(IChapter chapter);

        ImageSource GetImage(string imageName);

        /// <summary>
        /// The number of text characters in entries 0 to index.
        /// </summary>
        int GetTextLength(int index);

        /// <summary>
        /// The entry at which the running character total reaches length.
        /// </summary>
        int FindParagraphByTextLength(int length);
    }
}
