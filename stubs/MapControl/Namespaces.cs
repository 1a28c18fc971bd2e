// Stand-in for the map UI tools' namespaces that the program imports but takes no type from
// (MapUiTools, MapUiTools.Render, MapUiTools.WPF.Overlays): a namespace exists in an assembly
// only through a type, so each holds one empty internal class.
namespace MapUiTools { internal static class NamespaceMarker { } }
namespace MapUiTools.Render { internal static class NamespaceMarker { } }
namespace MapUiTools.WPF.Overlays { internal static class NamespaceMarker { } }
