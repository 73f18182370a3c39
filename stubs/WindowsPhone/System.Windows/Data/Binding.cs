// Stand-in for the Windows Phone 8 SDK's System.Windows.Data binding: Binding (Path, Mode),
// BindingMode and BindingExpression. The source is the target element's DataContext (inherited,
// looked at again when it changes); the path is one property name read by reflection and followed
// through the source's INotifyPropertyChanged; a two-way binding writes the target property's new
// value back to the source property.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace System.Windows.Data
{
    /// <summary>
    /// The direction a binding carries values.
    /// </summary>
    public enum BindingMode
    {
        OneWay = 1,
        TwoWay = 3
    }

    /// <summary>
    /// Describes a binding of a target property to a property of the DataContext.
    /// </summary>
    public class Binding
    {
        public Binding(string path)
        {
            Mode = BindingMode.OneWay;
            Path = new PropertyPath(path);
        }

        /// <summary>
        /// The source property's name (empty: the source itself).
        /// </summary>
        public PropertyPath Path { get; set; }

        public BindingMode Mode { get; set; }
    }

    /// <summary>
    /// A binding applied to one property of one element.
    /// </summary>
    public class BindingExpression
    {
        private readonly FrameworkElement _target;
        private readonly DependencyProperty _property;
        private readonly string _path;
        private bool _attached;
        private PropertyInfo _sourceProperty;
        private bool _updatingTarget;

        internal BindingExpression(Binding binding, FrameworkElement target, DependencyProperty property)
        {
            ParentBinding = binding;
            _target = target;
            _property = property;
            _path = binding.Path == null ? string.Empty : binding.Path.Path ?? string.Empty;
        }

        public Binding ParentBinding { get; private set; }

        /// <summary>
        /// The source object the binding reads now.
        /// </summary>
        public object DataItem { get; private set; }

        /// <summary>
        /// Takes the target's DataContext as the source when it is another object, and shows its value.
        /// </summary>
        internal void OnDataContextChanged()
        {
            var source = _target.DataContext;
            if (_attached && ReferenceEquals(source, DataItem))
            {
                return;
            }
            Detach();
            _attached = true;
            DataItem = source;
            _sourceProperty = source == null || _path.Length == 0 ? null : source.GetType().GetProperty(_path, BindingFlags.Public | BindingFlags.Instance);
            var notifier = source as INotifyPropertyChanged;
            if (notifier != null && _sourceProperty != null)
            {
                notifier.PropertyChanged += OnSourcePropertyChanged;
            }
            UpdateTarget();
        }

        /// <summary>
        /// Stops following the source (the binding was replaced).
        /// </summary>
        internal void Detach()
        {
            var notifier = DataItem as INotifyPropertyChanged;
            if (notifier != null)
            {
                notifier.PropertyChanged -= OnSourcePropertyChanged;
            }
            _attached = false;
            DataItem = null;
            _sourceProperty = null;
        }

        /// <summary>
        /// Called after the target property changed: a two-way binding writes it to the source.
        /// </summary>
        internal void OnTargetChanged(object value)
        {
            if (_updatingTarget || ParentBinding.Mode != BindingMode.TwoWay || _sourceProperty == null || !_sourceProperty.CanWrite)
            {
                return;
            }
            object converted;
            if (TryConvert(value, _sourceProperty.PropertyType, out converted))
            {
                _sourceProperty.SetValue(DataItem, converted, null);
            }
        }

        private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != _path)
            {
                return;
            }
            if (_target.CheckAccess())
            {
                UpdateTarget();
            }
            else
            {
                _target.Dispatcher.BeginInvoke(new Action(UpdateTarget));
            }
        }

        /// <summary>
        /// Shows the source value on the target; with no source (or no such property) the
        /// property's default value.
        /// </summary>
        private void UpdateTarget()
        {
            object value;
            if (DataItem != null && _path.Length == 0)
            {
                value = DataItem;
            }
            else if (_sourceProperty != null)
            {
                value = _sourceProperty.GetValue(DataItem, null);
            }
            else
            {
                value = _property.GetMetadata(_target.GetType()).DefaultValue;
            }
            object converted;
            if (!TryConvert(value, _property.PropertyType ?? typeof(object), out converted))
            {
                return;
            }
            _updatingTarget = true;
            try
            {
                _target.SetValue(_property, converted);
            }
            finally
            {
                _updatingTarget = false;
            }
        }

        private static bool TryConvert(object value, Type type, out object converted)
        {
            converted = value;
            if (value == null)
            {
                return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            }
            if (type.IsInstanceOfType(value))
            {
                return true;
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(Nullable.GetUnderlyingType(type) ?? type))
            {
                try
                {
                    converted = Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.CurrentCulture);
                    return true;
                }
                catch (FormatException)
                {
                }
                catch (InvalidCastException)
                {
                }
                catch (OverflowException)
                {
                }
            }
            return false;
        }
    }
}
