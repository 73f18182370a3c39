// Stand-in for the Windows Phone 8 runtime's XAML parser (what Application.LoadComponent and
// XamlReader.Load ran on the phone): it reads a .xaml embedded in the app and builds its elements
// by reflection: xmlns mappings (the presentation namespace and clr-namespace), elements created
// with their parameterless constructor, attributes converted to the property type, property
// elements, attached properties (the owner's static SetX), content properties, resources with
// x:Key, {StaticResource} (the elements' resources, then the application's with the theme), x:Name
// registered in the root's name scope, {Binding Path, Mode} on
// dependency properties (FrameworkElement.SetBinding), and data templates kept as markup to build
// on LoadContent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Xml;
using System.Xml.Linq;

namespace WindowsPhone.Xaml
{
    /// <summary>
    /// Builds element trees from XAML markup.
    /// </summary>
    public static class XamlLoader
    {
        private const string PresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string ClrNamespacePrefix = "clr-namespace:";
        private const string ComponentMarker = ";component/";

        /// <summary>
        /// The CLR namespaces the presentation xmlns stands for, searched in this order.
        /// </summary>
        private static readonly string[] DefaultNamespaces =
        {
            "System.Windows.Controls", "System.Windows", "System.Windows.Media", "System.Windows.Media.Animation"
        };

        private static readonly Dictionary<XName, Type> TypeCache = new Dictionary<XName, Type>();
        private static readonly object CacheLock = new object();

        #region Public

