// An alias of helper t1 (its own file, so it builds once its target does).
global using DecisionPoint = VHelper.VISSIMDataCollectionPoint; // the data collection point: the value type of network.DCPsDictionary (VISSIMNetwork.GraphAndLaneChange: VISSIMDataCollectionPoint; VISSIMNetwork.Import names it DecisionPoint; NetworkLoader.2 adds DataCollectionPoint objects to it)
