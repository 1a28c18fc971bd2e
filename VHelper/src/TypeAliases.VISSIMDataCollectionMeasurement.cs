// An alias in its own file, so it builds once its target does.
global using VISSIMDataCollectionMeasurement = LaneChangeDecision; // VISSIMNetwork.11 types DCMsDictionary with it; VISSIMNetwork.3 declares the same property as Dictionary<long, LaneChangeDecision>
