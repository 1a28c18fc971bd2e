// An alias in its own file, so it builds once its target does.
global using QueueCounterEvalResult = RunSummary; // VISSIMNetwork.2.2 types QueueCounterResultsList with it; VISSIMNetwork.4 declares the same property as List<RunSummary>, which NetworkLoader.ResultFiles fills
