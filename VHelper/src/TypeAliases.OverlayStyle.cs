// Global alias (its target is not in the build yet; this file builds once it is).
// The map's edit result shown in a tooltip (Title, action) and positioned: RouteEditorControl's ShowDetails/PositionDetailsPopup take NetworkEditor.ValidationReport.
global using OverlayStyle = NetworkEditor.ValidationReport;
