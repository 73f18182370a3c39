using System.Collections.Generic;
using Fb2Library;

namespace RaccoonReader{
    
    /// <summary>
    /// Chapter of a plain-text or FB2 book. Words starts as an empty list and is null only if a caller
    /// assigns null.
    /// </summary>
    public class TextChapter : IChapter    {
        #region Readonly & Static Fields

        private List<IWord> _words = new List<IWord>();

        #endregion

        #region Properties

        public string Title { get; set; }

        public int Order { get; set; }

        public List<IWord> Words { get { return _words; } set { _words = value; }}

        public bool Loaded { get; set; }
        public string ChapterName { get; set; }

        public string Id { get; set; }

        public int ParagraphIndex { get; set; }

        #endregion
    }
}
