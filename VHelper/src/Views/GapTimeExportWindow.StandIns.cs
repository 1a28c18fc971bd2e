/*
 * Stand-ins for the gap-time window's pieces moved aside unchanged (GapTimeExportWindow.Aside.cs,
 * out of the build; both belong to another version of the assignment graph). Until they are
 * written, loading stops with the window's own load error and no link counts as a target link.
 */
using QuickGraph;

namespace Views
{
    public sealed partial class FlowWindow
    {
        /// <summary>
        /// The target-link test shared by the list, its count, the load summary and the export.
        /// </summary>
        private static bool IsTargetLink(TaggedEdge<NetworkNode, Link2> a)
        {
            bool __result = false;
            IsTargetLinkAside(a, ref __result);
            return __result;
        }

        static partial void IsTargetLinkAside(TaggedEdge<NetworkNode, Link2> a, ref bool __result);

        partial void LoadAside(TrafficAssignment nw, string lnkPath, string csvPath, string csv3Path, ref bool loaded);
    }
}
