// An alias in its own file, so it builds once its target does.
global using Model2D3DDistribution = RouteGroup; // VISSIMNetwork.2.2 types Model2D3DDistributions with it; VISSIMNetwork.4 declares the same property as Dictionary<int, RouteGroup>
