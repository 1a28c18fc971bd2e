// An alias in its own file, so it builds once its target does.
global using QueueCounterEvalResult = RunSummary; // VISSIMNetwork.GraphAndLaneChange types QueueCounterResultsList with it; VISSIMNetwork.VolumesAndSpeeds declares the same property as List<RunSummary>, which NetworkLoader.ResultFiles fills
