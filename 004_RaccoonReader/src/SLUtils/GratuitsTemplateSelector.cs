/*
 * Chooses the display template for each browsed item, whether it is Dropbox metadata, a SkyDrive
 * item or an OPDS Atom entry. A folder of either storage type gets Folder. A file is classed by
 * the last three characters of its name, lowercased. An Entry only gets Folder or Unknown, decided
 * by OpdsReaderBase.IsFolder. Any other item goes to the base selector.
 */
using System.Windows;
using DropNet.Models;
using RaccoonCore.Atom;
using RaccoonCore.SLUtils;
using SkyDrive;

namespace RaccoonReader.SLUtils
{
    public class GratuitsTemplateSelector : DataTemplateSelector
    {
        public DataTemplate Folder { get; set; }
        public DataTemplate Fb2Zip { get; set; }
        public DataTemplate Fb2 { get; set; }
        public DataTemplate Txt { get; set; }
        public DataTemplate Unknown { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var metaData = item as MetaData;
            if (metaData != null)
            {
                if (metaData.Is_Dir)
                {
                    return Folder;
                }

                // The test takes the last three characters, not the text after a dot. "Book.FB2"
                // gives "fb2" and so Fb2, "notatxt" gives Txt, and a name like "ab" gives an empty
                // string and falls to Unknown.
                string dataType = metaData.Name.Length >= 3
                    ? metaData.Name.Substring(metaData.Name.Length - 3, 3).ToLower()
                    : string.Empty;
                switch (dataType)
                {
                    // Every name ending in "zip" gets the Fb2Zip template, whatever the archive
                    // holds.
                    case "zip":
                        return Fb2Zip;
                    case "fb2":
                        return Fb2;
                    case "txt":
                        return Txt;
                    default:
                        return Unknown;
                }
            }

            var skydriveItem = item as SkyDriveItem;
            if (skydriveItem != null)
            {
                if (skydriveItem.Is_Dir)
                {
                    return Folder;
                }

                // This is the same classification as for Dropbox metadata, so a change to one
                // block usually belongs in both.
                string dataType = skydriveItem.Name.Length >= 3
                    ? skydriveItem.Name.Substring(skydriveItem.Name.Length - 3, 3).ToLower()
                    : string.Empty;
                switch (dataType)
                {
                    case "zip":
                        return Fb2Zip;
                    case "fb2":
                        return Fb2;
                    case "txt":
                        return Txt;
                    default:
                        return Unknown;
                }
            }

             // Entries are tested last and never get a file-type template; a non-folder entry is
             // always Unknown.
             var gratuitsEntry = item as Entry;
            if (gratuitsEntry != null)
            {
                return OpdsReaderBase.IsFolder(gratuitsEntry) ? 
                    Folder 
                    : Unknown;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
