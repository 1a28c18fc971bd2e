// An alias in its own file, so it builds once its target does.
global using VISSIMNode = Intersection; // VISSIMNetwork.11's Nodes value type; VISSIMNetwork.3 declares Nodes as Dictionary<long, Intersection>
