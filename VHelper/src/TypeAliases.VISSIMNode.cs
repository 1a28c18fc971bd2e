// An alias in its own file, so it builds once its target does.
global using VISSIMNode = Intersection; // VISSIMNetwork.ChangeFlags's Nodes value type; VISSIMNetwork.Import declares Nodes as Dictionary<long, Intersection>
