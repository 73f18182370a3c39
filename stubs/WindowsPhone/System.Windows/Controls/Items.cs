// Stand-in for the Windows Phone 8 SDK's System.Windows.Controls item controls: ItemsControl (Items,
// ItemsSource followed through INotifyCollectionChanged, ItemTemplate), ItemCollection, ListBox,
// ListBoxItem, ProgressBar, Slider and the selection event types. Items that are elements get the
// control as Parent; no item containers are generated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }

    /// <summary>
    /// The items of an ItemsControl: its own list, or the items of its ItemsSource.
    /// </summary>
    public sealed class ItemCollection : ObservableCollection<object>
    {
        private readonly ItemsControl _owner;
        private bool _refreshing;

        internal ItemCollection(ItemsControl owner)
        {
            _owner = owner;
        }

        internal void Refresh(IEnumerable source)
        {
            _refreshing = true;
            try
            {
                Clear();
                if (source != null)
                {
                    foreach (var item in source)
                    {
                        Add(item);
                    }
                }
            }
            finally
            {
                _refreshing = false;
            }
            _owner.OnItemsChanged();
        }

        protected override void InsertItem(int index, object item)
        {
            CheckWritable();
            base.InsertItem(index, item);
            Attach(item);
            if (!_refreshing)
            {
                _owner.OnItemsChanged();
            }
        }

        protected override void SetItem(int index, object item)
        {
            CheckWritable();
            Detach(this[index]);
            base.SetItem(index, item);
            Attach(item);
            if (!_refreshing)
            {
                _owner.OnItemsChanged();
            }
        }

        protected override void RemoveItem(int index)
        {
            CheckWritable();
            var item = this[index];
            base.RemoveItem(index);
            Detach(item);
            if (!_refreshing)
            {
                _owner.OnItemsChanged();
            }
        }

        protected override void ClearItems()
        {
            CheckWritable();
            var items = this.ToList();
            base.ClearItems();
            foreach (var item in items)
            {
                Detach(item);
            }
            if (!_refreshing)
            {
                _owner.OnItemsChanged();
            }
        }

        private void CheckWritable()
        {
            if (!_refreshing && _owner.ItemsSource != null)
            {
                throw new InvalidOperationException("Operation not supported on read-only collection.");
            }
        }

        private void Attach(object item)
        {
            var element = item as FrameworkElement;
            if (element != null)
            {
                element.SetParent(_owner);
            }
        }

        private void Detach(object item)
        {
            var element = item as FrameworkElement;
            if (element != null && element.Parent == _owner)
            {
                element.SetParent(null);
            }
        }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(null, OnItemsSourceChanged));

        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), new PropertyMetadata(null));

        private readonly ItemCollection _items;

        public ItemsControl()
        {
            _items = new ItemCollection(this);
        }

        public ItemCollection Items
        {
            get { return _items; }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        internal override IEnumerable<UIElement> ChildElements
        {
            get { return _items.OfType<UIElement>(); }
        }

        internal virtual void OnItemsChanged()
        {
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ItemsControl)d;
            var oldSource = e.OldValue as INotifyCollectionChanged;
            if (oldSource != null)
            {
                oldSource.CollectionChanged -= control.OnSourceCollectionChanged;
            }
            var newSource = e.NewValue as INotifyCollectionChanged;
            if (newSource != null)
            {
                newSource.CollectionChanged += control.OnSourceCollectionChanged;
            }
            control._items.Refresh((IEnumerable)e.NewValue);
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _items.Refresh(ItemsSource);
        }
    }

    public class ListBox : Selector
    {
    }

    public class ProgressBar : RangeBase
    {
        public static readonly DependencyProperty IsIndeterminateProperty =
            DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(ProgressBar), new PropertyMetadata(false));

        public ProgressBar()
        {
            Maximum = 100.0;
        }

        public bool IsIndeterminate
        {
            get { return (bool)GetValue(IsIndeterminateProperty); }
            set { SetValue(IsIndeterminateProperty, value); }
        }
    }

    public class Slider : RangeBase
    {
        public Slider()
        {
            Maximum = 10.0;
        }

        public Orientation Orientation { get; set; } = Orientation.Horizontal;
    }
}
