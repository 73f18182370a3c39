// Stand-in for Caliburn.Micro's phone platform provider (XamlPlatformProvider): UI-thread work goes
// through the phone's dispatcher, a view counts as loaded when its Loaded event was raised (its
// first-load handler runs once per view), and a view model without a conductor closes by deactivating.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    /// <summary>
    /// The platform provider the phone bootstrapper installs.
    /// </summary>
    public class PhonePlatformProvider : IPlatformProvider
    {
        private static readonly ConditionalWeakTable<FrameworkElement, object> AttachedViews = new ConditionalWeakTable<FrameworkElement, object>();

        private static Dispatcher Dispatcher
        {
            get { return Deployment.Current.Dispatcher; }
        }

        public bool InDesignMode
        {
            get { return false; }
        }

        /// <summary>
        /// Property changes are raised on the UI thread, as Caliburn.Micro 1.x did.
        /// </summary>
        public bool PropertyChangeNotificationsOnUIThread
        {
            get { return true; }
        }

        public void BeginOnUIThread(Action action)
        {
            Dispatcher.BeginInvoke(action);
        }

        public Task OnUIThreadAsync(Func<Task> action)
        {
            if (Dispatcher.CheckAccess())
            {
                return action();
            }
            var completion = new TaskCompletionSource<object>();
            Dispatcher.BeginInvoke(new Action(async () =>
            {
                try
                {
                    await action();
                    completion.SetResult(null);
                }
                catch (Exception e)
                {
                    completion.SetException(e);
                }
            }));
            return completion.Task;
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it.
        /// </summary>
        public void OnUIThread(Action action)
        {
            if (Dispatcher.CheckAccess())
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim(false))
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                }));
                done.Wait();
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        public object GetFirstNonGeneratedView(object view)
        {
            return view;
        }

        /// <summary>
        /// Once per view: the first time a view is attached, runs the handler now when the view is
        /// loaded, otherwise on its first Loaded; a view bound again (a page gone back to) is left be.
        /// </summary>
        public void ExecuteOnFirstLoad(object view, Action<object> handler)
        {
            var element = view as FrameworkElement;
            if (element != null && !AttachedViews.TryAdd(element, null))
            {
                return;
            }
            ExecuteOnLoad(view, handler);
        }

        public void ExecuteOnLayoutUpdated(object view, Action<object> handler)
        {
            ExecuteOnLoad(view, handler);
        }

        /// <summary>
        /// Runs the handler now when the view is loaded, otherwise once on its first Loaded.
        /// </summary>
        private static void ExecuteOnLoad(object view, Action<object> handler)
        {
            var element = view as FrameworkElement;
            if (element == null || View.IsLoaded(element))
            {
                handler(view);
                return;
            }
            View.WhenLoaded(element, () => handler(view));
        }

        /// <summary>
        /// A child of a conductor is closed by its conductor; any other deactivatable view model
        /// is deactivated with close, which closes the page or popup that hosts it.
        /// </summary>
        public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            return cancellationToken =>
            {
                var child = viewModel as IChild;
                if (child != null)
                {
                    var conductor = child.Parent as IConductor;
                    if (conductor != null)
                    {
                        return conductor.CloseItemAsync(viewModel, cancellationToken);
                    }
                }
                var deactivator = viewModel as IDeactivate;
                if (deactivator != null)
                {
                    return deactivator.DeactivateAsync(true, cancellationToken);
                }
                return Task.CompletedTask;
            };
        }
    }
}
