// An alias in its own file, so it builds once its target does.
global using IdNamePair = NamedOption; // VISSIMNetwork.4 types OccupancyDistributions with it; VISSIMNetwork.2.2 declares the same property as Dictionary<int, NamedOption>
