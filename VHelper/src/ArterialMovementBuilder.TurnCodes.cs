/*
 * ApplyTurnCodes stands apart from ArterialMovementBuilder.cs: it reads RoadId and ApproachIndex
 * from ArterialTurnMovementCode, which has neither, and nothing calls it.
 */
using System.Collections.Generic;
using System.Linq;

internal static partial class ArterialMovementBuilder
{
    /// <summary>
    /// The last code whose RoadId equals the node ID applies. An ApproachIndex ≤ 0 matches every
    /// movement at the node; a positive one is a one-based path index that must be in
    /// orderedIndices. A matched movement gets the code trimmed and upper-cased (a null code
    /// becomes empty), and unmatched ones keep originalText.
    /// </summary>
    internal static void ApplyTurnCodes(
        IEnumerable<RoadLink> movements,
        IEnumerable<VHelper.ArterialTurnMovementCode> codes)
    {
        List<VHelper.ArterialTurnMovementCode> available = (codes ?? Enumerable.Empty<VHelper.ArterialTurnMovementCode>())
            .Where(c => c != null)
            .ToList();
        foreach (RoadLink movement in movements)
        {
            VHelper.ArterialTurnMovementCode match = available.LastOrDefault(
                c => c.RoadId == movement.baseId
                    && (c.ApproachIndex <= 0 || movement.orderedIndices.Contains(c.ApproachIndex - 1)));
            movement.isReversed = match != null;
            movement.fallbackText = match != null ? (match.Code ?? string.Empty).Trim().ToUpperInvariant() : movement.originalText;
        }
    }
}
