/*
 * Moved aside unchanged from GapTimeExportWindow.xaml.cs (out of the build); the window calls the
 * stand-ins declared in GapTimeExportWindow.StandIns.cs in their place. Both pieces belong to
 * another version of the assignment graph, whose reader and node categories stand nowhere.
 */
using QuickGraph;

namespace Views
{
    public sealed partial class FlowWindow
    {
        // UpdateListStatus, OpenClick, RefreshLinkList, WriteNetworkReport: the target-link test.
        // NetworkNode holds no NodeCategory and the enum NodeCategory (VhKihonZaimoku,
        // VhKihonMidashi) stands nowhere; the reader that would set it is the lost Load below.
        // In use: the list, its count, the load summary and the CSV export take only links from a
        // VhKihonZaimoku node to a VhKihonMidashi node; while aside no link is taken (the list is
        // empty, the export writes its header line only).
        static partial void IsTargetLinkAside(TaggedEdge<NetworkNode, Link2> a, ref bool __result)
        {
            __result = (a.Source.NodeCategory == NodeCategory.VhKihonZaimoku) && (a.Target.NodeCategory == NodeCategory.VhKihonMidashi);
        }

        // OpenClick: TrafficAssignment.Load(lnk, csv, csv3) stands nowhere. (TrafficAssignment.TaggedGraph.cs,
        // another version left out, holds a three-file LoadNetwork(networkFile, demandFile,
        // nodeFile) over that version's members; it sets no node category.)
        // In use: reads the LNK network and the two CSV inputs into a new assignment; while aside
        // the load stops with the window's load error and the loaded network, if any, stays.
        partial void LoadAside(TrafficAssignment nw, string lnkPath, string csvPath, string csv3Path, ref bool loaded)
        {
            nw.Load(lnkPath, csvPath, csv3Path);
            loaded = true;
        }
    }
}
