/*
 * Starts the app through PhoneHost and polls every 50 ms, for up to 30 seconds, until the main
 * page's panorama holds at least four items. It then checks the page type, the type of each
 * panorama item and the type of the view shown inside each item's container. The host is always
 * told to quit, even when an assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using RaccoonReader.Screens;
using WindowsPhone;
using Xunit;

namespace RaccoonReader.Tests
{
    /// <summary>
    /// Job 1, the start: the app starts as the phone starts it and shows MainPage, whose panorama
    /// holds recent books, all books, authors and storages, each with its view, once the library
    /// has loaded.
    /// </summary>
    [Collection("Phone")]
    public class AppStartTests
    {
        [Fact]
        public void OpensMainPageWithFourPanoramaItems()
        {
            // TextWriter.Null discards whatever the host writes.
            var host = PhoneHost.Start(() => new App(), TextWriter.Null);
            try
            {
                Type page = null;
                Type[] items = null, views = null;
                var end = DateTime.UtcNow.AddSeconds(30);
                do
                {
                    Thread.Sleep(50);
                    // The UI is read only inside host.Invoke. The lambda copies types into the
                    // locals declared above, and the loop condition and the assertions then read
                    // those locals.
                    host.Invoke(() =>
                    {
                        // Until the frame shows a MainPage, every result stays null, so the loop
                        // keeps waiting.
                        var main = ((PhoneApplicationFrame)host.App.RootVisual).Content as MainPage;
                        var panorama = main == null ? null : (Panorama)main.FindName("Items");
                        page = main == null ? null : main.GetType();
                        items = panorama == null ? null : panorama.Items.Select(x => x.GetType()).ToArray();
                        // Each item's container is asked for its first visual child. That child is
                        // cast to ContentControl, and the type of its Content is the view chosen
                        // for that item.
                        views = items == null ? null : Enumerable.Range(0, items.Length)
                            .Select(i => ((ContentControl)VisualTreeChild(panorama.ItemContainerGenerator.ContainerFromIndex(i))).Content.GetType())
                            .ToArray();
                    });
                }
                while ((items == null || items.Length < 4) && DateTime.UtcNow < end);

                // If the 30 seconds run out first, these assertions fail on the nulls or on the
                // shorter array.
                Assert.Equal(typeof(MainPage), page);
                Assert.Equal(new[] { typeof(RecentBooksViewModel), typeof(AllBooksViewModel), typeof(AuthorsViewModel), typeof(StoragesViewModel) }, items);
                Assert.Equal(new[] { typeof(RecentBooksView), typeof(AllBooksView), typeof(AuthorsView), typeof(StoragesView) }, views);
            }
            finally
            {
                host.Execute("quit");
            }
        }

        /// <summary>
        /// Returns only the child at index 0, so the element must have at least one visual child.
        /// </summary>
        private static System.Windows.DependencyObject VisualTreeChild(System.Windows.DependencyObject element)
        {
            return System.Windows.Media.VisualTreeHelper.GetChild(element, 0);
        }
    }
}
