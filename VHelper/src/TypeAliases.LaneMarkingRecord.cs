// An alias in its own file, so it builds once its target does.
global using LaneMarkingRecord = DetectorRecord; // the lane marking type: VISSIMNetwork.cs types LaneMarkingTypes with it; VISSIMNetwork.ChangeFlags declares the same field as Dictionary<int, DetectorRecord>
