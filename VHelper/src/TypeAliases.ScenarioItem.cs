// An alias in its own file, so it builds once its target does.
global using ScenarioItem = CorridorSegmentInfo; // CorridorEditor.MainWindow2 keeps routes, readOnlyRoutes and scenarios where the Views session cache (FilterState) keeps items, read-only items and columns (IList<CorridorSegmentInfo>); both are cleared together when the corridor changes
