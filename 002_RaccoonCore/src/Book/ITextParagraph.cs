namespace Fb2Library
{
    /// <summary>
    /// One entry of a book's flat paragraph list: text, a paragraph break, a picture or a section
    /// break (ParagraphKind), with its style.
    /// </summary>
    public interface ITextParagraph
    {
        byte Kind { get; }

        /// <summary>
        /// The text, or the image name of a picture.
        /// </summary>
        string Data { get; }

        /// <summary>
        /// The number of characters in Data.
        /// </summary>
        int Length { get; }

        bool Italic { get; set; }

        bool Bold { get; set; }
    }
}
