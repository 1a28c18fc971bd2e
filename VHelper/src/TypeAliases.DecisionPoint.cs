// An alias in its own file, so it builds once its target does.
global using DecisionPoint = VHelper.VISSIMDataCollectionPoint; // the data collection point: the value type of network.DCPsDictionary (VISSIMNetwork.GraphAndLaneChange: VISSIMDataCollectionPoint; VISSIMNetwork.Import names it DecisionPoint; NetworkLoader.InpReader adds DataCollectionPoint objects to it)
