// Stand-in for Caliburn.Micro's ConventionManager and ElementConvention on the phone: for each kind
// of element, the property a view model property of the element's name is bound to, the event that
// invokes a view model method of the element's name, and how the binding is applied. Lists show
// their items (each through the default item template, with its located view) and select through
// the view model's Active/Selected/Current property of the singular name. A property the XAML
// already binds ({Binding}) is left to that binding.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    /// <summary>
    /// How one kind of element is bound by name.
    /// </summary>
    public class ElementConvention
    {
        public ElementConvention()
        {
            ApplyBinding = ConventionManager.SetBinding;
        }

        /// <summary>
        /// The element type the convention is for.
        /// </summary>
        public Type ElementType { get; set; }

        /// <summary>
        /// The element property bound to the view model property.
        /// </summary>
        public Func<DependencyObject, DependencyProperty> GetBindableProperty { get; set; }

        /// <summary>
        /// The name of the bound element property, for elements whose property is not given as a
        /// dependency property.
        /// </summary>
        public string BindablePropertyName { get; set; }

        /// <summary>
        /// The element property whose value is passed to a method parameter of the element's name.
        /// </summary>
        public string ParameterProperty { get; set; }

        /// <summary>
        /// The element event that invokes a view model method of the element's name.
        /// </summary>
        public string EventName { get; set; }

        /// <summary>
        /// Binds the element to the view model property (view model type, property path, property,
        /// element, convention); false when nothing was bound.
        /// </summary>
        public Func<Type, string, PropertyInfo, FrameworkElement, ElementConvention, bool> ApplyBinding { get; set; }

        /// <summary>
        /// The name of the element property this convention binds.
        /// </summary>
        public string GetBindablePropertyName(DependencyObject element)
        {
            var property = GetBindableProperty == null ? null : GetBindableProperty(element);
            return property != null ? property.Name : BindablePropertyName;
        }
    }

    /// <summary>
    /// The element conventions and the helpers they use.
    /// </summary>
    public static class ConventionManager
    {
        private static readonly Dictionary<Type, ElementConvention> Conventions = new Dictionary<Type, ElementConvention>();

        static ConventionManager()
        {
            var ui = typeof(UIElement).Assembly;
            Add(ui, "System.Windows.UIElement", "Visibility", "Visibility", "Loaded");
            Add(ui, "System.Windows.Controls.Primitives.ButtonBase", "Content", "DataContext", "Click");
            Add(ui, "System.Windows.Controls.TextBlock", "Text", "Text", "Loaded");
            Add(ui, "System.Windows.Controls.TextBox", "Text", "Text", "TextChanged");
            Add(ui, "System.Windows.Controls.PasswordBox", "Password", "Password", "PasswordChanged");
            Add(ui, "System.Windows.Controls.ContentControl", "Content", "DataContext", "Loaded").ApplyBinding = BindContent;
            Add(ui, "System.Windows.Controls.Image", "Source", "Source", "Loaded");
            Add(ui, "System.Windows.Controls.Primitives.RangeBase", "Value", "Value", "ValueChanged");
            Add(ui, "System.Windows.Controls.ItemsControl", "ItemsSource", "DataContext", "Loaded").ApplyBinding = BindItems;
            Add(ui, "System.Windows.Controls.Primitives.Selector", "ItemsSource", "SelectedItem", "SelectionChanged").ApplyBinding =
                (viewModelType, path, property, element, c) =>
                {
                    if (!BindItems(viewModelType, path, property, element, c))
                    {
                        return false;
                    }
                    ConfigureSelectedItem(element, "SelectedItem", viewModelType, path);
                    return true;
                };
        }

        private static ElementConvention Add(Assembly assembly, string typeName, string property, string parameter, string eventName)
        {
            var type = assembly.GetType(typeName, false);
            if (type == null)
            {
                return null;
            }
            var convention = new ElementConvention
            {
                ElementType = type,
                BindablePropertyName = property,
                ParameterProperty = parameter,
                EventName = eventName
            };
            Conventions[type] = convention;
            return convention;
        }

        /// <summary>
        /// Adds (or replaces) the convention of an element type.
        /// </summary>
        public static ElementConvention AddElementConvention<T>(DependencyProperty bindableProperty, string parameterProperty, string eventName)
        {
            var convention = new ElementConvention
            {
                ElementType = typeof(T),
                GetBindableProperty = element => bindableProperty,
                BindablePropertyName = bindableProperty.Name,
                ParameterProperty = parameterProperty,
                EventName = eventName
            };
            Conventions[typeof(T)] = convention;
            return convention;
        }

        /// <summary>
        /// The convention of the element type or of its nearest base type that has one.
        /// </summary>
        public static ElementConvention GetElementConvention(Type elementType)
        {
            for (var type = elementType; type != null; type = type.BaseType)
            {
                ElementConvention convention;
                if (Conventions.TryGetValue(type, out convention))
                {
                    return convention;
                }
            }
            return null;
        }

        /// <summary>
        /// The default ApplyBinding: binds the convention's property to the view model property,
        /// two-way when the view model property can be set.
        /// </summary>
        public static bool SetBinding(Type viewModelType, string path, PropertyInfo property, FrameworkElement element, ElementConvention convention)
        {
            var name = convention.GetBindablePropertyName(element);
            if (name == null || HasBinding(element, name))
            {
                return false;
            }
            return Binder.Bind(SourceOf(element), path, element, name, property.CanWrite);
        }

        /// <summary>
        /// True when the element property already has a binding (one from the XAML).
        /// </summary>
        public static bool HasBinding(FrameworkElement element, DependencyProperty property)
        {
            return element.GetBindingExpression(property) != null;
        }

        /// <summary>
        /// True when the named element property has a binding: one from the XAML on its dependency
        /// property, or one a convention made.
        /// </summary>
        private static bool HasBinding(FrameworkElement element, string name)
        {
            var field = element.GetType().GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            var property = field == null ? null : field.GetValue(null) as DependencyProperty;
            return property != null && HasBinding(element, property) || Binder.HasBinding(element, name);
        }

        /// <summary>
        /// Binds an element's content; a view model shown as content gets its located view.
        /// </summary>
        private static bool BindContent(Type viewModelType, string path, PropertyInfo property, FrameworkElement element, ElementConvention convention)
        {
            var name = convention.GetBindablePropertyName(element);
            if (HasBinding(element, name))
            {
                return false;
            }
            var source = SourceOf(element);
            if (source == null || Binder.FindProperty(source.GetType(), path) == null)
            {
                return false;
            }
            object shownModel = null;
            UIElement shownView = null;
            Action<object> show = value =>
            {
                if (value != null && !(value is UIElement) && !(value is string) && !value.GetType().IsPrimitive
                    && ViewLocator.LocateTypeForModelType(value.GetType(), null, null) != null)
                {
                    if (!ReferenceEquals(value, shownModel))
                    {
                        shownModel = value;
                        shownView = View.CreateView(value);
                    }
                    Binder.SetMember(element, name, shownView);
                }
            };
            return Binder.Bind(source, path, element, name, false, show);
        }

        /// <summary>
        /// Binds a list's items (ItemsSource) and gives it the default item template. A list that
        /// already has items or a binding is left as it is.
        /// </summary>
        private static bool BindItems(Type viewModelType, string path, PropertyInfo property, FrameworkElement element, ElementConvention convention)
        {
            var name = convention.GetBindablePropertyName(element) ?? "ItemsSource";
            if (HasBinding(element, name) || Binder.GetMember(element, name) != null)
            {
                return false;
            }
            if (!Binder.Bind(SourceOf(element), path, element, name, false))
            {
                return false;
            }
            ApplyItemTemplate(element as ItemsControl, property);
            return true;
        }

        /// <summary>
        /// Gives a list with no item template the default one, which shows each item's view, unless
        /// its items are plain text or numbers.
        /// </summary>
        public static void ApplyItemTemplate(ItemsControl itemsControl, PropertyInfo property)
        {
            if (itemsControl == null || itemsControl.ItemTemplate != null)
            {
                return;
            }
            var itemType = new[] { property.PropertyType }.Concat(property.PropertyType.GetInterfaces())
                .Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .Select(t => t.GetGenericArguments()[0])
                .FirstOrDefault();
            if (itemType != null && (itemType == typeof(string) || itemType.IsPrimitive))
            {
                return;
            }
            itemsControl.ItemTemplate = View.DefaultItemTemplate;
        }

        /// <summary>
        /// Binds the element's selection two-way to the view model's ActiveX, SelectedX or
        /// CurrentX property, X being the singular of the list's name (Items: ActiveItem).
        /// </summary>
        public static void ConfigureSelectedItem(FrameworkElement selector, DependencyProperty selectedItemProperty, Type viewModelType, string path)
        {
            ConfigureSelectedItem(selector, selectedItemProperty.Name, viewModelType, path);
        }

        private static void ConfigureSelectedItem(FrameworkElement selector, string selectedItemProperty, Type viewModelType, string path)
        {
            if (HasBinding(selector, selectedItemProperty))
            {
                return;
            }
            var index = path.LastIndexOf('.');
            var baseName = path.Substring(index + 1);
            foreach (var potentialName in DerivePotentialSelectionNames(baseName))
            {
                var property = viewModelType.GetProperty(potentialName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property != null)
                {
                    Binder.Bind(SourceOf(selector), property.Name, selector, selectedItemProperty, true);
                    return;
                }
            }
        }

        /// <summary>
        /// The header of each item of a Pivot or Panorama is the item's DisplayName when no header
        /// template is set; the item views carry their view models, so nothing is to be set here
        /// beyond leaving a template given in the XAML in place.
        /// </summary>
        public static void ApplyHeaderTemplate(FrameworkElement element, DependencyProperty headerTemplateProperty, Type viewModelType)
        {
        }

        /// <summary>
        /// "Items" to "Item", "Stories" to "Story".
        /// </summary>
        public static string Singularize(string name)
        {
            return name.EndsWith("ies", StringComparison.Ordinal)
                ? name.Substring(0, name.Length - 3) + "y"
                : name.TrimEnd('s');
        }

        public static IEnumerable<string> DerivePotentialSelectionNames(string name)
        {
            var singular = Singularize(name);
            return new[] { "Active" + singular, "Selected" + singular, "Current" + singular };
        }

        /// <summary>
        /// The view model the element is bound to: the one being bound now, else its DataContext.
        /// </summary>
        private static object SourceOf(FrameworkElement element)
        {
            return ViewModelBinder.CurrentModel ?? element.DataContext;
        }
    }
}
