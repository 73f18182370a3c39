using System;
using System.Collections.Generic;
using System.Net;

namespace Fb2Library
{
    /// <summary>
    /// What the book formats share: the running character totals that run parallel to the
    /// paragraph list, the lookups on them, and the text clean-up used while loading.
    /// </summary>
    public abstract class BaseIFile
    {
        /// <summary>
        /// Control characters taken out of a word.
        /// </summary>
        private static readonly char[] ControlSymbols = { (char)0x0, (char)0x7, (char)0x8, (char)0xC, (char)0xA, (char)0xD, (char)0x9, (char)0xB };

        /// <summary>
        /// Entry i holds the number of text characters in paragraphs 0 to i.
        /// </summary>
        protected readonly List<int> MyTextSizes = new List<int>();

        /// <summary>
        /// The running total at index, with index held inside the list: below 0 gives the first
        /// total, past the end the last; an empty book gives 0.
        /// </summary>
        protected int GetTextLength(List<ITextParagraph> paragraphs, int index)
        {
            if (paragraphs.Count == 0)
                return 0;
            return MyTextSizes[Math.Max(Math.Min(index, paragraphs.Count - 1), 0)];
        }

        /// <summary>
        /// The paragraph whose running total equals length, or else the first one whose total
        /// passes it; past the end of the text, the last paragraph.
        /// </summary>
        protected int FindParagraphByTextLength(int length, List<ITextParagraph> paragraphs)
        {
            int low = 0;
            int high = paragraphs.Count - 1;
            while (low <= high)
            {
                int middle = (low + high) / 2;
                int value = MyTextSizes[middle];
                if (value > length)
                    high = middle - 1;
                else if (value < length)
                    low = middle + 1;
                else
                    return middle;
            }
            return Math.Min(low, paragraphs.Count - 1);
        }

        /// <summary>
        /// Replaces HTML/XML character entities (&amp;amp;, &amp;nbsp;, &amp;#1078; ...) with the
        /// characters they stand for.
        /// </summary>
        public string TranslateEntity(string text)
        {
            return WebUtility.HtmlDecode(text);
        }

        /// <summary>
        /// Removes every control character (tab, line breaks, form feed ...) from the text.
        /// </summary>
        protected static string RemoveControlSymbolsFromSingleWord(string wordText)
        {
            foreach (var controlSymbol in ControlSymbols)
                wordText = wordText.Replace(controlSymbol.ToString(), string.Empty);
            return wordText;
        }
    }
}
