// Stand-in for the Evernote SDK: the Security namespace it comes with. The Evernote service imports it and uses
// nothing from it; a namespace reaches another assembly only through a type in it, so it holds one internal marker.
namespace Security
{
    internal static class NamespaceMarker
    {
    }
}
