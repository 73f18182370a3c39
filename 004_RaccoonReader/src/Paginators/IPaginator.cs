using System.Windows;
using Microsoft.Phone.Controls;
using RaccoonCore.ViewModels;

namespace RaccoonReader.Paginators
{
    /// <summary>
    /// Lays a book out into pages and keeps the reading place: the page provider of the
    /// BookViewer and the paginator of the reader screen. The font comes from the settings, so
    /// unlike IPageProvider there is no SetFont.
    /// </summary>
    public interface IPaginator
    {
        /// <summary>
        /// Chapter (paragraph index of its start) of the current page.
        /// </summary>
        int ChapterIndex { get; }

        /// <summary>
        /// Index of the current page within its chapter.
        /// </summary>
        int PageOffsetIndex { get; }

        /// <summary>
        /// Number of the current page in the whole book.
        /// </summary>
        int CurrentPageNumber { get; }

        /// <summary>
        /// Estimated number of pages in the whole book.
        /// </summary>
        int PagesCount { get; }

        void Initialize();

        void SetPageSize(Size size);

        void SetRealPageOrientation(PageOrientation realOrientation);

        FrameworkElement GetPage(int chapterIndex, int pageOffsetIndex);

        /// <summary>
        /// Returns the last page of the chapter only when it is already laid out.
        /// </summary>
        FrameworkElement QueryLastPage(int chapterIndex, out int pageOffsetIndex);

        /// <summary>
        /// Returns the last page of the chapter, laying the chapter out if necessary.
        /// </summary>
        FrameworkElement GetLastPage(int chapterIndex, out int pageOffsetIndex);

        int GetPreviousChapterIndex(int prevPageChapterIndex);

        int GetNextChapterIndex(int nextPageChapterIndex);

        void OnPageChanged(int chapterIndex, int pageOffsetIndex);

        void GoToChapter(BookContentItemViewModel bookContentItem);

        void GotoPage(int page);

        /// <summary>
        /// Stores the reading place of the book in the library.
        /// </summary>
        void StopPagination();
    }
}
