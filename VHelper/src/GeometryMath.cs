/*
 * Pure helpers for placing a segment along a range and for rebuilding node paths. ComputeSegment
 * keeps a segment short of the extent, or shifts it back past a boundary and marks it clipped.
 * BuildPath routes through pivot, bridge and substitute nodes and returns the inner nodes.
 * SequenceDiffers compares node lists and treats a null first list as empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static class GeometryMath
{
    /// <summary>
    /// Places a segment of the given length; a segment centred past the boundary is shifted back and marked clipped.
    /// </summary>
    internal static SegmentGeometry ComputeSegment(double offset, double length, double boundary, double extent, bool fineStep)
    {
        // A negative length is treated as zero.
        length = Math.Max(0d, length);
        double center = offset + length / 2d;
        // Ends are kept strictly below the extent, 0.001 short of it.
        double maxEnd = extent - 0.001;
        SegmentGeometry result;
        if (center <= boundary)
        {
            if (length <= 0d)
            {
                result = new SegmentGeometry { Start = Math.Max(0d, Math.Min(offset, maxEnd)) };
            }
            else
            {
                double end = Math.Min(offset + length, maxEnd);
                // The start is held at 0 or above and far enough before the end to keep some
                // length. Example: offset 5, length 4, boundary 10, extent 8 gives end 7.999,
                // start 5 and length 2.999.
                double start = Math.Max(0d, Math.Min(offset, end - Math.Min(length, 0.001)));
                result = new SegmentGeometry { Start = start, Length = end - start };
            }
        }
        else
        {
            // Past the boundary, the segment moves back by boundary + 0.5. Example: offset 12,
            // length 2, boundary 10 gives shift 10.5, start 1.5, end 3.5 and length 2.
            double shift = boundary + 0.5;
            double minStart = fineStep ? 0.001 : 0.5;
            double start = Math.Max(offset - shift, minStart);
            if (length <= 0d)
            {
                result = new SegmentGeometry { IsClipped = true, Start = start };
            }
            else
            {
                // The end is at least 0.001 past the start.
                double end = Math.Max(offset + length - shift, start + 0.001);
                result = new SegmentGeometry { IsClipped = true, Start = start, Length = end - start };
            }
        }
        return result;
    }

    /// <summary>
    /// Rebuilds a node path, routing through the pivot and bridge nodes where required, and returns the inner nodes.
    /// </summary>
    internal static List<long> BuildPath(long firstNode, IList<long> middleNodes, long lastNode, long pivotNode, long substituteNode, long bridgeNode, Func<long, bool> triggersBridge, Func<long, bool> redirectsPivot, out bool bridged)
    {
        bridged = false;
        List<long> nodes = new List<long> { firstNode };
        nodes.AddRange(middleNodes ?? new List<long>());
        // A lastNode of 0 means there is no last node.
        if (lastNode != 0L)
        {
            nodes.Add(lastNode);
        }

        List<long> path = new List<long> { nodes[0] };
        for (int index = 1; index < nodes.Count; index++)
        {
            long current = nodes[index];
            // The pivot is replaced by the substitute when the node before it, in the original
            // list, redirects the pivot.
            if (current == pivotNode && redirectsPivot(nodes[index - 1]))
            {
                current = substituteNode;
            }
            long previous = path[path.Count - 1];
            // If the substitute is reached without passing the pivot, and the previous node does
            // not redirect, the pivot is inserted first.
            if (current == substituteNode && previous != pivotNode && previous != substituteNode && !redirectsPivot(previous))
            {
                path.Add(pivotNode);
                previous = pivotNode;
            }
            // Stepping from the pivot to the substitute, or to a node that triggers a bridge,
            // inserts the bridge node when it is non-zero, then the substitute, and sets bridged.
            if (previous == pivotNode && (current == substituteNode || triggersBridge(current)))
            {
                bridged = true;
                if (bridgeNode != 0L)
                {
                    path.Add(bridgeNode);
                }
                if (current != substituteNode)
                {
                    path.Add(substituteNode);
                }
            }
            path.Add(current);
        }

        // Drops the first node and, when present, the last. Example: first 1, middle [2,3], last 9
        // with no pivot matches gives path [1,2,3,9], count 2, result [2,3].
        int count = path.Count - 1 - (lastNode == 0L ? 0 : 1);
        return path.Skip(1).Take(Math.Max(0, count)).ToList();
    }

    internal static bool SequenceDiffers(IList<long> first, IList<long> second)
    {
        // second must be non-null; a null first counts as an empty list.
        return (first != null ? first.Count : 0) != second.Count || !(first ?? new List<long>()).SequenceEqual(second);
    }

    internal struct SegmentGeometry
    {
        public bool IsClipped;
        public double Start;
        public double Length;
    }
}
