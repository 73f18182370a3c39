/*
 * Stores a book's reading position, last open time and chosen font, along with page entries that
 * start as one blank PageInfo.
 */
using System;
using System.Collections.Generic;

namespace RaccoonCore.Settings
{
    public class BookInfoSettings
    {
        #region Constructors: Public

        public BookInfoSettings()
        {
            Pages = new List<PageInfo> {new PageInfo()};
            LastOpenDateTime = DateTime.MinValue;
        }

        #endregion

        #region Properties: Public

        public int PageNumber { get; set; }
        public int ChapterIndex { get; set; }
        public DateTime LastOpenDateTime { get; set; }
        public string CurrentFontName { get; set; }
        public int CurrentFontSize { get; set; }
        public List<PageInfo> Pages { get; set; }

        #endregion

        #region Methods: Public
        /// <summary>
        /// Replaces Pages with a single blank PageInfo; PageNumber and ChapterIndex keep their
        /// values.
        /// </summary>
        public void ChangeFont(string font, int fontSize)
        {
            CurrentFontName = font;
            CurrentFontSize = fontSize;
            ClearPages();
        }

        private void ClearPages()
        {
            Pages = new List<PageInfo> { new PageInfo() };
        }

        /// <summary>
        /// Copies each value, but the clone and the original share one Pages list instance. Adding
        /// to either list shows in both until ChangeFont gives one of them a new list.
        /// </summary>
        public BookInfoSettings Clone()
        {
            return new BookInfoSettings
            {
                PageNumber = PageNumber,
                ChapterIndex = ChapterIndex,
                CurrentFontName = CurrentFontName,
                CurrentFontSize = CurrentFontSize,
                LastOpenDateTime = LastOpenDateTime,
                Pages = Pages
            };
        }

        #endregion
    }
}
