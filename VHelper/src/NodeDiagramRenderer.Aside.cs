/*
 * Moved aside unchanged from NodeDiagramRenderer.cs:
 * - ApplyTurnTables: it hands the node and the settings to TurnTables.nlz, the step that fills each
 *   node's turns and timing slots; nlz stands nowhere (its callers in VISSIMVisualBuilder.PathsAndQueues are
 *   aside too) and what it computes shows nowhere, so it is not written. Without it the diagram
 *   draws the node's turns as loaded, and the Sankey bands read the timing slots as they stand.
 * - The Sankey fallback test in DrawSankeyNode: it asks whether any turn matches the cached
 *   QueueCounterRecord predicate DelegateCache.aakp (lost); a record holds two flags (IsDisabled,
 *   HasData) and several labels that could each decide it, so writing it would be a guess. Without
 *   it no node falls back.
 * Out of the build; NodeDiagramRenderer.cs declares both as partial methods.
 */
using System;
using System.Collections.Generic;

public sealed partial class NodeDiagramRenderer
{
    partial void ApplyTurnTables(Intersection node, bool isSankey) {
        TurnTables.nlz(
            node,
            GetEvalStartTime(),
            IsOrthogonal(),
            renderContext.VHelperFile.NodeOverrideTurns,
            GetFile(),
            GetNetwork(),
            GetSettings().GetNodeDiagramLabelText(),
            isSankey);
    }

    partial void TestSankeyFallback(IEnumerable<QueueCounterRecord> turns, ref bool fallback) {
        fallback = System.Linq.Enumerable.Any(turns, DelegateCache.LinkPredicate ?? (DelegateCache.LinkPredicate = DelegateCache.Instance.aakp));
    }
}
