namespace Fb2Library
{
    /// <summary>
    /// One word of a chapter with its layout flags.
    /// </summary>
    public interface IWord
    {
        /// <summary>
        /// The word's text.
        /// </summary>
        string S { get; set; }

        bool LineBreakAfter { get; set; }

        bool Italic { get; set; }

        bool IsImage { get; set; }

        bool Center { get; set; }
    }
}
