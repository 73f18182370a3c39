// Stand-in for Caliburn.Micro's ViewLocator and ViewModelLocator on the phone: a view model
// XViewModel has the view XView (or X, as MainPageViewModel has MainPage) in the same namespace, any
// other model X the view XView, and the other way round; a view with no class of its own (an item
// view) is the XAML of its name embedded in the app; a page's address is its view's path in the
// app, e.g. /Screens/MainPage.xaml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using WindowsPhone.Xaml;

namespace Caliburn.Micro
{
    /// <summary>
    /// Finds and creates the view of a view model.
    /// </summary>
    public static class ViewLocator
    {
        /// <summary>
        /// The view type of a view model type, or null when there is none.
        /// </summary>
        public static Type LocateTypeForModelType(Type modelType, DependencyObject displayLocation, object context)
        {
            return TypeResolver.Find(ViewNames(modelType), modelType.Assembly, typeof(UIElement));
        }

        /// <summary>
        /// The view of a view model: a new instance of its view type (or its view's XAML built), or
        /// a TextBlock saying that no view was found.
        /// </summary>
        public static UIElement LocateForModel(object model, DependencyObject displayLocation, object context)
        {
            return TryLocateForModel(model) ?? new TextBlock { Text = "Cannot find view for " + model.GetType() + "." };
        }

        /// <summary>
        /// The view of the model: an instance of its view type, else its view's XAML built, or null
        /// when it has neither.
        /// </summary>
        internal static UIElement TryLocateForModel(object model)
        {
            var viewType = LocateTypeForModelType(model.GetType(), null, null);
            if (viewType != null)
            {
                return (UIElement)Activator.CreateInstance(viewType);
            }
            var xaml = FindViewXaml(model.GetType());
            return xaml == null ? null : XamlLoader.Load(xaml) as UIElement;
        }

        /// <summary>
        /// The full names the view of a model type may have.
        /// </summary>
        private static List<string> ViewNames(Type modelType)
        {
            var name = modelType.FullName;
            var candidates = new List<string>();
            if (name.EndsWith("ViewModel", StringComparison.Ordinal))
            {
                candidates.Add(name.Substring(0, name.Length - "Model".Length));
                candidates.Add(name.Substring(0, name.Length - "ViewModel".Length));
            }
            else
            {
                candidates.Add(name + "View");
            }
            return candidates;
        }

        /// <summary>
        /// The text of the XAML file named as the model's view (e.g. BookView.xaml), embedded in the
        /// model's assembly or the app's, or null.
        /// </summary>
        private static string FindViewXaml(Type modelType)
        {
            var assemblies = new[] { modelType.Assembly, Application.Current == null ? null : Application.Current.GetType().Assembly };
            foreach (var name in ViewNames(modelType).Select(x => x.Substring(x.LastIndexOf('.') + 1) + ".xaml"))
            {
                foreach (var assembly in assemblies.Where(x => x != null && !x.IsDynamic).Distinct())
                {
                    var resource = assembly.GetManifestResourceNames()
                        .FirstOrDefault(x => x == name || x.EndsWith("/" + name, StringComparison.Ordinal));
                    if (resource != null)
                    {
                        using (var reader = new StreamReader(assembly.GetManifestResourceStream(resource)))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The address of a view inside the app, e.g. /Screens/PageBookView.xaml for
        /// RaccoonReader.Screens.PageBookView in the RaccoonReader assembly.
        /// </summary>
        public static string DeterminePackUriFromType(Type viewModelType, Type viewType)
        {
            var assemblyName = viewType.Assembly.GetName().Name;
            var path = viewType.FullName;
            if (path.StartsWith(assemblyName + ".", StringComparison.Ordinal))
            {
                path = path.Substring(assemblyName.Length);
            }
            var uri = path.Replace(".", "/") + ".xaml";
            var application = Application.Current;
            if (application != null && application.GetType().Assembly != viewType.Assembly)
            {
                return "/" + assemblyName + ";component" + uri;
            }
            return uri;
        }
    }

    /// <summary>
    /// Finds and creates the view model of a view.
    /// </summary>
    public static class ViewModelLocator
    {
        /// <summary>
        /// The view model type of a view type (XView or X to XViewModel), or null.
        /// </summary>
        public static Type LocateTypeForViewType(Type viewType, bool searchForInterface)
        {
            var name = viewType.FullName;
            var candidates = new List<string>();
            if (name.EndsWith("View", StringComparison.Ordinal))
            {
                candidates.Add(name + "Model");
            }
            candidates.Add(name + "ViewModel");
            return TypeResolver.Find(candidates, viewType.Assembly, null);
        }

        /// <summary>
        /// The view model of a view: the view's DataContext when it has one (a page shown again),
        /// else a new one from the container.
        /// </summary>
        public static object LocateForView(object view)
        {
            var element = view as FrameworkElement;
            if (element != null && element.DataContext != null)
            {
                return element.DataContext;
            }
            var modelType = LocateTypeForViewType(view.GetType(), false);
            return modelType == null ? null : IoC.GetInstance(modelType, null);
        }
    }

    /// <summary>
    /// Looks types up by full name, in the given assembly first and then in the loaded ones.
    /// </summary>
    internal static class TypeResolver
    {
        public static Type Find(IEnumerable<string> fullNames, Assembly first, Type mustDeriveFrom)
        {
            var assemblies = new[] { first }.Concat(AppDomain.CurrentDomain.GetAssemblies().Where(x => x != first && !x.IsDynamic)).ToList();
            foreach (var name in fullNames)
            {
                foreach (var assembly in assemblies)
                {
                    var type = assembly.GetType(name, false);
                    if (type != null && !type.IsAbstract && (mustDeriveFrom == null || mustDeriveFrom.IsAssignableFrom(type)))
                    {
                        return type;
                    }
                }
            }
            return null;
        }
    }
}
