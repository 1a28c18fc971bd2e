/*
 * Members of the peak-demand window whose bodies were lost and that its code settles: the speed
 * rows of the load state, its segment-adjustment match, and the test that shows the speed tab.
 */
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
        }
    }
}
