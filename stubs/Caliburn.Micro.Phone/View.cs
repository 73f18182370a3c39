// Stand-in for Caliburn.Micro's phone View helpers: when a view counts as loaded, and the views of
// the items of a list (each item's view is located like any view, or is a plain TextBlock of the
// item's text when it has none). A view made for an item has the list as its owner: it is loaded
// when the list is.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    /// <summary>
    /// Loaded state, item views and task observation for the phone part.
    /// </summary>
    public static class View
    {
        private static readonly ConditionalWeakTable<FrameworkElement, FrameworkElement> Owners =
            new ConditionalWeakTable<FrameworkElement, FrameworkElement>();

        private static readonly ConditionalWeakTable<FrameworkElement, List<KeyValuePair<object, UIElement>>> ItemViews =
            new ConditionalWeakTable<FrameworkElement, List<KeyValuePair<object, UIElement>>>();

        /// <summary>
        /// The list whose item this view shows, or null.
        /// </summary>
        public static FrameworkElement GetOwner(FrameworkElement view)
        {
            FrameworkElement owner;
            return view != null && Owners.TryGetValue(view, out owner) ? owner : null;
        }

        /// <summary>
        /// True when the element, or the list that shows it as an item, has been loaded.
        /// </summary>
        public static bool IsLoaded(FrameworkElement element)
        {
            for (var e = element; e != null; e = GetOwner(e))
            {
                if (e.IsLoaded)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs the action once, on the first Loaded of the element or of a list that owns it.
        /// </summary>
        internal static void WhenLoaded(FrameworkElement element, Action action)
        {
            var done = false;
            RoutedEventHandler handler = (sender, e) =>
            {
                if (!done)
                {
                    done = true;
                    action();
                }
            };
            for (var e = element; e != null; e = GetOwner(e))
            {
                e.Loaded += handler;
            }
        }

        /// <summary>
        /// Raises Loaded on a view that has just been shown, unless the host already did.
        /// </summary>
        internal static void ShowLoaded(object view)
        {
            var element = view as FrameworkElement;
            if (element != null && !element.IsLoaded)
            {
                element.RaiseLoaded();
            }
        }

        /// <summary>
        /// The view shown for an item of a list, or null.
        /// </summary>
        public static UIElement GetItemView(FrameworkElement itemsControl, object item)
        {
            List<KeyValuePair<object, UIElement>> views;
            if (itemsControl == null || !ItemViews.TryGetValue(itemsControl, out views))
            {
                return null;
            }
            return views.FirstOrDefault(x => ReferenceEquals(x.Key, item)).Value;
        }

        /// <summary>
        /// The views of a list's items, in the items' order.
        /// </summary>
        public static IList<UIElement> GetItemViews(FrameworkElement itemsControl)
        {
            List<KeyValuePair<object, UIElement>> views;
            if (itemsControl == null || !ItemViews.TryGetValue(itemsControl, out views))
            {
                return new List<UIElement>();
            }
            return views.Select(x => x.Value).ToList();
        }

        /// <summary>
        /// Makes the views of the items now in the list, keeping those already made.
        /// </summary>
        internal static void UpdateItemViews(FrameworkElement itemsControl, IEnumerable items)
        {
            var old = ItemViews.GetValue(itemsControl, x => new List<KeyValuePair<object, UIElement>>());
            var views = new List<KeyValuePair<object, UIElement>>();
            if (items != null)
            {
                foreach (var item in items.Cast<object>().ToList())
                {
                    var kept = old.FirstOrDefault(x => ReferenceEquals(x.Key, item));
                    if (kept.Value != null)
                    {
                        old.Remove(kept);
                        views.Add(kept);
                    }
                    else
                    {
                        views.Add(new KeyValuePair<object, UIElement>(item, CreateItemView(item, itemsControl)));
                    }
                }
            }
            old.Clear();
            old.AddRange(views);
        }

        private static UIElement CreateItemView(object item, FrameworkElement owner)
        {
            var element = item as UIElement;
            if (element != null)
            {
                return element;
            }
            var viewType = item == null ? null : ViewLocator.LocateTypeForModelType(item.GetType(), null, null);
            UIElement view = viewType == null
                ? new TextBlock { Text = Convert.ToString(item) }
                : ViewLocator.LocateForModel(item, null, null);
            var frameworkElement = view as FrameworkElement;
            if (frameworkElement != null)
            {
                Owners.AddOrUpdate(frameworkElement, owner);
                frameworkElement.DataContext = item;
            }
            if (viewType != null)
            {
                ViewModelBinder.Bind(item, view, null);
            }
            return view;
        }

        /// <summary>
        /// Lets a failure of an asynchronous activation or action surface: at once when the task
        /// has already ended, else on the UI thread as an unhandled exception.
        /// </summary>
        internal static void Observe(Task task)
        {
            if (task == null || task.IsCanceled)
            {
                return;
            }
            if (task.IsCompleted)
            {
                task.GetAwaiter().GetResult();
                return;
            }
            task.ContinueWith(t =>
            {
                var error = t.Exception.InnerException;
                Deployment.Current.Dispatcher.BeginInvoke(new Action(() => ExceptionDispatchInfo.Capture(error).Throw()));
            }, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
