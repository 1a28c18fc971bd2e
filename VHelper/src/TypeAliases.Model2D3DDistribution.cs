// An alias in its own file, so it builds once its target does.
global using Model2D3DDistribution = RouteGroup; // VISSIMNetwork.GraphAndLaneChange types Model2D3DDistributions with it; VISSIMNetwork.VolumesAndSpeeds declares the same property as Dictionary<int, RouteGroup>
