// An alias in its own file, so it builds once its target does.
global using PositionKind = VHelper.LinkEnd; // which end of a travel-time measurement: VISSIMNetwork.6 ComputeCumulativePosition(…, PositionKind.Start/End) is VISSIMNetwork.7.2 CalculateCumulativePositionAlongPath(…, LinkEnd.Start/End)
