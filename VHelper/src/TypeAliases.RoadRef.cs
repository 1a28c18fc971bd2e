// Global alias, in a file of its own until its target type is in the build.
// A conflict area: MainWindow2.VolumesAndIssues takes ReviewIssue.FindConflictArea (LinkSettings in LinkGeometryUpdater) as RoadRef, and MainWindow2.ToolWindows looks RoadRef up in VISSIMNetwork.ConflictAreas (Dictionary<long, LinkSettings>).
global using RoadRef = LinkSettings;
