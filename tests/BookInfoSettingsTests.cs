using System.Collections.Generic;
using RaccoonCore.Settings;
using Xunit;

namespace RaccoonReader.Tests
{
    /// <summary>
    /// Job 26, per-book reading state: saved pages hold only for the font they were laid out in.
    /// </summary>
    public class BookInfoSettingsTests
    {
        [Fact]
        public void FontChangeResetsSavedPagesButNotTheStoredOriginal()
        {
            var saved = new BookInfoSettings { CurrentFontName = "Georgia", CurrentFontSize = 24, PageNumber = 2 };
            saved.Pages.Add(new PageInfo { ChapterIndex = 0, PageOffsetIndex = 1, ParagraphIndex = 10 });
            saved.Pages.Add(new PageInfo { ChapterIndex = 0, PageOffsetIndex = 2, ParagraphIndex = 20 });

            // The reader works on a clone and changes its font, as BasePaginator.Initialize does.
            var working = saved.Clone();
            working.ChangeFont("Arial", 28);

            Assert.Equal(new List<PageInfo> { new PageInfo() }, working.Pages);
            Assert.Equal("Arial", working.CurrentFontName);
            Assert.Equal(28, working.CurrentFontSize);
            Assert.Equal(3, saved.Pages.Count);
            Assert.Equal(2, working.PageNumber);
        }

        [Fact]
        public void PagesAreTheSameWhenTheyStartAtTheSamePlace()
        {
            var pages = new List<PageInfo> { new PageInfo { ChapterIndex = 1, PageOffsetIndex = 3, ParagraphIndex = 7, WordIndex = 4 } };

            // The paginator adds a laid-out page only when Pages does not already contain it.
            Assert.Contains(new PageInfo { ChapterIndex = 1, PageOffsetIndex = 3, ParagraphIndex = 7, WordIndex = 4, IsLastPageInChapter = true }, pages);
            Assert.DoesNotContain(new PageInfo { ChapterIndex = 1, PageOffsetIndex = 3, ParagraphIndex = 7, WordIndex = 5 }, pages);
        }
    }
}
