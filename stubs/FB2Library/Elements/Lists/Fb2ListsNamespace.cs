// Part of the FB2Library stand-in: the FB2Library.Elements.Lists namespace, which the app
// imports but takes nothing from.
namespace FB2Library.Elements.Lists
{
    internal static class Fb2ListsNamespace
    {
    }
}
