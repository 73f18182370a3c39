// Stand-in for the namespace Caliburn.Micro.Extensions of Caliburn.Micro's phone extensions
// assembly, which the app imports; the app uses no type of it (its AppBarButton is in
// Caliburn.Micro).
namespace Caliburn.Micro.Extensions
{
    internal static class NamespaceDoc
    {
    }
}
