/*
 * Keeps the reader's preferences in fields and mirrors changes into the application's
 * IsolatedStorageSettings dictionary. The constructor loads every setting through ArrangeSettings.
 * Stored values go straight into backing fields, so loading does not write them back. For most
 * missing keys, a default is written back, either directly or through the public setter. A few
 * defaults, such as the page transition, run count and background flag, stay only in the field.
 * Most scalar values are stored as strings and parsed on load. The book dictionary, the two login
 * objects and the catalog index are stored as objects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using DropNet.Models;
using RaccoonCore.Infrastructure;
using RaccoonCore.Settings;
using RaccoonReader.Properties;

namespace RaccoonReader.Settings
{
    /// <summary>
    /// Sets current settings from IsolatedStorageSettings
    /// </summary>
    public class AppSettings : IAppSettings
    {
        /// <summary>
        /// Storage key shared by the DropboxUserName setter and its load in ArrangeSettings; both
        /// must use the same spelling.
        /// </summary>
        private const string DROPBOX_USER_NAME = "DropboxUserName";
        /// <summary>
        /// Starts at the medium size index; ArrangeSettings then replaces it with the stored value
        /// or the same default.
        /// </summary>
        private int _currentFontSizeIndex = Fonts.FontSizeMediumIndex;
        private HorizontalAlignment _textAlignment;
        /// <summary>
        /// Only the culture's Name is stored, under the key "UsedCullture", and a CultureInfo is
        /// rebuilt from it on load.
        /// </summary>
        private CultureInfo _usedCulture;
        private int _appRunCount;
        private bool _isAppReviewed;
        private int _currentThemeIndex;
        private string _dropboxUserName = string.Empty;
        private string _skydriveUserName = string.Empty;
        private int _currentFontIndex;
        private double _currentPageOpacity;
        private ReadPageOrientation _readPageOrientation;
        private ReadPageTransition _readPageTransition;
        private bool _isRaccoonBackground;
        /// <summary>
        /// Written by the CurrentCatalog setter but never read in ArrangeSettings, so each new
        /// instance starts at 0 whatever is stored.
        /// </summary>
        private int _currentCatalog;
        /// <summary>
        /// Storage key shared by the SkydriveUserName setter and its load in ArrangeSettings.
        /// </summary>
        private const string SKYDRIVE_USER_NAME = "SkydriveUserName";

        public AppSettings()
        {
            // Every getter returns a field filled here, so the loading must run before any
            // property is read.
            ArrangeSettings();
        }

        /// <summary>
        /// The setter only replaces the property; unlike the setters below, it writes nothing to
        /// storage. ArrangeSettings fills it from the "RaccoonBooks" entry.
        /// </summary>
        public Dictionary<string, BookInfoSettings> RaccoonBooks
        {
            get;
            set;
        }

        /// <summary>
        /// Used to login to DropBox API
        /// </summary>
        public UserLogin DropboxUserLogin
        {
            // Loaded from or added to storage in ArrangeSettings; assigning it later does not
            // update the stored entry.
            get;
            set;
        }

        /// <summary>
        /// Used to login to SkyDrive API
        /// </summary>
        public SkyDriveUserLogin SkyDriveUserLogin
        {
            // Loaded from or added to storage in ArrangeSettings; assigning it later does not
            // update the stored entry.
            get;
            set;
        }

        /// <summary>
        /// Most persisting setters follow this pattern. They update the field first, then overwrite
        /// the entry if the key exists, or Add it otherwise, because Add throws on a key that is
        /// already present. Enum values are stored by name, so Stretch is saved as "Stretch".
        /// </summary>
        public HorizontalAlignment TextAlignment
        {
            get
            {
                return _textAlignment;
            }
            set
            {
                _textAlignment = value;
                if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("TextAlignment"))
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["TextAlignment"] = _textAlignment.ToString();
                }
                else
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Add("TextAlignment", _textAlignment.ToString());
                }
            }
        }

        /// <summary>
        /// Stored by enum name; ArrangeSettings reads it back with a case-insensitive Enum.Parse.
        /// </summary>
        public ReadPageOrientation ReadPageOrientation
        {
            get
            {
                return _readPageOrientation;
            }
            set
            {
                _readPageOrientation = value;
                if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("PageOrientation"))
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["PageOrientation"] = _readPageOrientation.ToString();
                }
                else
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Add("PageOrientation", _readPageOrientation.ToString());
                }
            }
        }

        /// <summary>
        /// ArrangeSettings puts its Curl default only in the field, so this key appears in storage
        /// only after this setter has run once.
        /// </summary>
        public ReadPageTransition ReadPageTransition
        {
            get { return _readPageTransition; }
            set
            {
                _readPageTransition = value;
                if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("ReadPageTransition"))
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["ReadPageTransition"] = _readPageTransition.ToString();
                }
                else
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Add("ReadPageTransition", _readPageTransition.ToString());
                }
            }
        }

        /// <summary>
        /// Stored as text such as "2", which ArrangeSettings reads back with int.Parse.
        /// </summary>
        public int CurrentFontSizeIndex
        {
            get
            {
                return _currentFontSizeIndex;
            }
            set
            {
                _currentFontSizeIndex = value;
                if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("CurrentFontSizeIndex"))
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["CurrentFontSizeIndex"] = _currentFontSizeIndex.ToString();
                }
                else
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Add("CurrentFontSizeIndex", _currentFontSizeIndex.ToString());
                }
            }
        }

        /// <summary>
        /// Stored as text. When the key is missing on load, the count starts at 0 without being
        /// written.
        /// </summary>
        public int AppRunCount
        {
            get { return _appRunCount; }
            set
            {
                _appRunCount = value;
                if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("AppRunCount"))
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["AppRunCount"] = _appRunCount.ToString();
                }
                else
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Add("AppRunCount", _appRunCount.ToString());
                }
            }
        }

        /// <summary>
        /// Stored as "True" or "False" from bool.ToString and read back with bool.Parse.
        /// </summary>
        public bool IsAppReviewed
        {
            get { return _isAppReviewed; }
            set
            {
                _isAppReviewed = value;
                if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("IsAppReviewed"))
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["IsAppReviewed"] = _isAppReviewed.ToString();
                }
                else
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Add("IsAppReviewed", _isAppReviewed.ToString());
                }
            }
        }

        /// <summary>
        /// Defaults to true on load when the key is missing, but that default is not written until
        /// this setter runs.
        /// </summary>
        public bool IsRaccoonBackground
        {
            get
            {
                return _isRaccoonBackground;
            }
            set
            {
                _isRaccoonBackground = value;
                if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("IsRaccoonBackground"))
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["IsRaccoonBackground"] = _isRaccoonBackground.ToString();
                }
                else
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Add("IsRaccoonBackground", _isRaccoonBackground.ToString());
                }
            }
        }

        /// <summary>
        /// Unlike the other numeric settings, stored as a boxed int rather than a string.
        /// </summary>
        public int CurrentCatalog
        {
            get { return _currentCatalog; }
            set
            {
                _currentCatalog = value;
                if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("CurrentCatalog"))
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["CurrentCatalog"] = _currentCatalog;
                }
                else
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Add("CurrentCatalog", _currentCatalog);
                }
            }
        }

        public int CurrentThemeIndex
        {
            get
            {
                return _currentThemeIndex;
            }
            set
            {
                _currentThemeIndex = value;
                if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("CurrentThemeIndex"))
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["CurrentThemeIndex"] = _currentThemeIndex.ToString();
                }
                else
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Add("CurrentThemeIndex", _currentThemeIndex.ToString());
                }
            }
        }

        public int CurrentFontIndex
        {
            get
            {
                return _currentFontIndex;
            }
            set
            {
                _currentFontIndex = value;
                if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("CurrentFontIndex"))
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["CurrentFontIndex"] = _currentFontIndex.ToString();
                }
                else
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Add("CurrentFontIndex", _currentFontIndex.ToString());
                }
            }
        }

        /// <summary>
        /// Stored as the raw string with no conversion, so the load in ArrangeSettings is a plain
        /// cast.
        /// </summary>
        public string DropboxUserName
        {
            get
            {
                return _dropboxUserName;
            }
            set
            {
                _dropboxUserName = value;
                if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains(DROPBOX_USER_NAME))
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings[DROPBOX_USER_NAME] = _dropboxUserName;
                }
                else
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Add(DROPBOX_USER_NAME, _dropboxUserName);
                }
            }
        }

        public string SkydriveUserName
        {
            get
            {
                return _skydriveUserName;
            }
            set
            {
                _skydriveUserName = value;
                if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains(SKYDRIVE_USER_NAME))
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings[SKYDRIVE_USER_NAME] = _skydriveUserName;
                }
                else
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Add(SKYDRIVE_USER_NAME, _skydriveUserName);
                }
            }
        }

        /// <summary>
        /// Besides storing the culture name, it switches resource lookup and the current thread's
        /// UI and formatting cultures. Later resource reads and culture-dependent formatting on
        /// this thread therefore follow the new culture.
        /// </summary>
        public CultureInfo UsedCulture
        {
            get { return _usedCulture; }
            set
            {
                _usedCulture = value;
                AppResources.Culture = value;
                System.Threading.Thread.CurrentThread.CurrentUICulture = value;
                System.Threading.Thread.CurrentThread.CurrentCulture = value;

                // The key spelling "UsedCullture" must match the one ArrangeSettings reads, or the
                // saved culture is lost on the next start.
                if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("UsedCullture"))
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["UsedCullture"] = _usedCulture.Name;
                }
                else
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Add("UsedCullture", _usedCulture.Name);
                }
            }
        }

        /// <summary>
        /// Saved in the invariant culture, so the decimal separator does not depend on the culture
        /// in force when it is written or read.
        /// </summary>
        public double CurrentPageOpacity
        {
            get { return _currentPageOpacity; }
            set
            {
                // Example: 0.5 is stored as "0.5" even while a culture with a comma decimal
                // separator is in force.
                _currentPageOpacity = value;
                if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("CurrentPageOpacity"))
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["CurrentPageOpacity"] = _currentPageOpacity.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Add("CurrentPageOpacity", _currentPageOpacity.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Processes settings: read from isolated storage or set defaults
        /// </summary>
        private void ArrangeSettings()
        {
            //raccoon books
            if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("RaccoonBooks"))
            {
                // The stored object is cast directly; an entry of another type makes the
                // constructor throw InvalidCastException.
                RaccoonBooks = (Dictionary<string, BookInfoSettings>)System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["RaccoonBooks"];
            }
            else
            {
                // When the key is missing, the new empty dictionary is stored under "RaccoonBooks"
                // and also kept in the property.
                RaccoonBooks = new Dictionary<string, BookInfoSettings>();

                System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Add("RaccoonBooks", RaccoonBooks);
            }

            //dropbox
            if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("DropboxUserLogin"))
            {
                // Same load-or-create step as for the books, using a new UserLogin as the default.
                DropboxUserLogin = (UserLogin)System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["DropboxUserLogin"];
            }
            else
            {
                DropboxUserLogin = new UserLogin();

                System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Add("DropboxUserLogin", DropboxUserLogin);
            }

            if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("SkyDriveUserLogin"))
            {
                // Same load-or-create step, using a new SkyDriveUserLogin as the default.
                SkyDriveUserLogin = (SkyDriveUserLogin)System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["SkyDriveUserLogin"];
            }
            else
            {
                SkyDriveUserLogin = new SkyDriveUserLogin();
                System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Add("SkyDriveUserLogin", SkyDriveUserLogin);
            }

            if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains(DROPBOX_USER_NAME))
            {
                // Assigned to the field, not the property, so loading does not write the same
                // value back to storage.
                _dropboxUserName = (string)System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings[DROPBOX_USER_NAME];
            }
            else
            {
                // When the key is missing, the empty name is added directly, which has the same
                // effect as calling the setter.
                _dropboxUserName = string.Empty;
                System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Add(DROPBOX_USER_NAME, _dropboxUserName);
            }

            if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains(SKYDRIVE_USER_NAME))
            {
                _skydriveUserName = (string)System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings[SKYDRIVE_USER_NAME];
            }
            else
            {
                _skydriveUserName = string.Empty;
                System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Add(SKYDRIVE_USER_NAME, _skydriveUserName);
            }

            if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("UsedCullture"))
            {
                // A stored name such as "fr-FR" is turned back into a CultureInfo and applied to
                // resources and both thread cultures. These are the same steps the UsedCulture
                // setter takes, minus the storage write.
                _usedCulture = new CultureInfo((string)System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["UsedCullture"]);
                AppResources.Culture = _usedCulture;
                System.Threading.Thread.CurrentThread.CurrentUICulture = _usedCulture;
                System.Threading.Thread.CurrentThread.CurrentCulture = _usedCulture;
            }
            else
            {
                // When the key is missing, it defaults to en-US and stores that name, but unlike
                // the branch above it leaves AppResources and the thread cultures unchanged.
                _usedCulture = new CultureInfo("en-US");
                System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Add("UsedCullture", _usedCulture.Name);
            }

            if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("TextAlignment"))
            {
                var align = (string)System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["TextAlignment"];
                // Parsing ignores case, so "stretch" and "Stretch" both load; text that matches no
                // member makes Enum.Parse throw ArgumentException out of the constructor.
                _textAlignment = (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), align, true);
            }
            else
            {
                // Goes through the setter, so the Stretch default is also written to storage.
                TextAlignment = HorizontalAlignment.Stretch;
            }

            if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("PageOrientation"))
            {
                var orientation = (string)System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["PageOrientation"];
                _readPageOrientation = (ReadPageOrientation)Enum.Parse(typeof(ReadPageOrientation), orientation, true);
            }
            else
            {
                // Goes through the setter, so the Auto default is stored as "Auto".
                ReadPageOrientation = ReadPageOrientation.Auto;
            }

            if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("ReadPageTransition"))
            {
                var transition = (string)System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["ReadPageTransition"];
                _readPageTransition = (ReadPageTransition)Enum.Parse(typeof(ReadPageTransition), transition, true);
            }
            else
            {
                // Only the field is set, so Curl is not stored until the ReadPageTransition setter
                // is used.
                _readPageTransition = ReadPageTransition.Curl;
            }

            if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("CurrentPageOpacity"))
            {
                // A failed parse sets the field to 0 through the out argument and the setter then
                // overwrites the stored text with "0". A value stored before in the culture of
                // that time is still read in the current one.
                var stored = (string)System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["CurrentPageOpacity"];
                // The second attempt uses the thread culture, which the culture step above has
                // already set when a culture is stored. For example, "0,5" fails the invariant
                // parse but gives 0.5 under a comma-decimal culture.
                var parsed = double.TryParse(stored, NumberStyles.Float, CultureInfo.InvariantCulture, out _currentPageOpacity)
                    || double.TryParse(stored, out _currentPageOpacity);
                if (!parsed)
                {
                    // Going through the setter rewrites the entry as "0", so the same unreadable
                    // text is not parsed again on the next start.
                    CurrentPageOpacity = 0d;
                }
            }
            else
            {
                // A missing key gets 0 through the setter, so "0" is stored from then on.
                CurrentPageOpacity = 0d;
            }

            if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("AppRunCount"))
            {
                // This entry and the int and bool entries below are parsed with no fallback, so
                // malformed text makes int.Parse or bool.Parse throw out of the constructor.
                _appRunCount = int.Parse((string)System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["AppRunCount"]);
            }
            else
            {
                // The 0 stays only in the field; the key is written only once the AppRunCount
                // setter runs.
                _appRunCount = 0;
            }
            if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("IsAppReviewed"))
            {
                _isAppReviewed = bool.Parse((string)System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["IsAppReviewed"]);
            }
            else
            {
                _isAppReviewed = false;
            }
            if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("IsRaccoonBackground"))
            {
                _isRaccoonBackground = bool.Parse((string)System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["IsRaccoonBackground"]);
            }
            else
            {
                // The only flag here that defaults to on when absent.
                _isRaccoonBackground = true;
            }

            if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("CurrentFontSizeIndex"))
            {
                _currentFontSizeIndex = int.Parse((string)System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["CurrentFontSizeIndex"]);
            }
            else
            {
                // The default goes through the setter, which stores the medium index as text.
                CurrentFontSizeIndex = Fonts.FontSizeMediumIndex;
            }

            if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("CurrentThemeIndex"))
            {
                _currentThemeIndex = int.Parse((string)System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["CurrentThemeIndex"]);
            }
            else
            {
                // Defaults to theme 0 through the setter, so the key exists after the first run.
                CurrentThemeIndex = 0;
            }

            if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("CurrentFontIndex"))
            {
                _currentFontIndex = int.Parse((string)System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["CurrentFontIndex"]);
            }
            else
            {
                // Defaults to font 0 through the setter. That index is what SelectedFont reads
                // from FontNames when nothing was chosen.
                CurrentFontIndex = 0;
            }
        }
    }
}
