/*
 * The node diagram renderer's lost lambda bodies, written from their call sites in
 * NodeDiagramRenderer.cs:
 * - LinkSearchContext: the four tests DrawLinkSegment runs over a run's end nodes, whether the node
 *   has a turn at the evaluated start time coming in from (IsFromFromDirection at the start node, IsFromToDirection at the end
 *   node) or leaving towards (IsToFromDirection, IsToToDirection) the run's outer direction.
 * - LabelBounds.Overlaps: whether an already placed rectangle overlaps the label block.
 * - ScaleContext.ToBandWidth: a flow amount as a band width, the scale's largest approach flow filling
 *   Offset.
 * - NodeFlowScale.ForNode, ForNodes: the Sankey scale of one node or of several (the largest approach flow, left
 *   and right turn), from the timing slots the Sankey bands are drawn from.
 * - DelegateCache.HasItems, GetDirection: the group test (a group with turns) and the band key (its
 *   direction).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

public sealed partial class NodeDiagramRenderer
{
    private sealed partial class LinkSearchContext
    {
        internal bool IsFromFromDirection(QueueCounterRecord record)
        {
            return record != null && record.StartTime == evalStartTime && record.FromDirectionLabel == fromDirection;
        }

        internal bool IsToFromDirection(QueueCounterRecord record)
        {
            return record != null && record.StartTime == evalStartTime && record.ToDirectionLabel == fromDirection;
        }

        internal bool IsToToDirection(QueueCounterRecord record)
        {
            return record != null && record.StartTime == evalStartTime && record.ToDirectionLabel == toDirection;
        }

        internal bool IsFromToDirection(QueueCounterRecord record)
        {
            return record != null && record.StartTime == evalStartTime && record.FromDirectionLabel == toDirection;
        }
    }

    private sealed partial class LabelBounds
    {
        internal bool Overlaps(Rect placedBounds)
        {
            return placedBounds.IntersectsWith(Bounds);
        }
    }

    private sealed partial class ScaleContext
    {
        internal double ToBandWidth(long amount)
        {
            return Scale.EntryExit <= 0 ? 0d : Offset * (double)amount / Scale.EntryExit;
        }
    }

    private readonly partial struct NodeFlowScale
    {
        internal static NodeFlowScale ForNode(Intersection node)
        {
            // Slots per approach as DrawSankeyNode reads them: left turn, through, right turn.
            var bands = new[]
            {
                new[] { node.GetTimingSlot10(), node.GetTimingSlot11(), node.GetTimingSlot12() },
                new[] { node.GetTimingSlot07(), node.GetTimingSlot08(), node.GetTimingSlot09() },
                new[] { node.GetTimingSlot01(), node.GetTimingSlot02(), node.GetTimingSlot03() },
                new[] { node.GetTimingSlot04(), node.GetTimingSlot05(), node.GetTimingSlot06() }
            };
            return new NodeFlowScale(bands.Max(band => Math.Max(0L, band[0]) + Math.Max(0L, band[1]) + Math.Max(0L, band[2])),
                                     bands.Max(band => Math.Max(0L, band[0])),
                                     bands.Max(band => Math.Max(0L, band[2])));
        }

        internal static NodeFlowScale ForNodes(IEnumerable<Intersection> nodes)
        {
            List<NodeFlowScale> scales = (nodes ?? Enumerable.Empty<Intersection>()).Where(node => node != null).Select(node => ForNode(node)).ToList();
            return scales.Count == 0
                ? new NodeFlowScale(0, 0, 0)
                : new NodeFlowScale(scales.Max(scale => scale.EntryExit), scales.Max(scale => scale.Left), scales.Max(scale => scale.Right));
        }
    }

    private sealed partial class DelegateCache
    {
        internal bool HasItems(ItemGroup group)
        {
            return group != null && group.HasItems();
        }

        internal Vector GetDirection(FlowBand band)
        {
            return band.Direction;
        }
    }
}
