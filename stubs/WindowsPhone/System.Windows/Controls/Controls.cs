// Stand-in for the Windows Phone 8 SDK's System.Windows.Controls content controls: Control,
// ContentControl, UserControl, ContentPresenter, ScrollViewer, Button, Image and the
// RoutedPropertyChanged helpers. Content that is an element gets the control as Parent; a click is
// raised by the shell or a test through RaiseClick.
using System;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true));

        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(Control), new PropertyMetadata(null));

        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(Control), new PropertyMetadata(null));

        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof(double), typeof(Control), new PropertyMetadata(TextBlock.DefaultFontSize));

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        /// <summary>
        /// FontFamily, FontStyle and FontWeight are plain properties here. In Silverlight they are
        /// dependency properties that child elements inherit, so a value set on a control does not
        /// reach its content here.
        /// </summary>
        public FontFamily FontFamily { get; set; }
        public FontStyle FontStyle { get; set; }
        public FontWeight FontWeight { get; set; }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(null, OnContentChanged));

        public static readonly DependencyProperty ContentTemplateProperty =
            DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentControl), new PropertyMetadata(null));

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }

        internal override Size MeasureContent()
        {
            return LargestChild();
        }

        internal override IEnumerable<UIElement> ChildElements
        {
            get { return OneChild(Content); }
        }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Reparent(d, e.OldValue, e.NewValue);
            ((ContentControl)d).OnContentChanged(e.OldValue, e.NewValue);
        }

        /// <summary>
        /// The change callback of a property that holds one element (Border.Child, Popup.Child,
        /// UserControl.Content).
        /// </summary>
        internal static void OnChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Reparent(d, e.OldValue, e.NewValue);
        }

        /// <summary>
        /// Takes the old element out of the owner and places the new one in it.
        /// </summary>
        internal static void Reparent(DependencyObject owner, object oldValue, object newValue)
        {
            var old = oldValue as FrameworkElement;
            if (old != null && old.Parent == owner)
            {
                old.SetParent(null);
            }
            var added = newValue as FrameworkElement;
            if (added != null)
            {
                added.SetParent((UIElement)owner);
            }
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata(null, ContentControl.OnChildChanged));

        public UIElement Content
        {
            get { return (UIElement)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        internal override Size MeasureContent()
        {
            return LargestChild();
        }

        internal override IEnumerable<UIElement> ChildElements
        {
            get { return OneChild(Content); }
        }
    }

    /// <summary>
    /// Shows its Content: an element as it is, any other value through the ContentTemplate, whose
    /// tree it makes and holds (the tree takes the presenter's DataContext).
    /// </summary>
    [ContentProperty("Content")]
    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(ContentPresenter), new PropertyMetadata(null, OnContentChanged));

        public static readonly DependencyProperty ContentTemplateProperty =
            DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentPresenter), new PropertyMetadata(null, OnContentTemplateChanged));

        private UIElement _templateRoot;

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }

        internal override Size MeasureContent()
        {
            return LargestChild();
        }

        internal override IEnumerable<UIElement> ChildElements
        {
            get { return OneChild((object)_templateRoot ?? Content); }
        }

        private void ApplyTemplate()
        {
            // Content that is neither an element nor given a template shows nothing here. A
            // Silverlight ContentPresenter would instead show its ToString text in a TextBlock.
            var root = Content == null || Content is UIElement || ContentTemplate == null ? null : ContentTemplate.LoadContent() as UIElement;
            var old = _templateRoot;
            _templateRoot = root;
            ContentControl.Reparent(this, old, root);
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContentControl.Reparent(d, e.OldValue, e.NewValue);
            ((ContentPresenter)d).ApplyTemplate();
        }

        private static void OnContentTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ContentPresenter)d).ApplyTemplate();
        }
    }

    /// <summary>
    /// ScrollViewer has an empty body here: it has no offsets, no scroll bars and no
    /// ScrollToVerticalOffset, and it lays out like a plain ContentControl.
    /// </summary>
    public sealed class ScrollViewer : ContentControl
    {
    }

    public class Button : ButtonBase
    {
    }

    public sealed class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), new PropertyMetadata(null));

        public static readonly DependencyProperty StretchProperty =
            DependencyProperty.Register("Stretch", typeof(Stretch), typeof(Image), new PropertyMetadata(Stretch.Uniform));

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public Stretch Stretch
        {
            get { return (Stretch)GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }

        /// <summary>
        /// The picture's own size.
        /// </summary>
        internal override Size MeasureContent()
        {
            // The size is always the bitmap's pixel size, whatever the Stretch. Silverlight's
            // Image scales the picture by its Stretch to fit the space it is given.
            var bitmap = Source as BitmapSource;
            return bitmap == null ? new Size(0, 0) : new Size(bitmap.PixelWidth, bitmap.PixelHeight);
        }
    }
}

namespace System.Windows
{
    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }
}
