/*
 * Members of the peak-demand window whose bodies were lost and that its code settles: the speed,
 * link and balance rows of the load state, its segment-adjustment match, and the test that shows
 * the speed tab.
 */
using System.Collections.Generic;
using System.Linq;
using VHelper;

namespace Views
{
    public sealed partial class BottleneckEditorWindow2
    {
        /// <summary>
        /// True when the hour carries at least one observed (INRIX) segment speed, the values the
        /// speed rows show.
        /// </summary>
        private static bool HasSpeedData(SignalParameters entry)
        {
            return entry.GetSampleValues() != null && entry.GetSampleValues().Any(v => v.HasValue);
        }

        private sealed partial class LoadState
        {
            /// <summary>
            /// The speed row of the schedule's segment at index l, over this load's hours, with the
            /// section as the estimate and the bundle's queue model.
            /// </summary>
            internal BottleneckDemandSpeedRow CreateSpeedRow(int l)
            {
                return new BottleneckDemandSpeedRow(Context.Schedule().GetSegments()[l], l, Entries, Section, Context.Mode());
            }

            /// <summary>
            /// True when the adjustment belongs to the path this load's schedule follows.
            /// </summary>
            internal bool IsAdjustmentMatch(CorridorSegmentAdjustment adjustment)
            {
                return adjustment != null && Context.Schedule()?.GetEntryPath() != null && adjustment.PathId == Context.Schedule().GetEntryPath().Id;
            }

            /// <summary>
            /// The link row of the schedule's segment at index l, over this load's hours: counts
            /// are marked unused where a raw value stands in a complete bundle, and the segment's
            /// states are the network selection's link at the same index (as BottleneckHelper's
            /// readings pair them), when it has one.
            /// </summary>
            internal BottleneckDemandLinkRow CreateLinkRow(int l)
            {
                List<SimulationState> links = Context.Network()?.GetLinks();
                return new BottleneckDemandLinkRow(Context.Schedule().GetSegments()[l], l, Entries, IsComplete, links != null && l < links.Count ? links[l] : null, HourFormatter);
            }

            /// <summary>
            /// The balance row of a reading, its hour text formatted from the reading's slot start
            /// (the index BottleneckHelper sets from the hour's phase count).
            /// </summary>
            internal BottleneckBalanceRow CreateBalanceRow(DetectorReading reading)
            {
                return new BottleneckBalanceRow(reading, HourFormatter(reading.GetIndex()));
            }
        }
    }
}
