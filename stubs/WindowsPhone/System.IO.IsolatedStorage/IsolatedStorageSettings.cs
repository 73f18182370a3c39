// Stand-in for the Windows Phone 8 SDK's System.IO.IsolatedStorage.IsolatedStorageSettings: the app's
// settings dictionary, kept in the app's isolated store (file "__ApplicationSettings"), read at first
// use, written by Save and when the app exits. Each value is kept with its type name and its
// DataContractSerializer form, so strings, numbers and the app's own plain classes come back as they
// were stored.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static readonly object SyncRoot = new object();
        private static IsolatedStorageSettings _applicationSettings;

        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        private IsolatedStorageSettings()
        {
        }

        /// <summary>
        /// The app's settings, read from the store at first use.
        /// </summary>
        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                lock (SyncRoot)
                {
                    if (_applicationSettings == null)
                    {
                        _applicationSettings = new IsolatedStorageSettings();
                        _applicationSettings.Load();
                    }
                    return _applicationSettings;
                }
            }
        }

        /// <summary>
        /// Saves the settings if they were read (the app's exit calls it).
        /// </summary>
        internal static void SaveLoaded()
        {
            IsolatedStorageSettings settings;
            lock (SyncRoot)
            {
                settings = _applicationSettings;
            }
            if (settings != null)
            {
                settings.Save();
            }
        }

        public object this[string key]
        {
            get
            {
                lock (_values)
                {
                    return _values[key];
                }
            }
            set
            {
                lock (_values)
                {
                    _values[key] = value;
                }
            }
        }

        public bool Contains(string key)
        {
            lock (_values)
            {
                return _values.ContainsKey(key);
            }
        }

        public void Add(string key, object value)
        {
            lock (_values)
            {
                _values.Add(key, value);
            }
        }

        public void Clear()
        {
            lock (_values)
            {
                _values.Clear();
            }
        }

        /// <summary>
        /// Writes every value with its type into the store.
        /// </summary>
        public void Save()
        {
            var root = new XElement("Settings");
            lock (_values)
            {
                foreach (var pair in _values)
                {
                    var entry = new XElement("Entry", new XAttribute("Key", pair.Key));
                    if (pair.Value != null)
                    {
                        var type = pair.Value.GetType();
                        entry.Add(new XAttribute("Type", type.AssemblyQualifiedName));
                        var serializer = new DataContractSerializer(type);
                        var data = new XDocument();
                        using (var writer = data.CreateWriter())
                        {
                            serializer.WriteObject(writer, pair.Value);
                        }
                        entry.Add(data.Root);
                    }
                    root.Add(entry);
                }
            }
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.CreateFile(FileName))
            {
                new XDocument(root).Save(stream);
            }
        }

        private void Load()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                {
                    return;
                }
                XDocument document;
                using (var stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read))
                {
                    document = XDocument.Load(stream);
                }
                foreach (var entry in document.Root.Elements("Entry"))
                {
                    var key = (string)entry.Attribute("Key");
                    var typeName = (string)entry.Attribute("Type");
                    if (typeName == null)
                    {
                        _values[key] = null;
                        continue;
                    }
                    var type = Type.GetType(typeName, false);
                    var data = entry.Elements().FirstOrDefault();
                    if (type == null || data == null)
                    {
                        continue;
                    }
                    try
                    {
                        using (var reader = data.CreateReader())
                        {
                            _values[key] = new DataContractSerializer(type).ReadObject(reader);
                        }
                    }
                    catch (SerializationException)
                    {
                        // A value whose type changed since it was saved is dropped, as the phone did.
                    }
                }
            }
        }
    }
}
