/*
 * Chooses the data template for each item of a file or catalog list. Three item kinds are handled:
 * MetaData entries, SkyDriveItem entries and Atom Entry objects. For the first two, a directory
 * gets Folder and a file gets a template from the last three letters of its name. An Entry gets
 * Folder when OpdsReaderBase.IsFolder says so and Unknown otherwise. Any other item falls through
 * to the base selector. The five template properties are expected to be filled in from markup
 * before selection runs.
 */
using System.Windows;
using DropNet.Models;
using RaccoonCore.Atom;
using RaccoonCore.SLUtils;
using SkyDrive;

namespace RaccoonReader.SLUtils
{
    /// <summary>
    /// Each template property stays null until assigned, and a null template is returned as it is.
    /// </summary>
    public class FileTemplateSelector : DataTemplateSelector
    {
        public DataTemplate Folder
        {
            get;
            set;
        }

        public DataTemplate Fb2Zip
        {
            get;
            set;
        }

        public DataTemplate Fb2
        {
            get;
            set;
        }

        public DataTemplate Txt
        {
            get;
            set;
        }

        public DataTemplate Unknown
        {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // MetaData is checked first, so an item that also matched a later cast never reaches
            // it.
            var metaData = item as MetaData;
            if (metaData != null)
            {
                if (metaData.Is_Dir)
                    return Folder;
                else
                {
                    // The last three characters decide the template, e.g. "book.fb2.zip" gives
                    // "zip"; a name shorter than three characters is of no known type.
                    string fileExt = metaData.Name.Length < 3 ? string.Empty : metaData.Name.Substring(metaData.Name.Length - 3, 3).ToLower();
                    // The match ignores case, so "BOOK.TXT" gives Txt. Any ".zip" file, not only
                    // ".fb2.zip", gets Fb2Zip.
                    switch (fileExt)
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
            }

            var skyDriveItem = item as SkyDriveItem;
            if (skyDriveItem != null)
            {
                if (skyDriveItem.Is_Dir)
                    return Folder;
                else
                {
                    // SkyDrive names follow the same three-letter rule: "notes.txt" ends in "txt"
                    // and gets Txt, and a two-letter name gets Unknown.
                    string fileExt = skyDriveItem.Name.Length < 3 ? string.Empty : skyDriveItem.Name.Substring(skyDriveItem.Name.Length - 3, 3).ToLower();
                    switch (fileExt)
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
            }
            // Catalog entries never get a file-type template, so even a downloadable book shows as
            // Unknown.
            var entry = item as Entry;
            if (entry != null)
            {
                if (OpdsReaderBase.IsFolder(entry))
                {
                    return Folder;
                }
                return Unknown;
            }
            
            // Reached only when the item is none of the three handled kinds.
            return base.SelectTemplate(item, container);
        }
    }

    
}
