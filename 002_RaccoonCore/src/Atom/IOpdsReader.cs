using System;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;

namespace RaccoonCore.Atom
{
    /// <summary>
    /// A catalogue reader as the catalogue screens use it: where the catalogue starts, how a feed
    /// is fetched and which of its entries are folders, books or the next page.
    /// </summary>
    public interface IOpdsReader
    {
        string Name { get; }

        string OpdsFileType { get; }

        string RootCatalog { get; }

        void Parse(string path, Action<Feed> processFeed, bool useCache);

        ObservableCollection<Entry> FilterEntries(Entry[] entries);

        bool GetIsEntryFolder(Entry selectedItem);

        Entry GetNextPageEntry(Feed feed);

        bool IsNextPageEntry(Entry entry);

        string GetOpdsBookDownloadPath(Entry entry);

        BitmapImage GetThumbnailImageFromEntry(Entry entry);
    }
}
