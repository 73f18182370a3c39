// Stand-in for the Windows Phone 8 SDK's System.IO.IsolatedStorage.IsolatedStorageSettings: the app's
// settings dictionary, kept in the app's isolated store (file "__ApplicationSettings"), read at first
// use, written by Save and when the app exits. Each value is kept with its type name and its
// DataContractSerializer form, so strings, numbers and the app's own plain classes come back as they
// were stored.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings : IDictionary<string, object>, IDictionary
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

        public int Count
        {
            get
            {
                lock (_values)
                {
                    return _values.Count;
                }
            }
        }

        public ICollection<string> Keys
        {
            get
            {
                lock (_values)
                {
                    return _values.Keys.ToList();
                }
            }
        }

        public ICollection<object> Values
        {
            get
            {
                lock (_values)
                {
                    return _values.Values.ToList();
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

        public bool Remove(string key)
        {
            lock (_values)
            {
                return _values.Remove(key);
            }
        }

        public void Clear()
        {
            lock (_values)
            {
                _values.Clear();
            }
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            lock (_values)
            {
                object stored;
                if (_values.TryGetValue(key, out stored) && stored is T)
                {
                    value = (T)stored;
                    return true;
                }
            }
            value = default(T);
            return false;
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

        #region IDictionary

        bool IDictionary<string, object>.ContainsKey(string key)
        {
            return Contains(key);
        }

        bool IDictionary<string, object>.TryGetValue(string key, out object value)
        {
            return TryGetValue(key, out value);
        }

        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item)
        {
            Add(item.Key, item.Value);
        }

        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item)
        {
            lock (_values)
            {
                return ((ICollection<KeyValuePair<string, object>>)_values).Contains(item);
            }
        }

        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
        {
            lock (_values)
            {
                ((ICollection<KeyValuePair<string, object>>)_values).CopyTo(array, arrayIndex);
            }
        }

        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item)
        {
            return Remove(item.Key);
        }

        bool ICollection<KeyValuePair<string, object>>.IsReadOnly
        {
            get { return false; }
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            lock (_values)
            {
                return _values.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        object IDictionary.this[object key]
        {
            get { return this[(string)key]; }
            set { this[(string)key] = value; }
        }

        ICollection IDictionary.Keys
        {
            get { return (ICollection)Keys; }
        }

        ICollection IDictionary.Values
        {
            get { return (ICollection)Values; }
        }

        bool IDictionary.IsReadOnly
        {
            get { return false; }
        }

        bool IDictionary.IsFixedSize
        {
            get { return false; }
        }

        void IDictionary.Add(object key, object value)
        {
            Add((string)key, value);
        }

        bool IDictionary.Contains(object key)
        {
            return Contains((string)key);
        }

        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            lock (_values)
            {
                return new Dictionary<string, object>(_values).GetEnumerator();
            }
        }

        void IDictionary.Remove(object key)
        {
            Remove((string)key);
        }

        void ICollection.CopyTo(Array array, int index)
        {
            lock (_values)
            {
                ((ICollection)_values).CopyTo(array, index);
            }
        }

        bool ICollection.IsSynchronized
        {
            get { return true; }
        }

        object ICollection.SyncRoot
        {
            get { return _values; }
        }

        #endregion
    }
}
