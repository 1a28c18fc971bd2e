// An alias in its own file, so it builds once its target does.
global using RuleCollection = SegmentCollection; // the routing rule list: RoutingTool sets it as its rules tab's DataContext as RoutingSettingsWindow does with its SegmentCollection _cfg
