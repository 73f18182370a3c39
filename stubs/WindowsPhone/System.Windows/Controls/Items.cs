// Stand-in for the Windows Phone 8 SDK's System.Windows.Controls item controls: ItemsControl (Items,
// ItemsSource followed through INotifyCollectionChanged, ItemTemplate), ItemCollection, ListBox,
// ItemContainerGenerator, ProgressBar and the selection event types. Each item gets a
// container: an item that is an element is its own, any other item a ContentPresenter showing it
// with the ItemTemplate (its DataContext is the item), kept in step with the items.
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

    /// <summary>
    /// Unlike the SDK's SelectionChangedEventArgs, which carries AddedItems and RemovedItems and is
    /// built from the removed and added item lists, this stub carries neither, so a handler has to
    /// read SelectedItem or SelectedIndex from the sender.
    /// </summary>
    public class SelectionChangedEventArgs : RoutedEventArgs
    {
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

    /// <summary>
    /// The containers of an ItemsControl's items, in the items' order.
    /// </summary>
    public sealed class ItemContainerGenerator
    {
        /// <summary>
        /// In this stub only ContainerFromIndex reads these containers. The SDK's generator also
        /// has ContainerFromItem, ItemFromContainer and IndexFromContainer, and none of them exist
        /// here.
        /// </summary>
        internal readonly List<UIElement> Containers = new List<UIElement>();

        /// <summary>
        /// The container of the item at the index, or null.
        /// </summary>
        public DependencyObject ContainerFromIndex(int index)
        {
            return index >= 0 && index < Containers.Count ? Containers[index] : null;
        }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(null, OnItemsSourceChanged));

        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), new PropertyMetadata(null, OnItemTemplateChanged));

        private readonly ItemCollection _items;
        private readonly ItemContainerGenerator _generator = new ItemContainerGenerator();

        public ItemsControl()
        {
            _items = new ItemCollection(this);
        }

        public ItemContainerGenerator ItemContainerGenerator
        {
            get { return _generator; }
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
            get { return _generator.Containers.ToList(); }
        }

        /// <summary>
        /// Makes the containers of the items now in the list, keeping those of items kept.
        /// </summary>
        internal virtual void OnItemsChanged()
        {
            var old = _generator.Containers.ToList();
            var containers = new List<UIElement>();
            foreach (var item in _items)
            {
                var container = item as UIElement
                    ?? old.OfType<ContentPresenter>().FirstOrDefault(c => ReferenceEquals(c.Content, item) && !containers.Contains(c))
                    ?? new ContentPresenter { DataContext = item, ContentTemplate = ItemTemplate, Content = item };
                containers.Add(container);
            }
            _generator.Containers.Clear();
            _generator.Containers.AddRange(containers);
            foreach (var gone in old.Except(containers).OfType<ContentPresenter>())
            {
                gone.SetParent(null);
            }
            foreach (var container in containers.OfType<ContentPresenter>())
            {
                container.SetParent(this);
            }
        }

        private static void OnItemTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            foreach (var container in ((ItemsControl)d)._generator.Containers.OfType<ContentPresenter>())
            {
                container.ContentTemplate = (DataTemplate)e.NewValue;
            }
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

    /// <summary>
    /// This ListBox adds nothing to Selector. Its containers are ItemsControl's ContentPresenters,
    /// whereas the SDK's ListBox wraps each item that is not a ListBoxItem in a ListBoxItem. Here
    /// the selection changes only when SelectedItem or SelectedIndex is set.
    /// </summary>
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
}
