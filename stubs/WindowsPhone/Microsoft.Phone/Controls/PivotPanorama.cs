// Stand-in for the Windows Phone 8 SDK's Microsoft.Phone.Controls Pivot, PivotItem, Panorama and
// PanoramaItem, with their base Microsoft.Phone.Controls.Primitives.TemplatedItemsControl: item
// lists whose SelectedItem and SelectedIndex move together and raise SelectionChanged.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls.Primitives;

namespace Microsoft.Phone.Controls.Primitives
{
    /// <summary>
    /// An item list with a selected item, its index kept in step, a header template and a title
    /// (the part Pivot and Panorama share).
    /// </summary>
    public abstract class TemplatedItemsControl<T> : ItemsControl where T : new()
    {
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(TemplatedItemsControl<T>), new PropertyMetadata(null, (d, e) => ((TemplatedItemsControl<T>)d).OnSelectedItemChanged(e)));

        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(TemplatedItemsControl<T>), new PropertyMetadata(-1, (d, e) => ((TemplatedItemsControl<T>)d).OnSelectedIndexChanged(e)));

        public static readonly DependencyProperty HeaderTemplateProperty =
            DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(TemplatedItemsControl<T>), new PropertyMetadata(null));

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(object), typeof(TemplatedItemsControl<T>), new PropertyMetadata(null));

        private bool _syncing;

        /// <summary>
        /// SelectedItem and SelectedIndex can be set here on Panorama too, unlike the SDK's
        /// Panorama, where they are read-only and DefaultItem picks the starting item.
        /// </summary>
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

        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        internal override void OnItemsChanged()
        {
            base.OnItemsChanged();
            var selected = SelectedItem;
            if (selected == null && Items.Count > 0)
            {
                SelectedItem = Items[0];
            }
            else if (selected != null && Items.IndexOf(selected) < 0)
            {
                SelectedItem = Items.Count > 0 ? Items[0] : null;
            }
        }

        private void OnSelectedItemChanged(DependencyPropertyChangedEventArgs e)
        {
            if (!_syncing)
            {
                _syncing = true;
                SelectedIndex = e.NewValue == null ? -1 : Items.IndexOf(e.NewValue);
                _syncing = false;
            }
            var handler = SelectionChanged;
            if (handler != null)
            {
                // The args carry no added or removed items, unlike the SDK's Pivot and Panorama,
                // whose SelectionChanged lists them.
                handler(this, new SelectionChangedEventArgs());
            }
        }

        private void OnSelectedIndexChanged(DependencyPropertyChangedEventArgs e)
        {
            if (_syncing)
            {
                return;
            }
            var index = (int)e.NewValue;
            _syncing = true;
            SelectedItem = index >= 0 && index < Items.Count ? Items[index] : null;
            _syncing = false;
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PivotItem : ContentControl
    {
        /// <summary>
        /// Header is a plain property here and cannot be bound or styled, whereas the SDK's
        /// PivotItem and PanoramaItem back it with a dependency property.
        /// </summary>
        public object Header { get; set; }
    }

    public class PanoramaItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class Pivot : TemplatedItemsControl<PivotItem>
    {
    }

    public class Panorama : TemplatedItemsControl<PanoramaItem>
    {
    }
}
