/*
 * Static helpers that classify an Atom entry as a navigable catalog node; IsFolder and GetIsFolder
 * give the same answer as IsOpdsPath.
 */
using RaccoonCore.Infrastructure;
using RaccoonCore.Settings;

namespace RaccoonCore.Atom
{
    public abstract class OpdsReaderBase
    {
        /// <summary>
        /// Only the first link is examined: its type must contain "opds-catalog" in any letter
        /// case. An entry whose Links is null falls back to its title instead and counts when the
        /// title contains "next page".
        /// </summary>
        public static bool IsOpdsPath(Entry entry)
        {
            if (entry != null)
            {
                if (entry.Links != null)
                {
                    if (entry.Links.Length > 0 && !string.IsNullOrEmpty(entry.Links[0].Type) && entry.Links[0].Type.ToLower().Contains("opds-catalog"))
                    {
                        return true;
                    }
                    return false;
                }

                if (entry.Title.ToLower().Contains("next page"))
                {
                    return true;
                }

                return false;
            }

            return false;
        }

        public static bool IsFolder(Entry entry)
        {
            if (IsOpdsPath(entry))
            {
                return true;
            }

            return false;
        }

        protected static bool GetIsFolder(Entry selectedItem)
        {
            return IsFolder(selectedItem);
        }
    }
}
