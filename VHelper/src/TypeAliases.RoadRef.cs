// Global alias, in a file of its own until its target type is in the build.
// A conflict area: MainWindow2.2 takes ReviewIssue.FindConflictArea (LinkSettings in LinkGeometryUpdater) as RoadRef, and MainWindow2.9 looks RoadRef up in VISSIMNetwork.ConflictAreas (Dictionary<long, LinkSettings>).
global using RoadRef = LinkSettings;
