// Global alias, in a file of its own until its target type is in the build.
// A conflict area: NetworkMapView.ConflictsAndPriorityRules takes aky from VISSIMNetwork.ConflictAreas (Dictionary<long, LinkSettings>).
global using aky = LinkSettings;
