// Global alias, in a file of its own until its target type is in the build.
// An object-kind entry of the tool panel (Type, count): NetworkMapView.ToolTipsAndRouteConnectors builds option nodes from it as RouteEditorControl.Toolbar does from ObjectPanel.
global using ItemDescriptor = ObjectPanel;
