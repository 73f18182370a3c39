// Stand-in for the Windows Phone 8 SDK's System.Windows.FrameworkElement and its helpers
// (RoutedEventArgs, RoutedEventHandler, SizeChangedEventArgs/Handler): size, margin, alignment, name,
// tag, DataContext (inherited from the Parent when unset), Parent, Resources, Style, name scopes
// (RegisterName/FindName), Loaded, SizeChanged and data bindings (SetBinding,
// GetBindingExpression), which follow the DataContext. A size not set is taken from the
// content (TextBlock, Image) or stretched from the parent; no real layout runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace System.Windows
{
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; set; }
    }

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        public SizeChangedEventArgs(Size newSize)
        {
            NewSize = newSize;
        }

        public Size NewSize { get; private set; }
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty HeightProperty =
            DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty MarginProperty =
            DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), new PropertyMetadata(new Thickness()));

        public static readonly DependencyProperty DataContextProperty =
            DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), new PropertyMetadata(null));

        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty TagProperty =
            DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), new PropertyMetadata(null));

        public static readonly DependencyProperty StyleProperty =
            DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement), new PropertyMetadata(null));

        public static readonly DependencyProperty HorizontalAlignmentProperty =
            DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));

        public static readonly DependencyProperty VerticalAlignmentProperty =
            DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));

        private readonly Dictionary<string, object> _names = new Dictionary<string, object>();
        private Dictionary<DependencyProperty, BindingExpression> _bindings;
        private ResourceDictionary _resources;
        private UIElement _parent;

        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }

        public double MinWidth { get; set; }
        public double MinHeight { get; set; }
        public double MaxWidth { get; set; } = double.PositiveInfinity;
        public double MaxHeight { get; set; } = double.PositiveInfinity;

        public Thickness Margin
        {
            get { return (Thickness)GetValue(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); }
            set { SetValue(HorizontalAlignmentProperty, value); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); }
            set { SetValue(VerticalAlignmentProperty, value); }
        }

        public object DataContext
        {
            get { return GetValue(DataContextProperty); }
            set { SetValue(DataContextProperty, value); }
        }

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public object Tag
        {
            get { return GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }

        public Style Style
        {
            get { return (Style)GetValue(StyleProperty); }
            set { SetValue(StyleProperty, value); }
        }

        /// <summary>
        /// The element this one is placed in.
        /// </summary>
        public DependencyObject Parent
        {
            get { return _parent; }
        }

        internal override UIElement ParentElement
        {
            get { return _parent; }
        }

        public ResourceDictionary Resources
        {
            get { return _resources ?? (_resources = new ResourceDictionary { Owner = this }); }
            set
            {
                _resources = value;
                if (value != null)
                {
                    value.Owner = this;
                }
            }
        }

        /// <summary>
        /// True once Loaded was raised and until RaiseUnloaded.
        /// </summary>
        public bool IsLoaded { get; private set; }

        public double ActualWidth
        {
            get { return ActualSize(true); }
        }

        public double ActualHeight
        {
            get { return ActualSize(false); }
        }

        public event RoutedEventHandler Loaded;
        public event SizeChangedEventHandler SizeChanged;

        #region Size

        private double ActualSize(bool width)
        {
            var set = width ? Width : Height;
            if (!double.IsNaN(set))
            {
                return set;
            }
            if (IsArranged)
            {
                return width ? RenderSize.Width : RenderSize.Height;
            }
            var content = MeasureContent();
            var own = width ? content.Width : content.Height;
            var parent = _parent as FrameworkElement;
            var stacked = parent is StackPanel && (((StackPanel)parent).Orientation == Orientation.Vertical) != width;
            if (parent == null || parent is Canvas || parent is System.Windows.Controls.Primitives.Popup || stacked || own > 0 && !IsStretched(width))
            {
                return Clamp(own, width);
            }
            var margin = Margin;
            var available = (width ? parent.ActualWidth - margin.Left - margin.Right : parent.ActualHeight - margin.Top - margin.Bottom);
            if (!IsStretched(width))
            {
                available = Math.Min(own, available);
            }
            return Clamp(Math.Max(0, available), width);
        }

        private bool IsStretched(bool width)
        {
            return width ? HorizontalAlignment == HorizontalAlignment.Stretch : VerticalAlignment == VerticalAlignment.Stretch;
        }

        private double Clamp(double value, bool width)
        {
            var min = width ? MinWidth : MinHeight;
            var max = width ? MaxWidth : MaxHeight;
            return Math.Max(min, Math.Min(max, value));
        }

        /// <summary>
        /// The size the content asks for (text, image, children); zero for others.
        /// </summary>
        internal virtual Size MeasureContent()
        {
            return new Size(0, 0);
        }

        /// <summary>
        /// The size an element asks of its parent: its set size or its content's, with its margin;
        /// nothing collapsed asks for room.
        /// </summary>
        internal static Size DesiredOf(UIElement element)
        {
            var fe = element as FrameworkElement;
            if (fe == null || fe.Visibility == Visibility.Collapsed)
            {
                return new Size(0, 0);
            }
            var content = fe.MeasureContent();
            var width = fe.Clamp(double.IsNaN(fe.Width) ? content.Width : fe.Width, true);
            var height = fe.Clamp(double.IsNaN(fe.Height) ? content.Height : fe.Height, false);
            var margin = fe.Margin;
            return new Size(Math.Max(0, width + margin.Left + margin.Right), Math.Max(0, height + margin.Top + margin.Bottom));
        }

        /// <summary>
        /// The largest size its children ask for (a grid, a border, a content control).
        /// </summary>
        internal Size LargestChild()
        {
            double width = 0, height = 0;
            foreach (var child in ChildElements)
            {
                var size = DesiredOf(child);
                width = Math.Max(width, size.Width);
                height = Math.Max(height, size.Height);
            }
            return new Size(width, height);
        }

        /// <summary>
        /// The children of an element that holds one (a border, a popup, a content control): the
        /// content when it is an element, else none.
        /// </summary>
        internal static IEnumerable<UIElement> OneChild(object content)
        {
            var element = content as UIElement;
            if (element != null)
            {
                yield return element;
            }
        }

        internal override Size MeasureCore(Size availableSize)
        {
            var content = MeasureContent();
            var w = double.IsNaN(Width) ? content.Width : Width;
            var h = double.IsNaN(Height) ? content.Height : Height;
            return new Size(Clamp(w, true), Clamp(h, false));
        }

        internal override void OnRenderSizeChanged(Size oldSize, Size newSize)
        {
            RaiseSizeChanged(oldSize, newSize);
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == WidthProperty || e.Property == HeightProperty)
            {
                var newSize = new Size(ActualWidth, ActualHeight);
                var oldSize = e.Property == WidthProperty
                    ? new Size(double.IsNaN((double)e.OldValue) ? 0 : (double)e.OldValue, newSize.Height)
                    : new Size(newSize.Width, double.IsNaN((double)e.OldValue) ? 0 : (double)e.OldValue);
                if (oldSize != newSize)
                {
                    RaiseSizeChanged(oldSize, newSize);
                }
            }
            if (e.Property == DataContextProperty)
            {
                OnInheritedDataContextChanged();
            }
            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Raises SizeChanged (the shell may call it when it lays out a page).
        /// </summary>
        public void RaiseSizeChanged(Size previousSize, Size newSize)
        {
            var handler = SizeChanged;
            if (handler != null)
            {
                handler(this, new SizeChangedEventArgs(newSize));
            }
        }

        #endregion

        #region Tree

        protected override object GetDefaultValue(DependencyProperty dp)
        {
            if (dp == DataContextProperty && _parent != null)
            {
                return _parent.GetValue(DataContextProperty);
            }
            return base.GetDefaultValue(dp);
        }

        /// <summary>
        /// True while a child placed here should not be loaded yet (a frame between pages).
        /// </summary>
        internal virtual bool DefersChildLoad
        {
            get { return false; }
        }

        /// <summary>
        /// Places this element in a parent (or takes it out with null); an element joining a
        /// loaded tree is loaded, one leaving it is unloaded.
        /// </summary>
        internal void SetParent(UIElement parent)
        {
            if (_parent == parent)
            {
                return;
            }
            _parent = parent;
            if (ReadLocalValue(DataContextProperty) == DependencyProperty.UnsetValue)
            {
                OnInheritedDataContextChanged();
            }
            var loadedParent = parent as FrameworkElement;
            if (loadedParent != null && loadedParent.IsLoaded && !loadedParent.DefersChildLoad && !IsLoaded)
            {
                RaiseLoaded();
            }
            else if (parent == null && IsLoaded)
            {
                RaiseUnloaded();
            }
        }

        /// <summary>
        /// Raises Loaded on this element and then on every element placed in it (the frame and
        /// shell call it when a tree is shown).
        /// </summary>
        public void RaiseLoaded()
        {
            IsLoaded = true;
            var handler = Loaded;
            if (handler != null)
            {
                handler(this, new RoutedEventArgs { OriginalSource = this });
            }
            foreach (var child in ChildElements.OfType<FrameworkElement>().ToList())
            {
                if (!child.IsLoaded)
                {
                    child.RaiseLoaded();
                }
            }
        }

        /// <summary>
        /// Marks this element and every element placed in it as unloaded (Loaded comes again when
        /// it is shown again).
        /// </summary>
        public void RaiseUnloaded()
        {
            IsLoaded = false;
            foreach (var child in ChildElements.OfType<FrameworkElement>().ToList())
            {
                if (child.IsLoaded)
                {
                    child.RaiseUnloaded();
                }
            }
        }

        /// <summary>
        /// Adds a name to this element's name scope (the root of a loaded XAML).
        /// </summary>
        public void RegisterName(string name, object scopedElement)
        {
            _names[name] = scopedElement;
        }

        /// <summary>
        /// The names registered in this element's scope (the shell lists the app bar's by them).
        /// </summary>
        internal IEnumerable<KeyValuePair<string, object>> ScopedNames
        {
            get { return _names; }
        }

        /// <summary>
        /// Looks the name up in this element's name scope and then in its ancestors' scopes.
        /// </summary>
        public object FindName(string name)
        {
            for (UIElement e = this; e != null; e = e.ParentElement)
            {
                var fe = e as FrameworkElement;
                object found;
                if (fe != null && fe._names.TryGetValue(name, out found))
                {
                    return found;
                }
            }
            return null;
        }

        #endregion

        #region Bindings

        /// <summary>
        /// Binds the property to the DataContext as the binding says (replacing a binding it had).
        /// </summary>
        public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
        {
            if (_bindings == null)
            {
                _bindings = new Dictionary<DependencyProperty, BindingExpression>();
            }
            BindingExpression old;
            if (_bindings.TryGetValue(dp, out old))
            {
                old.Detach();
            }
            var expression = new BindingExpression(binding, this, dp);
            _bindings[dp] = expression;
            expression.OnDataContextChanged();
            return expression;
        }

        /// <summary>
        /// The binding of the property, or null when it has none.
        /// </summary>
        public BindingExpression GetBindingExpression(DependencyProperty dp)
        {
            BindingExpression expression;
            return _bindings != null && _bindings.TryGetValue(dp, out expression) ? expression : null;
        }

        internal override void OnPropertyChangedCallbackDone(DependencyPropertyChangedEventArgs e)
        {
            var expression = GetBindingExpression(e.Property);
            if (expression != null)
            {
                expression.OnTargetChanged(e.NewValue);
            }
            base.OnPropertyChangedCallbackDone(e);
        }

        /// <summary>
        /// Lets the bindings of this element, and of the elements placed in it that inherit its
        /// DataContext, take the DataContext now in force.
        /// </summary>
        private void OnInheritedDataContextChanged()
        {
            if (_bindings != null)
            {
                foreach (var expression in _bindings.Values.ToList())
                {
                    expression.OnDataContextChanged();
                }
            }
            foreach (var child in ChildElements.OfType<FrameworkElement>())
            {
                if (child.ReadLocalValue(DataContextProperty) == DependencyProperty.UnsetValue)
                {
                    child.OnInheritedDataContextChanged();
                }
            }
        }

        #endregion
    }
}
