// Stand-in for Caliburn.Micro's ViewModelBinder on the phone: attaches a view to its view model and
// binds by x:Name. An element named as a view model method invokes it on the element's event (a
// button's Click), enabled by the Can<Method> guard property; a method that returns results runs
// them as a coroutine. An element named as a property is bound by its element convention. An
// application bar AppBarButton invokes the method its Message names.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Phone.Controls;

namespace Caliburn.Micro
{
    /// <summary>
    /// Binds views to view models by name.
    /// </summary>
    public static class ViewModelBinder
    {
        private static readonly ConditionalWeakTable<object, object> ConventionsApplied = new ConditionalWeakTable<object, object>();

        [ThreadStatic]
        private static object _currentModel;

        /// <summary>
        /// The view model whose view is being bound now, or null.
        /// </summary>
        public static object CurrentModel
        {
            get { return _currentModel; }
        }

        /// <summary>
        /// Sets the view's DataContext, attaches the view to the view model and, once per view,
        /// binds the view's named elements to the view model's methods and properties.
        /// </summary>
        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            var element = view as FrameworkElement;
            if (element != null)
            {
                element.DataContext = viewModel;
            }
            var viewAware = viewModel as IViewAware;
            if (viewAware != null)
            {
                viewAware.AttachView(view, context);
            }
            object applied;
            if (element == null || ConventionsApplied.TryGetValue(element, out applied))
            {
                return;
            }
            ConventionsApplied.Add(element, viewModel);

            var previous = _currentModel;
            _currentModel = viewModel;
            try
            {
                var bound = new HashSet<object>();
                BindActions(viewModel, element, bound);
                BindAppBar(viewModel, element, bound);
                BindProperties(viewModel, element, bound);
            }
            finally
            {
                _currentModel = previous;
            }
        }

        private static void BindActions(object viewModel, FrameworkElement view, HashSet<object> bound)
        {
            var methods = viewModel.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => !m.IsSpecialName && m.DeclaringType != typeof(object) && !m.ContainsGenericParameters)
                .GroupBy(m => m.Name)
                .Select(g => g.OrderBy(m => m.GetParameters().Length).First());
            foreach (var method in methods)
            {
                var target = view.FindName(method.Name);
                if (target == null || bound.Contains(target))
                {
                    continue;
                }
                string eventName;
                if (target is Microsoft.Phone.Shell.ApplicationBarIconButton)
                {
                    eventName = "Click";
                }
                else
                {
                    var convention = ConventionManager.GetElementConvention(target.GetType());
                    eventName = convention == null ? null : convention.EventName;
                }
                if (eventName != null && BindAction(viewModel, method, target, view, eventName))
                {
                    bound.Add(target);
                }
            }
        }

        private static void BindAppBar(object viewModel, FrameworkElement view, HashSet<object> bound)
        {
            var page = view as PhoneApplicationPage;
            if (page == null || page.ApplicationBar == null)
            {
                return;
            }
            foreach (var button in page.ApplicationBar.Buttons.OfType<AppBarButton>())
            {
                if (string.IsNullOrEmpty(button.Message) || bound.Contains(button))
                {
                    continue;
                }
                var name = button.Message.Split('(')[0].Trim();
                var method = viewModel.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .Where(m => m.Name == name)
                    .OrderBy(m => m.GetParameters().Length)
                    .FirstOrDefault();
                if (method != null && BindAction(viewModel, method, button, view, "Click"))
                {
                    bound.Add(button);
                }
            }
        }

        private static void BindProperties(object viewModel, FrameworkElement view, HashSet<object> bound)
        {
            var viewModelType = viewModel.GetType();
            var properties = viewModelType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0)
                .GroupBy(p => p.Name)
                .Select(g => g.First());
            foreach (var property in properties)
            {
                var target = view.FindName(property.Name) as FrameworkElement;
                if (target == null || bound.Contains(target))
                {
                    continue;
                }
                var convention = ConventionManager.GetElementConvention(target.GetType());
                if (convention != null && convention.ApplyBinding(viewModelType, property.Name, property, target, convention))
                {
                    bound.Add(target);
                }
            }
        }

        /// <summary>
        /// Invokes the method when the element raises the event, and keeps the element enabled as
        /// the Can guard property says.
        /// </summary>
        private static bool BindAction(object viewModel, MethodInfo method, object target, FrameworkElement view, string eventName)
        {
            var guard = viewModel.GetType().GetProperty("Can" + method.Name, BindingFlags.Public | BindingFlags.Instance);
            if (guard != null && guard.PropertyType != typeof(bool))
            {
                guard = null;
            }
            if (!Binder.AddHandler(target, eventName, e =>
            {
                // The guard is read again on every event here. Caliburn.Micro's ActionMessage does
                // so only when EnforceGuardsDuringInvocation is set, and otherwise relies on
                // IsEnabled alone.
                if (guard == null || (bool)guard.GetValue(viewModel))
                {
                    Invoke(viewModel, method, target, view);
                }
            }))
            {
                return false;
            }
            if (guard != null)
            {
                Action update = () => Binder.SetMember(target, "IsEnabled", guard.GetValue(viewModel));
                update();
                var notifier = viewModel as INotifyPropertyChanged;
                if (notifier != null)
                {
                    notifier.PropertyChanged += (sender, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == guard.Name)
                        {
                            Execute.OnUIThread(update);
                        }
                    };
                }
            }
            return true;
        }

        /// <summary>
        /// Calls the method; parameters take the value of the element of the same name. Results
        /// (IResult, IEnumerable of IResult) run as a coroutine.
        /// </summary>
        private static void Invoke(object viewModel, MethodInfo method, object source, FrameworkElement view)
        {
            var arguments = method.GetParameters().Select(p => ParameterValue(p, view)).ToArray();
            object result;
            try
            {
                result = method.Invoke(viewModel, arguments);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            var context = new CoroutineExecutionContext { Source = source, View = view, Target = viewModel };
            var single = result as IResult;
            if (single != null)
            {
                result = new[] { single };
            }
            var enumerable = result as IEnumerable<IResult>;
            var enumerator = enumerable != null ? enumerable.GetEnumerator() : result as IEnumerator<IResult>;
            if (enumerator != null)
            {
                Coroutine.BeginExecute(enumerator, context);
                return;
            }
            var task = result as Task;
            if (task != null)
            {
                View.Observe(task);
            }
        }

        private static object ParameterValue(ParameterInfo parameter, FrameworkElement view)
        {
            var element = view.FindName(parameter.Name)
                ?? view.FindName(char.ToUpperInvariant(parameter.Name[0]) + parameter.Name.Substring(1));
            if (element != null)
            {
                var convention = ConventionManager.GetElementConvention(element.GetType());
                object value;
                if (convention != null && convention.ParameterProperty != null
                    && Binder.TryConvert(Binder.GetMember(element, convention.ParameterProperty), parameter.ParameterType, out value))
                {
                    return value;
                }
            }
            return parameter.ParameterType.IsValueType ? Activator.CreateInstance(parameter.ParameterType) : null;
        }
    }
}
