// Global alias, in a file of its own until its target type is in the build.
// A vehicle composition: VISSIMNetwork.Lookups, ReferenceTally and LaneChangeAnalyzer hold VehicleCompositions as Dictionary<int, ItemInfo>; VISSIMNetwork.GraphAndLaneChange/.ChangeFlags name the value VISSIMVehicleComposition.
global using VISSIMVehicleComposition = ItemInfo;
