// An alias in its own file, so it builds once its target does.
global using DataCollectionPoint = VHelper.VISSIMDataCollectionPoint; // the data collection point: the value type of network.DCPsDictionary (VISSIMNetwork.2.2: VISSIMDataCollectionPoint; VISSIMNetwork.3 names it DecisionPoint; NetworkLoader.InpReader adds DataCollectionPoint objects to it)
