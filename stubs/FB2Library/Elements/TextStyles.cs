// Stand-in for the FB2Library's TextStyles: the style of an inline FB2 text run.
namespace FB2Library.Elements
{
    public enum TextStyles
    {
        None,
        Italic,
        Bold
    }
}
