/*
 * Declares the ratio helper and private helper types for freeway routing: a holder for shared
 * delegates and an immutable sample of one segment.
 */
using System;
using Clipper2Lib;
using OsmSharp;
using Newtonsoft.Json;
using System.Diagnostics;
using NLog;

        internal static partial class FreewayRouting {
            /// <summary>
            /// The first value over the second, as the volume and flow labels show it.
            /// </summary>
            internal static double ComputeRatio(double value, double baseValue) { return value / baseValue; }
            /// <summary>
            /// How far the value lies from the base, in percent of the base: 105 against 100 gives 5.
            /// </summary>
            internal static double PercentDifference(double value, double baseValue) { return 100d * Math.Abs(value - baseValue) / baseValue; }
            /// <summary>
            /// The slot's offset for the link, or null when the slot has none for it.
            /// </summary>
            internal static int? FindOffset(TimeWindowSettings slot, long linkId) { return slot.GetOffsets().TryGetValue(linkId, out int offset) ? offset : null; }
            /// <summary>
            /// Gives the first lane of each lane set the routed values of the routed lane set on the
            /// same link: the routed mainline volume becomes its minimum and the routed ramp volumes
            /// its link volumes. Lane sets without a routed match keep their values.
            /// </summary>
            internal static void ApplyLanes(System.Collections.Generic.List<SegmentLaneSet> laneSets, System.Collections.Generic.List<SegmentLaneSet> routed)
            {
                foreach (SegmentLaneSet laneSet in laneSets)
                {
                    SegmentLaneSet match = System.Linq.Enumerable.FirstOrDefault(routed, r => r?.GetSegment() != null && laneSet.GetSegment() != null && r.GetSegment().LinkID == laneSet.GetSegment().LinkID && r.GetLanes().Count > 0);
                    if (match == null || laneSet.GetLanes().Count == 0)
                    {
                        continue;
                    }

                    TimeWindowSettings lane = laneSet.GetLanes()[0];
                    TimeWindowSettings source = match.GetLanes()[0];
                    lane.SetOptionalMin(source.GetSlot());
                    foreach (System.Collections.Generic.KeyValuePair<long, int> ramp in source.GetOffsets())
                    {
                        lane.GetLinkVolumes()[ramp.Key] = ramp.Value;
                    }
                }
            }
            /// <summary>
            /// Static slots for a segment filter, a time-window selector, and length and speed
            /// selectors over samples; each stays null until assigned, and Instance is one shared
            /// object created when the type loads.
            /// </summary>
            [System.Serializable]
            private sealed class DelegateCache { public static Func<SegmentLaneSet, bool> SegmentFilter; public static Func<SegmentLaneSet, TimeWindowSettings> SegmentSelector; public static Func<FreewayRouting.SegmentSample, double> LengthSelector; public static Func<FreewayRouting.SegmentSample, int> SpeedSelector; public static readonly FreewayRouting.DelegateCache Instance = new FreewayRouting.DelegateCache(); public DelegateCache() { } }
            /// <summary>
            /// Each sample keeps a lane, its length, an optional parent id and a speed, all fixed
            /// at construction.
            /// </summary>
            private sealed class SegmentSample { [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private readonly FreewayRouting.Lane lane; [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private readonly double length; [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private readonly System.Nullable<int> parentId; [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private readonly int speed; private SegmentSample(FreewayRouting.Lane lane, double length, System.Nullable<int> parentId, int speed) { this.lane = lane; this.length = length; this.parentId = parentId; this.speed = speed; } }
            /// <summary>
            /// The lane a sample keeps; nothing reads more of it than the reference.
            /// </summary>
            private sealed class Lane { }
        }
