// Stand-in for ActiproSoftware's namespaces that the program imports but takes no type from
// (ActiproSoftware.Utilities, ActiproSoftware.Windows, .Themes, .Controls.Docking): a namespace
// exists in an assembly only through a type, so each holds one empty internal class.
namespace ActiproSoftware.Utilities { internal static class NamespaceMarker { } }
namespace ActiproSoftware.Windows { internal static class NamespaceMarker { } }
namespace ActiproSoftware.Windows.Themes { internal static class NamespaceMarker { } }
namespace ActiproSoftware.Windows.Controls.Docking { internal static class NamespaceMarker { } }
