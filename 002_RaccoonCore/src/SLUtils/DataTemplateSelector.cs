using System.Windows;
using System.Windows.Controls;

namespace RaccoonCore.SLUtils
{
    /// <summary>
    /// A content control that picks its ContentTemplate from its content each time the content
    /// changes; subclasses decide in SelectTemplate.
    /// </summary>
    public class DataTemplateSelector : ContentControl
    {
        /// <summary>
        /// The template for item; the base gives none.
        /// </summary>
        public virtual DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return null;
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            ContentTemplate = SelectTemplate(newContent, this);
        }
    }
}