        /// <summary>
        /// Reads the XAML embedded in the component's assembly under the path after "component/" of
        /// the URI and applies it to the existing component (the root element's attributes and
        /// content go to it).
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }
            if (resourceLocator == null)
            {
                throw new ArgumentNullException("resourceLocator");
            }
            var location = resourceLocator.OriginalString;
            var marker = location.IndexOf(ComponentMarker, StringComparison.OrdinalIgnoreCase);
            // Only the path after ";component/" is read here, and the resource is looked up in the
            // component's own assembly. The phone's Application.LoadComponent also takes the
            // assembly named in front of ";component" in the URI.
            var path = (marker >= 0 ? location.Substring(marker + ComponentMarker.Length) : location).TrimStart('/');
            var assembly = component.GetType().Assembly;
            using (var stream = assembly.GetManifestResourceStream(path))
            {
                if (stream == null)
                {
                    throw new IOException("The XAML resource '" + path + "' is not embedded in " + assembly.GetName().Name + ".");
                }
                var document = XDocument.Load(stream, LoadOptions.SetLineInfo);
                new Builder(path, component).BuildRoot(document.Root);
            }
        }

        /// <summary>
        /// Builds the element tree of the markup and answers its root (x:Class is not honoured:
        /// the root is the element's own type).
        /// </summary>
        public static object Load(string xaml)
        {
            var document = XDocument.Parse(xaml, LoadOptions.SetLineInfo);
            return new Builder("markup", null).BuildRoot(document.Root);
        }

        #endregion

        #region Resources and types

        /// <summary>
        /// The CLR type an element name stands for.
        /// </summary>
        private static Type ResolveType(XName name)
        {
            lock (CacheLock)
            {
                Type type;
                if (TypeCache.TryGetValue(name, out type))
                {
                    return type;
                }
                var ns = name.NamespaceName;
                IEnumerable<string> candidates;
                if (ns == PresentationNamespace)
                {
                    candidates = DefaultNamespaces.Select(n => n + "." + name.LocalName);
                }
                else if (ns.StartsWith(ClrNamespacePrefix, StringComparison.Ordinal))
                {
                    // The assembly= part is ignored: the namespace is searched in every loaded assembly.
                    var clrNamespace = ns.Substring(ClrNamespacePrefix.Length).Split(';')[0].Trim();
                    candidates = new[] { clrNamespace + "." + name.LocalName };
                }
                else
                {
                    candidates = new string[0];
                }
                type = FindType(candidates.ToList());
                if (type != null)
                {
                    TypeCache[name] = type;
                }
                return type;
            }
        }

        private static Type FindType(List<string> fullNames)
        {
            var searched = new HashSet<string>();
            var assemblies = new List<Assembly> { typeof(FrameworkElement).Assembly };
            assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());
            // Referenced assemblies not loaded yet are loaded as the search reaches them.
            for (var i = 0; i < assemblies.Count; i++)
            {
                var assembly = assemblies[i];
                if (!searched.Add(assembly.FullName))
                {
                    continue;
                }
                foreach (var fullName in fullNames)
                {
                    var type = assembly.GetType(fullName, false);
                    if (type != null && type.IsPublic)
                    {
                        return type;
                    }
                }
                foreach (var reference in assembly.GetReferencedAssemblies())
                {
                    if (searched.Contains(reference.FullName))
                    {
                        continue;
                    }
                    try
                    {
                        assemblies.Add(Assembly.Load(reference));
                    }
                    catch (IOException)
                    {
                    }
                    catch (BadImageFormatException)
                    {
                    }
                }
            }
            return null;
        }

        private static bool IsMarkupNamespace(string ns)
        {
            return ns == PresentationNamespace || ns.StartsWith(ClrNamespacePrefix, StringComparison.Ordinal);
        }

        #endregion

        #region Builder

        /// <summary>
        /// Builds one XAML document (or one template's content) with its own name scope.
        /// </summary>
        private sealed class Builder
        {
            private readonly string _source;
            private object _root;
            // The objects being built, outermost first: where {StaticResource} looks for resources.
            private readonly List<object> _ancestors = new List<object>();

            public Builder(string source, object root)
            {
                _source = source;
                _root = root;
            }

            /// <summary>
            /// A builder for a template's content: its resources are those in scope where the template was written.
            /// </summary>
            private Builder(string source, IEnumerable<object> resourceScope)
                : this(source, (object)null)
            {
                _ancestors.AddRange(resourceScope);
            }

            /// <summary>
            /// Builds the document's root: on the existing component if there is one, else a new object.
            /// </summary>
            public object BuildRoot(XElement element)
            {
                if (_root == null)
                {
                    return Create(element);
                }
                Populate(_root, element);
                return _root;
            }

            private object Create(XElement element)
            {
                var type = ResolveType(element.Name);
                if (type == null)
                {
                    throw Error(element, "Unknown element type '" + element.Name.LocalName + "' (" + element.Name.NamespaceName + ").");
                }
                object instance;
                try
                {
                    instance = Activator.CreateInstance(type);
                }
                catch (TargetInvocationException e)
                {
                    throw Error(element, "Creating " + type.FullName + " failed: " + e.InnerException.Message, e.InnerException);
                }
                catch (MissingMethodException e)
                {
                    throw Error(element, type.FullName + " has no public parameterless constructor.", e);
                }
                if (_root == null)
                {
                    _root = instance;
                }
                var template = instance as DataTemplate;
                if (template != null)
                {
                    SetTemplateContent(template, element);
                    return template;
                }
                Populate(instance, element);
                return instance;
            }

            /// <summary>
            /// Applies an element's attributes, property elements and content to the object.
            /// </summary>
            private void Populate(object target, XElement element)
            {
                _ancestors.Add(target);
                try
                {
                    var name = (string)element.Attribute(XName.Get("Name", XamlNamespace)) ?? (string)element.Attribute("Name");
                    if (!string.IsNullOrEmpty(name))
                    {
                        SetName(target, name);
                    }

                    // Resources first, so the attributes and content can refer to them.
                    var children = element.Elements().Where(e => IsMarkupNamespace(e.Name.NamespaceName)).ToList();
                    foreach (var child in children.Where(IsResourcesElement).ToList())
                    {
                        SetPropertyElement(target, child);
                        children.Remove(child);
                    }

                    foreach (var attribute in element.Attributes())
                    {
                        SetAttribute(target, element, attribute);
                    }

                    // Only child elements become content. Text between tags, as in a TextBlock
                    // holding plain words, is dropped here, whereas the platform's parser gives
                    // such text to the content property.
                    var content = new List<object>();
                    foreach (var childElement in children)
                    {
                        if (childElement.Name.LocalName.Contains('.'))
                        {
                            SetPropertyElement(target, childElement);
                        }
                        else
                        {
                            content.Add(childElement);
                        }
                    }
                    if (content.Count > 0)
                    {
                        SetContent(target, element, content);
                    }
                }
                finally
                {
                    _ancestors.RemoveAt(_ancestors.Count - 1);
                }
            }

            private static bool IsResourcesElement(XElement element)
            {
                return element.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal);
            }

            private void SetName(object target, string name)
            {
                var property = FindProperty(target.GetType(), "Name");
                if (property != null && property.CanWrite && property.PropertyType == typeof(string))
                {
                    property.SetValue(target, name, null);
                }
                var scope = _root as FrameworkElement;
                if (scope != null)
                {
                    scope.RegisterName(name, target);
                }
            }

            #region Attributes

            private void SetAttribute(object target, XElement element, XAttribute attribute)
            {
                if (attribute.IsNamespaceDeclaration)
                {
                    return;
                }
                var ns = attribute.Name.NamespaceName;
                var localName = attribute.Name.LocalName;
                if (ns == XamlNamespace || ns.Length > 0 && !IsMarkupNamespace(ns) || ns.Length == 0 && localName == "Name")
                {
                    // x:Class, x:Name, x:Key ... and design-time attributes (d:, mc:) are not properties.
                    return;
                }
                var dot = localName.IndexOf('.');
                if (dot > 0)
                {
                    var ownerName = XName.Get(localName.Substring(0, dot), ns.Length > 0 ? ns : element.GetDefaultNamespace().NamespaceName);
                    SetQualifiedProperty(target, element, ownerName, localName.Substring(dot + 1), attribute.Value, null);
                    return;
                }
                var property = FindProperty(target.GetType(), localName);
                // An attribute naming an event, such as Click="OnClick", ends up here and throws,
                // since only properties are looked up. On the phone, LoadComponent connects such
                // attributes to the component's handler methods.
                if (property == null || !property.CanWrite)
                {
                    throw Error(element, target.GetType().Name + " has no settable property '" + localName + "'.");
                }
                var binding = ParseBinding(element, attribute.Value);
                if (binding != null)
                {
                    SetBinding(target, element, localName, binding);
                    return;
                }
                object value;
                if (TryEvaluate(element, attribute.Value, property.PropertyType, out value))
                {
                    SetProperty(target, property, value, element);
                }
            }

            /// <summary>
            /// Sets Owner.Property on the target: its own property when the target is an Owner,
            /// otherwise the attached property through the static Owner.SetProperty(target, value).
            /// </summary>
            private void SetQualifiedProperty(object target, XElement element, XName ownerName, string propertyName, string text, XElement valueElement)
            {
                var owner = ResolveType(ownerName);
                if (owner == null)
                {
                    throw Error(element, "Unknown type '" + ownerName.LocalName + "'.");
                }
                var property = owner.IsInstanceOfType(target) ? FindProperty(target.GetType(), propertyName) : null;
                if (property != null)
                {
                    if (valueElement != null)
                    {
                        SetPropertyFromElements(target, property, valueElement);
                    }
                    else
                    {
                        object value;
                        if (TryEvaluate(element, text, property.PropertyType, out value))
                        {
                            SetProperty(target, property, value, element);
                        }
                    }
                    return;
                }

                var setter = owner.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(m => m.Name == "Set" + propertyName && m.GetParameters().Length == 2
                        && m.GetParameters()[0].ParameterType.IsInstanceOfType(target));
                if (setter == null)
                {
                    throw Error(element, "No attached property " + owner.Name + "." + propertyName + " for " + target.GetType().Name + ".");
                }
                var valueType = setter.GetParameters()[1].ParameterType;

                object attachedValue;
                if (valueElement != null)
                {
                    var values = BuildChildren(valueElement);
                    if (values.Count != 1)
                    {
                        throw Error(valueElement, owner.Name + "." + propertyName + " takes one element.");
                    }
                    attachedValue = values[0];
                }
                else if (!TryEvaluate(element, text, valueType, out attachedValue))
                {
                    return;
                }
                setter.Invoke(null, new[] { target, attachedValue });
            }

            private void SetProperty(object target, PropertyInfo property, object value, XElement element)
            {
                try
                {
                    property.SetValue(target, value, null);
                }
                catch (TargetInvocationException e)
                {
                    throw Error(element, "Setting " + property.Name + " failed: " + e.InnerException.Message, e.InnerException);
                }
                catch (ArgumentException e)
                {
                    throw Error(element, "Cannot set " + property.Name + " to " + value + ".", e);
                }
            }

            /// <summary>
            /// The binding an attribute describes ({Binding X}, {Binding X, Mode=TwoWay},
            /// {Binding Path=X, Mode=TwoWay}), or null when it is no {Binding}.
            /// </summary>
            private Binding ParseBinding(XElement element, string text)
            {
                var trimmed = text.Trim();
                if (!trimmed.StartsWith("{Binding", StringComparison.Ordinal) || !trimmed.EndsWith("}", StringComparison.Ordinal)
                    || trimmed.Length > 9 && !char.IsWhiteSpace(trimmed[8]))
                {
                    return null;
                }
                var binding = new Binding(string.Empty);
                var parts = trimmed.Substring(8, trimmed.Length - 9).Split(',');
                for (var i = 0; i < parts.Length; i++)
                {
                    var part = parts[i].Trim();
                    var equals = part.IndexOf('=');
                    var key = equals < 0 ? (i == 0 ? "Path" : null) : part.Substring(0, equals).Trim();
                    var value = equals < 0 ? part : part.Substring(equals + 1).Trim();
                    if (key == "Path")
                    {
                        binding.Path = new PropertyPath(value);
                    }
                    else if (key == "Mode" && Enum.IsDefined(typeof(BindingMode), value))
                    {
                        binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), value);
                    }
                    else if (part.Length > 0)
                    {
                        // Converter, ElementName, Source, StringFormat and the other Binding
                        // settings throw here, while the platform's parser accepts them.
                        throw Error(element, "The stand-in's {Binding} takes a path and Mode=OneWay or TwoWay, not '" + part + "'.");
                    }
                }
                return binding;
            }

            /// <summary>
            /// Binds the property, which a static [Name]Property field of the element's type backs.
            /// </summary>
            private void SetBinding(object target, XElement element, string propertyName, Binding binding)
            {
                var field = target.GetType().GetField(propertyName + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                var dependencyProperty = field == null ? null : field.GetValue(null) as DependencyProperty;
                var frameworkElement = target as FrameworkElement;
                if (dependencyProperty == null || frameworkElement == null)
                {
                    throw Error(element, target.GetType().Name + "." + propertyName + " is no dependency property to bind.");
                }
                frameworkElement.SetBinding(dependencyProperty, binding);
            }

            /// <summary>
            /// The value of an attribute for a property of the given type: markup extensions
            /// ({StaticResource K}) or the text converted. False for extensions the
            /// stand-in leaves out.
            /// </summary>
            private bool TryEvaluate(XElement element, string text, Type type, out object value)
            {
                value = null;
                var trimmed = text.Trim();
                if (!trimmed.StartsWith("{", StringComparison.Ordinal) || !trimmed.EndsWith("}", StringComparison.Ordinal))
                {
                    value = Convert(element, text, type);
                    return true;
                }
                var body = trimmed.Substring(1, trimmed.Length - 2).Trim();
                var space = body.IndexOf(' ');
                var extension = space < 0 ? body : body.Substring(0, space);
                var argument = space < 0 ? string.Empty : body.Substring(space + 1).Trim();
                if (extension == "StaticResource")
                {
                    value = FindResource(element, argument);
                    return true;
                }
                // Any other extension, such as {x:Null}, {TemplateBinding} or {RelativeSource},
                // makes the caller leave the property unchanged. The phone's parser applies them
                // instead, for example setting the property to null for {x:Null}.
                return false;
            }

            private object FindResource(XElement element, string key)
            {
                for (var i = _ancestors.Count - 1; i >= 0; i--)
                {
                    var resources = ResourcesOf(_ancestors[i]);
                    if (resources != null && resources.Contains(key))
                    {
                        return resources[key];
                    }
                }
                var application = Application.Current;
                if (application != null && application.Resources != null && application.Resources.Contains(key))
                {
                    return application.Resources[key];
                }
                throw Error(element, "Cannot find a resource with the key '" + key + "'.");
            }

            private static ResourceDictionary ResourcesOf(object holder)
            {
                var dictionary = holder as ResourceDictionary;
                if (dictionary != null)
                {
                    return dictionary;
                }
                var property = FindProperty(holder.GetType(), "Resources");
                if (property == null || property.PropertyType != typeof(ResourceDictionary) || property.GetIndexParameters().Length > 0)
                {
                    return null;
                }
                return (ResourceDictionary)property.GetValue(holder, null);
            }

            #endregion

            #region Children

            /// <summary>
            /// A property element: Type.Property with the value (or the items) as its content.
            /// </summary>
            private void SetPropertyElement(object target, XElement propertyElement)
            {
                var localName = propertyElement.Name.LocalName;
                var dot = localName.LastIndexOf('.');
                var ownerName = XName.Get(localName.Substring(0, dot), propertyElement.Name.NamespaceName);
                SetQualifiedProperty(target, propertyElement, ownerName, localName.Substring(dot + 1), null, propertyElement);
            }

            private void SetPropertyFromElements(object target, PropertyInfo property, XElement propertyElement)
            {
                var current = property.CanRead ? property.GetValue(target, null) : null;
                if (current != null && (current is IDictionary || IsCollection(current)))
                {
                    // Items of a collection or dictionary the property already holds.
                    _ancestors.Add(current);
                    try
                    {
                        AddItems(current, propertyElement, propertyElement.Elements().Where(e => IsMarkupNamespace(e.Name.NamespaceName)).Cast<object>().ToList());
                    }
                    finally
                    {
                        _ancestors.RemoveAt(_ancestors.Count - 1);
                    }
                    return;
                }
                var values = BuildChildren(propertyElement);
                if (values.Count != 1)
                {
                    throw Error(propertyElement, property.Name + " takes one element.");
                }
                SetProperty(target, property, values[0], propertyElement);
            }

            private List<object> BuildChildren(XElement parent)
            {
                var values = new List<object>();
                foreach (var child in parent.Elements().Where(e => IsMarkupNamespace(e.Name.NamespaceName)))
                {
                    values.Add(Create(child));
                }
                return values;
            }

            /// <summary>
            /// The content of an element: into its [ContentProperty], or its own items.
            /// </summary>
            private void SetContent(object target, XElement element, List<object> content)
            {
                var attribute = (ContentPropertyAttribute)Attribute.GetCustomAttribute(target.GetType(), typeof(ContentPropertyAttribute), true);
                if (attribute == null)
                {
                    if (target is IDictionary || IsCollection(target))
                    {
                        AddItems(target, element, content);
                        return;
                    }
                    throw Error(element, target.GetType().Name + " takes no content.");
                }
                var property = FindProperty(target.GetType(), attribute.Name);
                if (property == null)
                {
                    throw Error(element, target.GetType().Name + " has no content property " + attribute.Name + ".");
                }
                var current = property.CanRead ? property.GetValue(target, null) : null;
                var itemType = ResolveType(((XElement)content[0]).Name) ?? typeof(object);
                // One item that fits the property is its value; else the items go into the collection it holds.
                var single = content.Count == 1 && property.CanWrite && property.PropertyType.IsAssignableFrom(itemType);
                if (!single && current != null && (current is IDictionary || IsCollection(current)))
                {
                    AddItems(current, element, content);
                    return;
                }
                if (content.Count != 1)
                {
                    throw Error(element, target.GetType().Name + "." + property.Name + " takes one element.");
                }
                SetProperty(target, property, Create((XElement)content[0]), element);
            }

            private void AddItems(object collection, XElement element, List<object> content)
            {
                foreach (var item in content)
                {
                    var childElement = item as XElement;
                    var value = childElement != null ? Create(childElement) : item;
                    var dictionary = collection as IDictionary;
                    if (dictionary != null)
                    {
                        var key = childElement == null ? null : (object)(string)childElement.Attribute(XName.Get("Key", XamlNamespace));
                        if (key == null)
                        {
                            throw Error(childElement ?? element, "A resource needs an x:Key.");
                        }
                        dictionary[key] = value;
                        continue;
                    }
                    ((IList)collection).Add(value);
                }
            }

            private static bool IsCollection(object value)
            {
                return value is IList;
            }

            /// <summary>
            /// A data template keeps its content's markup and builds it anew, in its own name
            /// scope, each time LoadContent is called.
            /// </summary>
            private void SetTemplateContent(DataTemplate template, XElement element)
            {
                var source = _source;
                var resourceScope = _ancestors.ToList();
                var content = element.Elements().FirstOrDefault(e => IsMarkupNamespace(e.Name.NamespaceName) && !e.Name.LocalName.Contains('.'));
                if (content == null)
                {
                    return;
                }
                template.ContentFactory = () => (DependencyObject)new Builder(source, resourceScope).Create(content);
            }

            #endregion

            #region Conversion

            /// <summary>
            /// Converts attribute text to a property type.
            /// </summary>
            private object Convert(XElement element, string text, Type type)
            {
                try
                {
                    return ConvertText(element, text, type);
                }
                catch (FormatException e)
                {
                    throw Error(element, "'" + text + "' is not a " + type.Name + ".", e);
                }
                catch (OverflowException e)
                {
                    throw Error(element, "'" + text + "' is not a " + type.Name + ".", e);
                }
            }

            private object ConvertText(XElement element, string text, Type type)
            {
                var underlying = Nullable.GetUnderlyingType(type);
                if (underlying != null)
                {
                    type = underlying;
                }
                var culture = CultureInfo.InvariantCulture;
                var trimmed = text.Trim();
                if (type == typeof(string) || type == typeof(object))
                {
                    return text;
                }
                if (type.IsEnum)
                {
                    return Enum.Parse(type, trimmed, true);
                }
                if (type == typeof(double))
                {
                    return double.Parse(trimmed, NumberStyles.Float, culture);
                }
                if (type == typeof(bool))
                {
                    return bool.Parse(trimmed);
                }
                if (type.IsPrimitive)
                {
                    return System.Convert.ChangeType(trimmed, type, culture);
                }
                if (type == typeof(Uri))
                {
                    return new Uri(trimmed, UriKind.RelativeOrAbsolute);
                }
                switch (type.FullName)
                {
                    case "System.Windows.Thickness":
                        {
                            // Only the four-number form "left,top,right,bottom" is read here. The
                            // platform's Thickness conversion also accepts one number for all
                            // sides, or two numbers for horizontal and vertical.
                            var numbers = Numbers(trimmed);
                            return Activator.CreateInstance(type, numbers[0], numbers[1], numbers[2], numbers[3]);
                        }
                    case "System.Windows.GridLength":
                        {
                            // "Auto" or "*".
                            var unitType = type.Assembly.GetType("System.Windows.GridUnitType");
                            // Any text other than "Auto" becomes one star, so "2*" and "100" also
                            // give 1*. The platform's parser reads star weights and pixel widths.
                            var unit = string.Equals(trimmed, "Auto", StringComparison.OrdinalIgnoreCase) ? "Auto" : "Star";
                            return Activator.CreateInstance(type, 1.0, Enum.Parse(unitType, unit));
                        }
                    case "System.Windows.Duration":
                        // Only TimeSpan text is read, so "Automatic" and "Forever" fail here,
                        // although the platform's Duration conversion accepts both.
                        return Activator.CreateInstance(type, TimeSpan.Parse(trimmed, culture));
                    case "System.Windows.Media.Brush":
                        {
                            var brushType = type.Assembly.GetType("System.Windows.Media.SolidColorBrush");
                            var colorType = type.Assembly.GetType("System.Windows.Media.Color");
                            return Activator.CreateInstance(brushType, ParseColor(colorType, trimmed));
                        }
                }

                // A named value: a static property of the type itself (RepeatBehavior.Forever).
                var named = type.GetProperty(trimmed, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (named != null && named.PropertyType == type)
                {
                    return named.GetValue(null, null);
                }
                // A type built from its text (PropertyPath).
                var constructor = type.GetConstructor(new[] { typeof(object) });
                // Type converters named by a [TypeConverter] attribute are not consulted here,
                // unlike the platform's parser, which uses them for custom property types.
                if (constructor != null)
                {
                    return constructor.Invoke(new object[] { text });
                }
                throw Error(element, "Cannot convert '" + text + "' to " + type.FullName + ".");
            }

            private static double[] Numbers(string text)
            {
                return text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
            }

            private Exception Error(XElement element, string message, Exception inner = null)
            {
                var lineInfo = (IXmlLineInfo)element;
                var where = _source + (lineInfo != null && lineInfo.HasLineInfo() ? " line " + lineInfo.LineNumber : string.Empty);
                return new InvalidOperationException("XAML " + where + ": " + message, inner);
            }

            #endregion
        }

        #endregion

        #region Shared helpers

        /// <summary>
        /// The most derived public instance property of that name (a "new" property hides the base one).
        /// </summary>
        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    return property;
                }
            }
            return null;
        }

        /// <summary>
        /// A color by its name in Colors.
        /// </summary>
        private static object ParseColor(Type colorType, string text)
        {
            var named = colorType.Assembly.GetType("System.Windows.Media.Colors");
            // Only names from Colors work here. The platform's brush conversion also reads hex
            // colours such as "#FF0000FF".
            var property = named.GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (property == null)
            {
                throw new FormatException("Unknown color " + text + ".");
            }
            return property.GetValue(null, null);
        }

        #endregion
    }
}
