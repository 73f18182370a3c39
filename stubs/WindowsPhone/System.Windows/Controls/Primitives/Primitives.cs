// Stand-in for the Windows Phone 8 SDK's System.Windows.Controls.Primitives: ButtonBase (Click, raised
// through RaiseClick), RangeBase (Minimum, Maximum, Value kept within them, ValueChanged), Selector
// (SelectedItem and SelectedIndex kept in step, SelectionChanged) and Popup (IsOpen, Child, and the
// list of open popups the shell shows).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Windows.Controls.Primitives
{
    /// <summary>
    /// RaiseClick is not a member of the SDK's ButtonBase. Here it is the only way to raise Click,
    /// and it does nothing while IsEnabled is false.
    /// </summary>
    public abstract class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>
        /// Clicks the button as a tap would, if it is enabled.
        /// </summary>
        public void RaiseClick()
        {
            if (IsEnabled)
            {
                OnClick();
            }
        }

        protected virtual void OnClick()
        {
            var handler = Click;
            if (handler != null)
            {
                handler(this, new RoutedEventArgs { OriginalSource = this });
            }
        }
    }

    public abstract class RangeBase : Control
    {
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(RangeBase), new PropertyMetadata(1.0, OnRangeChanged));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0, OnValueChanged));

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// The value, kept between Minimum and Maximum.
        /// </summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            // Only this setter clamps the value, so SetValue(ValueProperty, 150) with Maximum 100
            // stores 150 as is, whereas the SDK coerces Value in its property callback. The value
            // asked for is also not kept: with Minimum 0 and Maximum 100, setting 150 stores 100,
            // and raising Maximum to 200 afterwards leaves 100. When Maximum is below Minimum,
            // Minimum serves as the upper bound.
            set { SetValue(ValueProperty, Math.Max(Minimum, Math.Min(Math.Max(Minimum, Maximum), value))); }
        }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        protected virtual void OnValueChanged(double oldValue, double newValue)
        {
            var handler = ValueChanged;
            if (handler != null)
            {
                handler(this, new RoutedPropertyChangedEventArgs<double>(oldValue, newValue));
            }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RangeBase)d).OnValueChanged((double)e.OldValue, (double)e.NewValue);
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var range = (RangeBase)d;
            var value = range.Value;
            if (value < range.Minimum || value > Math.Max(range.Minimum, range.Maximum))
            {
                range.Value = value;
            }
        }
    }

    public abstract class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector), new PropertyMetadata(null, OnSelectedItemChanged));

        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Selector), new PropertyMetadata(-1, OnSelectedIndexChanged));

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        protected virtual void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            var handler = SelectionChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal override void OnItemsChanged()
        {
            base.OnItemsChanged();
            KeepSelection();
        }

        /// <summary>
        /// Mends the selection after the items changed: an item that left the list is dropped.
        /// </summary>
        internal virtual void KeepSelection()
        {
            var selected = SelectedItem;
            if (selected != null && Items.IndexOf(selected) < 0)
            {
                SelectedItem = null;
            }
            SelectedIndex = selected == null ? -1 : Items.IndexOf(selected);
        }

        /// <summary>
        /// Item and index are kept in step by comparing them, so a selection that a handler resets
        /// while the pick is still being handled ends as the handler left it.
        /// </summary>
        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selector = (Selector)d;
            var index = e.NewValue == null ? -1 : selector.Items.IndexOf(e.NewValue);
            if (selector.SelectedIndex != index)
            {
                selector.SelectedIndex = index;
            }
            selector.OnSelectionChanged(new SelectionChangedEventArgs());
        }

        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selector = (Selector)d;
            var index = (int)e.NewValue;
            var item = index >= 0 && index < selector.Items.Count ? selector.Items[index] : null;
            if (!Equals(selector.SelectedItem, item))
            {
                selector.SelectedItem = item;
            }
        }
    }

    /// <summary>
    /// Shows its Child above the page while IsOpen; the shell reads Popup.OpenPopups.
    /// </summary>
    [System.Windows.Markup.ContentProperty("Child")]
    public sealed class Popup : FrameworkElement
    {
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(Popup), new PropertyMetadata(false, OnIsOpenChanged));

        public static readonly DependencyProperty ChildProperty =
            DependencyProperty.Register("Child", typeof(UIElement), typeof(Popup), new PropertyMetadata(null, ContentControl.OnChildChanged));

        private static readonly List<Popup> Open = new List<Popup>();

        /// <summary>
        /// The popups open now, in the order they opened.
        /// </summary>
        public static IList<Popup> OpenPopups
        {
            get
            {
                lock (Open)
                {
                    return Open.ToArray();
                }
            }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public UIElement Child
        {
            get { return (UIElement)GetValue(ChildProperty); }
            set { SetValue(ChildProperty, value); }
        }

        internal override IEnumerable<UIElement> ChildElements
        {
            get { return OneChild(Child); }
        }

        internal override Size MeasureContent()
        {
            return LargestChild();
        }

        /// <summary>
        /// Unlike the SDK's Popup, which has Opened and Closed events, this stub has neither.
        /// Opening and closing instead raise the popup's own Loaded and Unloaded and add it to, or
        /// remove it from, OpenPopups.
        /// </summary>
        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var popup = (Popup)d;
            if ((bool)e.NewValue)
            {
                lock (Open)
                {
                    Open.Add(popup);
                }
                popup.RaiseLoaded();
            }
            else
            {
                lock (Open)
                {
                    Open.Remove(popup);
                }
                popup.RaiseUnloaded();
            }
        }
    }
}
