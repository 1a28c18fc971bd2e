// Global alias, in a file of its own until its target type is in the build.
// A vehicle composition: VISSIMNetwork.5, ReferenceTally and LaneChangeAnalyzer hold VehicleCompositions as Dictionary<int, ItemInfo>; VISSIMNetwork.2.2/.11 name the value VISSIMVehicleComposition.
global using VISSIMVehicleComposition = ItemInfo;
