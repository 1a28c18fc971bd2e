// Global alias (its target is not in the build yet; this file builds once it is).
// Bus stop (ID, Name, LinkID, LaneID, Position, Length): VISSIMNetwork.Import keeps BusStopDictionary as Dictionary<long, LaneRecord> (Models.cs class).
global using BusStop = LaneRecord;
