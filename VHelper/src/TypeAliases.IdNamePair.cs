// An alias in its own file, so it builds once its target does.
global using IdNamePair = NamedOption; // VISSIMNetwork.VolumesAndSpeeds types OccupancyDistributions with it; VISSIMNetwork.GraphAndLaneChange declares the same property as Dictionary<int, NamedOption>
