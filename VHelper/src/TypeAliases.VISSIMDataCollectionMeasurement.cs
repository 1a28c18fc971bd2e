// An alias in its own file, so it builds once its target does.
global using VISSIMDataCollectionMeasurement = LaneChangeDecision; // VISSIMNetwork.ChangeFlags types DCMsDictionary with it; VISSIMNetwork.Import declares the same property as Dictionary<long, LaneChangeDecision>
