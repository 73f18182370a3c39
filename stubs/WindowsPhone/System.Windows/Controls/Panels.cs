// Stand-in for the Windows Phone 8 SDK's System.Windows.Controls panels: Panel, UIElementCollection,
// Canvas (Left/Top/ZIndex), StackPanel, Grid (Row/Column/RowSpan/ColumnSpan, row and column
// definitions) and Border. Children added to a panel get it as Parent; nothing is laid out.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    /// <summary>
    /// The children of a panel; adding one makes the panel its Parent, removing one clears it.
    /// </summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement _owner;

        internal UIElementCollection(UIElement owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Adding an element that already has a parent just takes it over here, without any error.
        /// The SDK's collection throws InvalidOperationException when an element that is already
        /// another element's child is added.
        /// </summary>
        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            Attach(item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            Detach(this[index]);
            base.SetItem(index, item);
            Attach(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            Detach(item);
        }

        protected override void ClearItems()
        {
            var items = new List<UIElement>(this);
            base.ClearItems();
            foreach (var item in items)
            {
                Detach(item);
            }
        }

        private void Attach(UIElement item)
        {
            var fe = item as FrameworkElement;
            if (fe != null)
            {
                fe.SetParent(_owner);
            }
        }

        private void Detach(UIElement item)
        {
            var fe = item as FrameworkElement;
            if (fe != null && fe.Parent == _owner)
            {
                fe.SetParent(null);
            }
        }
    }

    [ContentProperty("Children")]
    public abstract class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(Panel), new PropertyMetadata(null));

        private readonly UIElementCollection _children;

        protected Panel()
        {
            _children = new UIElementCollection(this);
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public UIElementCollection Children
        {
            get { return _children; }
        }

        internal override IEnumerable<UIElement> ChildElements
        {
            get { return _children; }
        }

        internal override Size MeasureContent()
        {
            return LargestChild();
        }
    }

    /// <summary>
    /// Places children at Left/Top; asks for no room itself.
    /// </summary>
    public class Canvas : Panel
    {
        internal override Size MeasureContent()
        {
            return new Size(0, 0);
        }

        /// <summary>
        /// Canvas has setters only here. The SDK's Canvas also has GetLeft, GetTop and GetZIndex,
        /// so code in this stub must read the attached values with GetValue on the element.
        /// </summary>
        public static readonly DependencyProperty LeftProperty =
            DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));

        public static readonly DependencyProperty TopProperty =
            DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));

        public static readonly DependencyProperty ZIndexProperty =
            DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), new PropertyMetadata(0));

        public static void SetLeft(UIElement element, double length)
        {
            element.SetValue(LeftProperty, length);
        }

        public static void SetTop(UIElement element, double length)
        {
            element.SetValue(TopProperty, length);
        }

        public static void SetZIndex(UIElement element, int value)
        {
            element.SetValue(ZIndexProperty, value);
        }
    }

    public class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(StackPanel), new PropertyMetadata(Orientation.Vertical));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// The children one after another: their sum along the orientation, the largest across.
        /// </summary>
        internal override Size MeasureContent()
        {
            double along = 0, across = 0;
            var vertical = Orientation == Orientation.Vertical;
            foreach (var child in Children)
            {
                var size = DesiredOf(child);
                along += vertical ? size.Height : size.Width;
                across = Math.Max(across, vertical ? size.Width : size.Height);
            }
            return vertical ? new Size(across, along) : new Size(along, across);
        }
    }

    public class RowDefinition : DependencyObject
    {
        public GridLength Height { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public class ColumnDefinition : DependencyObject
    {
        public GridLength Width { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public sealed class RowDefinitionCollection : List<RowDefinition>
    {
    }

    public sealed class ColumnDefinitionCollection : List<ColumnDefinition>
    {
    }

    /// <summary>
    /// This Grid measures as its largest child and ignores rows, columns and spans, unlike the
    /// SDK's Grid, which sizes itself by its definitions. Grid.RowSpan does not exist here, and
    /// neither do the GetRow, GetColumn and GetColumnSpan getters.
    /// </summary>
    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty =
            DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), new PropertyMetadata(0));

        public static readonly DependencyProperty ColumnProperty =
            DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), new PropertyMetadata(0));

        public static readonly DependencyProperty ColumnSpanProperty =
            DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        private readonly RowDefinitionCollection _rows = new RowDefinitionCollection();
        private readonly ColumnDefinitionCollection _columns = new ColumnDefinitionCollection();

        public RowDefinitionCollection RowDefinitions
        {
            get { return _rows; }
        }

        public ColumnDefinitionCollection ColumnDefinitions
        {
            get { return _columns; }
        }

        public static void SetRow(FrameworkElement element, int value)
        {
            element.SetValue(RowProperty, value);
        }

        public static void SetColumn(FrameworkElement element, int value)
        {
            element.SetValue(ColumnProperty, value);
        }

        public static void SetColumnSpan(FrameworkElement element, int value)
        {
            element.SetValue(ColumnSpanProperty, value);
        }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty =
            DependencyProperty.Register("Child", typeof(UIElement), typeof(Border), new PropertyMetadata(null, ContentControl.OnChildChanged));

        public UIElement Child
        {
            get { return (UIElement)GetValue(ChildProperty); }
            set { SetValue(ChildProperty, value); }
        }

        /// <summary>
        /// Background is a plain property in this stub, so it cannot be bound or styled, while the
        /// SDK's Border backs it with BackgroundProperty. BorderBrush, BorderThickness,
        /// CornerRadius and Padding are not present here either.
        /// </summary>
        public Brush Background { get; set; }

        internal override IEnumerable<UIElement> ChildElements
        {
            get { return OneChild(Child); }
        }

        internal override Size MeasureContent()
        {
            return LargestChild();
        }
    }
}
