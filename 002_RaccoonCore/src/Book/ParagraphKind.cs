namespace Fb2Library
{
    /// <summary>
    /// The kinds of entry in a book's flat paragraph list (ITextParagraph.Kind).
    /// </summary>
    public static class ParagraphKind
    {
        /// <summary>
        /// A paragraph of text.
        /// </summary>
        public const byte Text = 0;

        /// <summary>
        /// The empty entry that follows every paragraph and picture.
        /// </summary>
        public const byte ParagraphBreak = 1;

        /// <summary>
        /// A picture; the entry's Data is the image name.
        /// </summary>
        public const byte Picture = 2;

        /// <summary>
        /// The empty entry that ends a chapter or section.
        /// </summary>
        public const byte SectionBreak = 3;
    }
}
