// Stand-in for Caliburn.Micro's phone View helpers: when a view counts as loaded, the view shown for
// a view model (located and bound, or a plain TextBlock of the model's name when it has none) and
// the default item template, whose content shows the view of its item.
using System;
using System.Collections.Generic;
using System.Linq;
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
        /// <summary>
        /// The item template a list bound by convention gets when it has none: a ContentControl that,
        /// once loaded, shows the view of its DataContext (the item).
        /// </summary>
        public static readonly DataTemplate DefaultItemTemplate = new DataTemplate { ContentFactory = CreateItemHost };

        /// <summary>
        /// True when the element has been loaded.
        /// </summary>
        public static bool IsLoaded(FrameworkElement element)
        {
            return element != null && element.IsLoaded;
        }

        /// <summary>
        /// Runs the action once, on the first Loaded of the element.
        /// </summary>
        internal static void WhenLoaded(FrameworkElement element, Action action)
        {
            RoutedEventHandler handler = null;
            handler = (sender, e) =>
            {
                element.Loaded -= handler;
                action();
            };
            element.Loaded += handler;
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
        /// The view of a model: the model itself when it is an element, else its located view bound
        /// to it, or a TextBlock of its DisplayName (or text) when it has no view.
        /// </summary>
        internal static UIElement CreateView(object model)
        {
            var element = model as UIElement;
            if (element != null)
            {
                return element;
            }
            var view = model == null ? null : ViewLocator.TryLocateForModel(model);
            if (view == null)
            {
                var named = model as IHaveDisplayName;
                return new TextBlock { Text = named != null ? named.DisplayName : Convert.ToString(model) };
            }
            ViewModelBinder.Bind(model, view, null);
            return view;
        }

        private static DependencyObject CreateItemHost()
        {
            var host = new ContentControl();
            host.Loaded += (sender, e) =>
            {
                if (host.Content == null)
                {
                    host.Content = CreateView(host.DataContext);
                }
            };
            return host;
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
