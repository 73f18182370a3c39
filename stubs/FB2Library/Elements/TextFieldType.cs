// Stand-in for the FB2Library's TextFieldType: a header text field such as book-title.
using System.Xml.Linq;

namespace FB2Library.Elements
{
    public class TextFieldType
    {
        public string Text { get; private set; }

        /// <summary>
        /// The field of an element, or null when there is no element.
        /// </summary>
        internal static TextFieldType Load(XElement xField)
        {
            return xField == null ? null : new TextFieldType { Text = xField.Value.Trim() };
        }
    }
}
