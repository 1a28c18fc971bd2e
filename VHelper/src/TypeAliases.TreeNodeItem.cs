// Global alias, in a file of its own until its target type is in the build.
// The tool-option tree node: RouteEditorControl.Toolbar's CreateOptionNode returns an OptionViewModel (IsExpanded, accordion lists), RouteEditorControl.PointObjectLayers's the same as TreeNodeItem.
global using TreeNodeItem = OptionViewModel;
