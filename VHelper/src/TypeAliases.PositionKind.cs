// An alias in its own file, so it builds once its target does.
global using PositionKind = VHelper.LinkEnd; // which end of a travel-time measurement: VISSIMNetwork.PartialRoutesAndEdits ComputeCumulativePosition(…, PositionKind.Start/End) is VISSIMNetwork.RegionMarkers CalculateCumulativePositionAlongPath(…, LinkEnd.Start/End)
