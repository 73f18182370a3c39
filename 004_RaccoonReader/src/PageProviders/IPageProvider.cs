/*
 * Declares a page source for the reader: page size and font settings, pages fetched by chapter and
 * page index, and last-page lookups that also return the page index through an out parameter.
 */
using System.Windows;
using System.Windows.Media;

namespace RaccoonReader.PageProviders
{
    public interface IPageProvider
    {
        void SetPageSize(Size size);
        void SetFont(FontFamily fontFamily, double fontSize);
        FrameworkElement GetPage(int chapterIndex, int pageIndex);
        FrameworkElement QueryLastPage(int chapterIndex, out int pageIndex);
        FrameworkElement GetLastPage(int chapterIndex, out int pageIndex);
    }
}
