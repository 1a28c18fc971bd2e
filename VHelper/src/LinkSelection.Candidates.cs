/*
 * LinkSelection's candidate match, moved aside unchanged from FindLink in LinkSelection.cs: it reads
 * SimulationState.LaneId/UpName and NetworkElement.ema, which exist nowhere (and no producer of candidates sets a lane id or name). Left out of the build (see README).
 */
using System;
using System.Linq;

internal sealed partial class LinkSelection
{
	partial void FindCandidate(NetworkElement element, ref SimulationState candidate)
	{
		candidate = (element != null) ? (candidates.FirstOrDefault<SimulationState>((SimulationState up) => string.Equals(up.LaneId, element.ema, StringComparison.OrdinalIgnoreCase)) ?? candidates.FirstOrDefault((SimulationState up) => string.Equals(up.UpName, element.GetName(), StringComparison.OrdinalIgnoreCase))) : null;
	}
}
