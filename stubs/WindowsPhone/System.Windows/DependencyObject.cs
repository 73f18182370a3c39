// Stand-in for the Windows Phone 8 SDK's System.Windows dependency property system: DependencyObject,
// DependencyProperty, PropertyMetadata, PropertyChangedCallback and DependencyPropertyChangedEventArgs.
// Values are kept per object; a property that was never set answers its metadata default; a change
// runs the property's callback.
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    /// <summary>
    /// Called after the value of a dependency property changed.
    /// </summary>
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    /// <summary>
    /// The old and new value of a changed dependency property.
    /// </summary>
    public struct DependencyPropertyChangedEventArgs
    {
        public DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
            : this()
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    /// <summary>
    /// Default value and change callback of a dependency property.
    /// </summary>
    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue)
            : this(defaultValue, null)
        {
        }

        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback)
            : this(null, propertyChangedCallback)
        {
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    /// <summary>
    /// Identifies a property whose value a DependencyObject keeps.
    /// </summary>
    public class DependencyProperty
    {
        /// <summary>
        /// The value that clears a local value (ClearValue and SetValue(UnsetValue) are the same).
        /// </summary>
        public static readonly object UnsetValue = new object();

        private DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            Metadata = metadata ?? new PropertyMetadata(null);
            if (Metadata.DefaultValue == null && propertyType != null && propertyType.IsValueType)
            {
                Metadata = new PropertyMetadata(Activator.CreateInstance(propertyType), Metadata.PropertyChangedCallback);
            }
        }

        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
        public Type OwnerType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }

        public PropertyMetadata GetMetadata(Type forType)
        {
            return Metadata;
        }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty(name, propertyType, ownerType, typeMetadata);
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return new DependencyProperty(name, propertyType, ownerType, defaultMetadata);
        }

        public override string ToString()
        {
            return OwnerType.Name + "." + Name;
        }
    }

    /// <summary>
    /// An object that keeps dependency property values.
    /// </summary>
    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        /// <summary>
        /// The dispatcher of the UI thread (there is one).
        /// </summary>
        public Dispatcher Dispatcher
        {
            get { return Dispatcher.UI; }
        }

        public bool CheckAccess()
        {
            return Dispatcher.CheckAccess();
        }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            if (_values.TryGetValue(dp, out value))
            {
                return value;
            }
            return GetDefaultValue(dp);
        }

        /// <summary>
        /// The value when none is set here; inherited properties override it to ask a parent.
        /// </summary>
        protected virtual object GetDefaultValue(DependencyProperty dp)
        {
            return dp.Metadata.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            if (value == DependencyProperty.UnsetValue)
            {
                ClearValue(dp);
                return;
            }
            var oldValue = GetValue(dp);
            _values[dp] = value;
            OnValueChanged(dp, oldValue, value);
        }

        /// <summary>
        /// The value set on this object, or DependencyProperty.UnsetValue when none is.
        /// </summary>
        public object ReadLocalValue(DependencyProperty dp)
        {
            object value;
            return _values.TryGetValue(dp, out value) ? value : DependencyProperty.UnsetValue;
        }

        public void ClearValue(DependencyProperty dp)
        {
            if (!_values.ContainsKey(dp))
            {
                return;
            }
            var oldValue = GetValue(dp);
            _values.Remove(dp);
            OnValueChanged(dp, oldValue, GetValue(dp));
        }

        private void OnValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            if (Equals(oldValue, newValue))
            {
                return;
            }
            var args = new DependencyPropertyChangedEventArgs(dp, oldValue, newValue);
            OnPropertyChanged(args);
            if (dp.Metadata.PropertyChangedCallback != null)
            {
                dp.Metadata.PropertyChangedCallback(this, args);
            }
            OnPropertyChangedCallbackDone(args);
        }

        /// <summary>
        /// Called for every changed property before its callback.
        /// </summary>
        internal virtual void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Called for every changed property after its callback (a two-way binding writes it back).
        /// </summary>
        internal virtual void OnPropertyChangedCallbackDone(DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
