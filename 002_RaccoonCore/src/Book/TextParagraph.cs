namespace Fb2Library
{
    /// <summary>
    /// An entry of a book's flat paragraph list, with its place (Order) in that list.
    /// </summary>
    public class TextParagraph : ITextParagraph
    {
        public TextParagraph(byte ParagraphType, int Order, string Text)
        {
            Kind = ParagraphType;
            this.Order = Order;
            Data = Text;
        }

        public byte Kind { get; private set; }

        public int Order { get; private set; }

        public string Data { get; private set; }

        public int Length
        {
            get { return Data == null ? 0 : Data.Length; }
        }

        public bool Italic { get; set; }

        public bool Bold { get; set; }
    }
}
