/*
 * One word of a text book: its text plus italic, centring, image and line-break flags.
 */
using Fb2Library;

namespace RaccoonReader{
    
    public class TextWord : IWord{
        #region Realization of IWord

        public string S { get; set; }

        public bool LineBreakAfter { get; set; }

        public bool Italic { get; set; }

        public bool IsImage { get; set; }

        public bool Center { get; set; }

        #endregion
    }
}
