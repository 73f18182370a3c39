// Stand-in for the part of the Silverlight binding engine that Caliburn.Micro's conventions use:
// an element property shows a view model property now and again on each PropertyChanged of that
// name; for editable elements the element's change event writes the value back.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>
    /// One-way and two-way property bindings by name, without a binding engine.
    /// </summary>
    internal static class Binder
    {
        private static readonly ConditionalWeakTable<object, HashSet<string>> Bound =
            new ConditionalWeakTable<object, HashSet<string>>();

        /// <summary>
        /// The events that tell that an element property was changed by the user.
        /// </summary>
        private static readonly Dictionary<string, string[]> ChangeEvents = new Dictionary<string, string[]>
        {
            { "Text", new[] { "TextChanged" } },
            { "Password", new[] { "PasswordChanged" } },
            { "SelectedItem", new[] { "SelectionChanged" } },
            { "Value", new[] { "ValueChanged" } },
            { "IsChecked", new[] { "Checked", "Unchecked" } },
        };

        /// <summary>
        /// True when the element property is already bound.
        /// </summary>
        public static bool HasBinding(object element, string property)
        {
            HashSet<string> bound;
            return Bound.TryGetValue(element, out bound) && bound.Contains(property);
        }

        /// <summary>
        /// Binds the element property to the source property named by path (two-way when asked and
        /// the source property can be set). afterUpdate runs after each update of the element.
        /// </summary>
        public static bool Bind(object source, string path, object element, string targetProperty, bool twoWay, Action<object> afterUpdate = null)
        {
            var property = source == null ? null : FindProperty(source.GetType(), path);
            if (property == null || FindProperty(element.GetType(), targetProperty) == null)
            {
                return false;
            }
            Bound.GetValue(element, x => new HashSet<string>()).Add(targetProperty);

            var updating = false;
            Action push = () =>
            {
                updating = true;
                try
                {
                    var value = property.GetValue(source);
                    SetMember(element, targetProperty, value);
                    if (afterUpdate != null)
                    {
                        afterUpdate(value);
                    }
                }
                finally
                {
                    updating = false;
                }
            };
            push();

            var notifier = source as INotifyPropertyChanged;
            if (notifier != null)
            {
                notifier.PropertyChanged += (sender, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == path)
                    {
                        // Changes raised off the UI thread are moved onto it here. The Silverlight
                        // binding engine does not marshal them, and touching an element from
                        // another thread throws an invalid cross-thread access exception.
                        OnUIThread(push);
                    }
                };
            }

            string[] events;
            if (twoWay && property.CanWrite && property.GetSetMethod() != null && ChangeEvents.TryGetValue(targetProperty, out events))
            {
                foreach (var eventName in events)
                {
                    AddHandler(element, eventName, e =>
                    {
                        if (updating)
                        {
                            return;
                        }
                        object value;
                        if (TryConvert(GetMember(element, targetProperty), property.PropertyType, out value)
                            && !Equals(value, property.GetValue(source)))
                        {
                            property.SetValue(source, value);
                        }
                    });
                }
            }
            return true;
        }

        /// <summary>
        /// Runs the action when the element raises the event; false when it has no such event.
        /// </summary>
        public static bool AddHandler(object element, string eventName, Action<object> action)
        {
            var eventInfo = element.GetType().GetEvent(eventName, BindingFlags.Public | BindingFlags.Instance);
            if (eventInfo == null)
            {
                return false;
            }
            var invoke = eventInfo.EventHandlerType.GetMethod("Invoke");
            var parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var argument = parameters.Length > 1 ? (Expression)Expression.Convert(parameters[1], typeof(object)) : Expression.Constant(null);
            var body = Expression.Invoke(Expression.Constant(action), argument);
            var handler = Expression.Lambda(eventInfo.EventHandlerType, body, parameters).Compile();
            eventInfo.AddEventHandler(element, handler);
            return true;
        }

        public static PropertyInfo FindProperty(Type type, string name)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
        }

        public static object GetMember(object target, string name)
        {
            var property = FindProperty(target.GetType(), name);
            return property == null ? null : property.GetValue(target);
        }

        /// <summary>
        /// Sets a property of the element, converting the value to its type; a value that does not
        /// convert is left out.
        /// </summary>
        public static void SetMember(object target, string name, object value)
        {
            var property = FindProperty(target.GetType(), name);
            object converted;
            if (property != null && property.CanWrite && TryConvert(value, property.PropertyType, out converted))
            {
                property.SetValue(target, converted);
            }
        }

        public static object ConvertTo(object value, Type type)
        {
            object converted;
            if (!TryConvert(value, type, out converted))
            {
                throw new InvalidCastException("Cannot convert " + value + " to " + type + ".");
            }
            return converted;
        }

        public static bool TryConvert(object value, Type type, out object converted)
        {
            converted = null;
            var underlying = Nullable.GetUnderlyingType(type);
            if (value == null)
            {
                converted = type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
                return true;
            }
            type = underlying ?? type;
            if (type.IsInstanceOfType(value))
            {
                converted = value;
                return true;
            }
            if (type == typeof(Visibility) && value is bool)
            {
                converted = (bool)value ? Visibility.Visible : Visibility.Collapsed;
                return true;
            }
            if (type == typeof(string))
            {
                converted = Convert.ToString(value, CultureInfo.CurrentCulture);
                return true;
            }
            try
            {
                if (type.IsEnum)
                {
                    converted = value is string ? Enum.Parse(type, (string)value) : Enum.ToObject(type, value);
                    return true;
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                {
                    converted = Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
                    return true;
                }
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
            catch (ArgumentException)
            {
            }
            return false;
        }

        private static void OnUIThread(Action action)
        {
            var dispatcher = Deployment.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }
    }
}
