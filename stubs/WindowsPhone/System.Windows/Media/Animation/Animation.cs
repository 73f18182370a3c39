// Stand-in for the Windows Phone 8 SDK's System.Windows.Media.Animation (Timeline, TimelineCollection,
// Storyboard, DoubleAnimation, RepeatBehavior) and System.Windows.PropertyPath. Nothing moves over
// time: Begin sets each animation's target property to its end value at once (through SetValue, so
// change callbacks run) and raises Completed on the UI thread; a storyboard repeating forever never
// completes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows
{
    /// <summary>
    /// The property an animation targets: a DependencyProperty, or a path such as
    /// "(UIElement.Projection).(PlaneProjection.RotationY)".
    /// </summary>
    public sealed class PropertyPath : DependencyObject
    {
        public PropertyPath(object parameter)
        {
            Parameter = parameter;
            var dp = parameter as DependencyProperty;
            Path = dp != null ? "(" + dp.OwnerType.Name + "." + dp.Name + ")" : Convert.ToString(parameter);
        }

        public PropertyPath(string path, params object[] pathParameters)
        {
            Path = path;
            Parameter = pathParameters != null && pathParameters.Length == 1 && path == "(0)" ? pathParameters[0] : path;
        }

        public string Path { get; private set; }

        internal object Parameter { get; private set; }

        /// <summary>
        /// Sets the value at the end of the path, starting from the target.
        /// </summary>
        internal void SetValue(DependencyObject target, object value)
        {
            var dp = Parameter as DependencyProperty;
            if (dp != null)
            {
                target.SetValue(dp, value);
                return;
            }
            // "(UIElement.Projection).(PlaneProjection.RotationY)" gives owner/name pairs; a plain
            // "Opacity" gives the name alone.
            var names = new List<string>();
            foreach (var part in Path.Split(new[] { ")." }, StringSplitOptions.RemoveEmptyEntries))
            {
                var name = part.Trim('(', ')');
                var dot = name.LastIndexOf('.');
                names.Add(dot >= 0 ? name.Substring(dot + 1) : name);
            }
            object current = target;
            for (var i = 0; i < names.Count - 1 && current != null; i++)
            {
                var property = current.GetType().GetProperty(names[i]);
                current = property == null ? null : property.GetValue(current, null);
            }
            if (current == null)
            {
                throw new InvalidOperationException("Cannot resolve TargetProperty " + Path + " on " + target.GetType().Name);
            }
            var last = names[names.Count - 1];
            var field = current.GetType().GetField(last + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            var owner = current as DependencyObject;
            if (field != null && owner != null)
            {
                owner.SetValue((DependencyProperty)field.GetValue(null), value);
                return;
            }
            var clr = current.GetType().GetProperty(last);
            if (clr == null)
            {
                throw new InvalidOperationException("Cannot resolve TargetProperty " + Path + " on " + current.GetType().Name);
            }
            clr.SetValue(current, value, null);
        }
    }
}

namespace System.Windows.Media.Animation
{
    public struct RepeatBehavior
    {
        public RepeatBehavior(double count)
            : this()
        {
            Count = count;
        }

        public static RepeatBehavior Forever
        {
            get { return new RepeatBehavior { IsForever = true }; }
        }

        public double Count { get; private set; }

        internal bool IsForever { get; private set; }
    }

    public abstract class Timeline : DependencyObject
    {
        /// <summary>
        /// Duration and a finite RepeatBehavior.Count are never read. Completed follows Begin at
        /// the next dispatcher turn whatever their values, where Silverlight would wait out the
        /// duration and each repeat.
        /// </summary>
        public Duration Duration { get; set; } = Duration.Automatic;
        public RepeatBehavior RepeatBehavior { get; set; } = new RepeatBehavior(1);

        public event EventHandler Completed;

        internal void RaiseCompleted()
        {
            var handler = Completed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sets the target's property to the animation's end value.
        /// </summary>
        internal virtual void Apply(DependencyObject target, PropertyPath path)
        {
        }

        /// <summary>
        /// The resource dictionary holding this timeline; its owner resolves Storyboard.TargetName.
        /// </summary>
        internal ResourceDictionary Dictionary { get; set; }

        internal FrameworkElement NameScope
        {
            get { return Dictionary == null ? null : Dictionary.Owner; }
        }
    }

    public sealed class TimelineCollection : List<Timeline>
    {
    }

    public sealed class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }

        /// <summary>
        /// From is never read, and with To unset the property keeps its value. Silverlight's
        /// DoubleAnimation with only From would run back to the base value.
        /// </summary>
        internal override void Apply(DependencyObject target, PropertyPath path)
        {
            if (To != null)
            {
                // Writes a local value through SetValue, so the property keeps the end value after
                // the run. In Silverlight an animation's value sits above the local value and
                // leaves the local value untouched.
                path.SetValue(target, To.Value);
            }
        }
    }

    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        public static readonly DependencyProperty TargetNameProperty =
            DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), new PropertyMetadata(null));

        public static readonly DependencyProperty TargetPropertyProperty =
            DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), new PropertyMetadata(null));

        private static readonly DependencyProperty TargetProperty =
            DependencyProperty.RegisterAttached("Target", typeof(DependencyObject), typeof(Storyboard), new PropertyMetadata(null));

        private readonly TimelineCollection _children = new TimelineCollection();
        private int _run;

        public TimelineCollection Children
        {
            get { return _children; }
        }

        public static void SetTarget(Timeline timeline, DependencyObject target)
        {
            timeline.SetValue(TargetProperty, target);
        }

        public static void SetTargetName(Timeline element, string name)
        {
            element.SetValue(TargetNameProperty, name);
        }

        public static string GetTargetName(Timeline element)
        {
            return (string)element.GetValue(TargetNameProperty);
        }

        public static void SetTargetProperty(Timeline element, PropertyPath path)
        {
            element.SetValue(TargetPropertyProperty, path);
        }

        public static PropertyPath GetTargetProperty(Timeline element)
        {
            return (PropertyPath)element.GetValue(TargetPropertyProperty);
        }

        /// <summary>
        /// Sets every child's target to its end value, then raises Completed on the UI thread
        /// (never for a storyboard that repeats forever).
        /// </summary>
        public void Begin()
        {
            foreach (var child in _children)
            {
                var target = (DependencyObject)child.GetValue(TargetProperty) ?? (DependencyObject)GetValue(TargetProperty);
                var name = GetTargetName(child) ?? GetTargetName(this);
                if (target == null && name != null)
                {
                    var scope = child.NameScope ?? NameScope;
                    target = scope == null ? null : scope.FindName(name) as DependencyObject;
                }
                var path = GetTargetProperty(child) ?? GetTargetProperty(this);
                if (target == null || path == null)
                {
                    throw new InvalidOperationException("Cannot resolve the storyboard's target.");
                }
                child.Apply(target, path);
            }
            var run = ++_run;
            if (RepeatBehavior.IsForever || _children.Any(c => c.RepeatBehavior.IsForever))
            {
                return;
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (run != _run)
                {
                    return;
                }
                foreach (var child in _children)
                {
                    child.RaiseCompleted();
                }
                RaiseCompleted();
            }));
        }

        /// <summary>
        /// Stops the storyboard; a Completed not yet raised is dropped.
        /// </summary>
        public void Stop()
        {
            // Only drops a pending Completed; the values Begin set stay. In Silverlight, Stop
            // returns the animated properties to their values from before the animation.
            _run++;
        }
    }
}
