/*
 * A bindable item for a storage list: it holds an image, an item type, a display name and an open
 * label. Only StorageName and OpenString raise change notifications when set.
 */
using System.Windows.Media;
using Caliburn.Micro;

namespace RaccoonReader
{
    public class StoragesPageItem : PropertyChangedBase
    {
        private string _storageName;
        private string _openString;

        /// <summary>
        /// A plain auto-property that raises no change notification, so a bound view does not see
        /// later changes.
        /// </summary>
        public ImageSource ImageSource { get; set; }

        public MainItemType ItemType { get; set; }
        
        public string StorageName
        {
            get { return _storageName; }
            set
            {
                _storageName = value;
                // The lambda form of NotifyOfPropertyChange from Caliburn.Micro names the property
                // without a string literal.
                NotifyOfPropertyChange(() => StorageName);
            }
        }

        public string OpenString
        {
            get { return _openString; }
            set
            {
                _openString = value;
                NotifyOfPropertyChange(() => OpenString);
            }
        }

    }
}
