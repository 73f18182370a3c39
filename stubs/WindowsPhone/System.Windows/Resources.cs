// Stand-in for the Windows Phone 8 SDK's System.Windows resource and template types:
// ResourceDictionary, Style, Setter, SetterBase, FrameworkTemplate, DataTemplate and the Markup
// ContentPropertyAttribute the XAML loader reads. Plain holders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Markup;

namespace System.Windows
{
    /// <summary>
    /// Keyed resources; a missing key reads as null, then the merged dictionaries are asked.
    /// </summary>
    public class ResourceDictionary : DependencyObject, IDictionary<object, object>, IDictionary
    {
        private readonly Dictionary<object, object> _items = new Dictionary<object, object>();
        private readonly List<ResourceDictionary> _merged = new List<ResourceDictionary>();

        /// <summary>
        /// Setting Source only stores the Uri here, while on the phone it loads the dictionary's
        /// entries from that resource.
        /// </summary>
        public Uri Source { get; set; }

        public IList<ResourceDictionary> MergedDictionaries
        {
            get { return _merged; }
        }

        public object this[object key]
        {
            get
            {
                object value;
                if (_items.TryGetValue(key, out value))
                {
                    return value;
                }
                for (var i = _merged.Count - 1; i >= 0; i--)
                {
                    if (_merged[i].Contains(key))
                    {
                        return _merged[i][key];
                    }
                }
                return null;
            }
            set
            {
                _items[key] = value;
                Adopt(value);
            }
        }

        /// <summary>
        /// The element whose Resources this is.
        /// </summary>
        internal FrameworkElement Owner { get; set; }

        private void Adopt(object value)
        {
            var timeline = value as System.Windows.Media.Animation.Timeline;
            if (timeline != null)
            {
                timeline.Dictionary = this;
            }
        }

        public bool Contains(object key)
        {
            if (_items.ContainsKey(key))
            {
                return true;
            }
            foreach (var merged in _merged)
            {
                if (merged.Contains(key))
                {
                    return true;
                }
            }
            return false;
        }

        public void Add(object key, object value)
        {
            _items.Add(key, value);
            Adopt(value);
        }

        public bool Remove(object key)
        {
            return _items.Remove(key);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public ICollection<object> Keys
        {
            get { return _items.Keys; }
        }

        public ICollection<object> Values
        {
            get { return _items.Values; }
        }

        public bool ContainsKey(object key)
        {
            return Contains(key);
        }

        public bool TryGetValue(object key, out object value)
        {
            value = this[key];
            return Contains(key);
        }

        void ICollection<KeyValuePair<object, object>>.Add(KeyValuePair<object, object> item)
        {
            Add(item.Key, item.Value);
        }

        bool ICollection<KeyValuePair<object, object>>.Contains(KeyValuePair<object, object> item)
        {
            return ((ICollection<KeyValuePair<object, object>>)_items).Contains(item);
        }

        void ICollection<KeyValuePair<object, object>>.CopyTo(KeyValuePair<object, object>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<object, object>>)_items).CopyTo(array, arrayIndex);
        }

        bool ICollection<KeyValuePair<object, object>>.Remove(KeyValuePair<object, object> item)
        {
            return _items.Remove(item.Key);
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public IEnumerator<KeyValuePair<object, object>> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        bool IDictionary.IsFixedSize
        {
            get { return false; }
        }

        ICollection IDictionary.Keys
        {
            get { return _items.Keys; }
        }

        ICollection IDictionary.Values
        {
            get { return _items.Values; }
        }

        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        void IDictionary.Remove(object key)
        {
            _items.Remove(key);
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)_items).CopyTo(array, index);
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return this; }
        }
    }

    public abstract class SetterBase : DependencyObject
    {
    }

    public class Setter : SetterBase
    {
        public Setter(DependencyProperty property, object value)
        {
            Property = property;
            Value = value;
        }

        public DependencyProperty Property { get; set; }
        public object Value { get; set; }
    }

    [ContentProperty("Setters")]
    public class Style : DependencyObject
    {
        private readonly List<SetterBase> _setters = new List<SetterBase>();

        public IList<SetterBase> Setters
        {
            get { return _setters; }
        }
    }

    public abstract class FrameworkTemplate : DependencyObject
    {
    }

    /// <summary>
    /// A template for items; the XAML loader keeps its markup and builds it on LoadContent.
    /// </summary>
    public class DataTemplate : FrameworkTemplate
    {
        /// <summary>
        /// Builds the template's content; the XAML loader sets it when it reads a template.
        /// </summary>
        public Func<DependencyObject> ContentFactory { get; set; }

        /// <summary>
        /// Without a ContentFactory this returns null, while on the phone LoadContent always builds
        /// the template's XAML content.
        /// </summary>
        public DependencyObject LoadContent()
        {
            return ContentFactory != null ? ContentFactory() : null;
        }
    }
}

namespace System.Windows.Markup
{
    /// <summary>
    /// Names the property that a XAML element's content goes into.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
