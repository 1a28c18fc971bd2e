/*
 * Finds the roads linked to a link: the connectors touching a plain link, or the roads at a
 * segment's two ends.
 */
using System.Collections.Generic;
using System.IO.Compression;
using ClosedXML.Excel;
using ClosedXML.Excel.Drawings;
using System.Windows.Media.Media3D;

static partial class CountDataParser
{
    /// <summary>
    /// Null connectors are skipped, and a connector touching the link at both ends is yielded once.
    /// A segment whose ends share a tick yields that road twice, and missing roads are omitted.
    /// </summary>
    private static IEnumerable<LinkModel> ConnectorRoadEnumerator(RoadNetwork network, LinkModel link) { if (!(link is SegmentProfile segment)) { foreach (var connector in network.Connectors.Values) { if (connector == null || connector.StartTick() != link.ID && connector.EndTick() != link.ID) continue; yield return connector; } yield break; } if (network.TryGetRoad(segment.StartTick(), out var start)) yield return start; if (network.TryGetRoad(segment.EndTick(), out var end)) yield return end; }
}
