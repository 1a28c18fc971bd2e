/*
 * Link-geometry helpers of the network editor that only the route editor and its overlay renderer
 * call: which polyline vertices can be edited, where a set of lanes lies at a distance, the lane
 * widths a new link drawn from a link starts with, and the square outline put around a single click.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

internal sealed partial class NetworkEditor
{
    /// <summary>
    /// A connector's first and last vertices sit on the links it joins, so only its inner
    /// vertices can be edited; every vertex of a link can.
    /// </summary>
    internal static bool IsVertexVisible(LinkModel link, int index)
    {
        if (link?.GetPolyline() == null || index < 0 || index >= link.GetPolyline().Count)
        {
            return false;
        }

        return !(link is SegmentProfile) || (index > 0 && index < link.GetPolyline().Count - 1);
    }

    /// <summary>
    /// The lane widths of the link with this id, as a new list, so the link preview can change it
    /// freely; null when the id is no link (0 included), and the caller then uses its default.
    /// </summary>
    internal List<float> GetLinkLaneWidths(long linkId)
    {
        LinkGeometry link;
        if (network == null || !network.Links.TryGetValue(linkId, out link) || link == null)
        {
            return null;
        }

        return link.GetLanewidths().ToList();
    }

    /// <summary>
    /// The outline put around a single clicked point: a square of the given side centred on it,
    /// built as the rectangle drawn from its lower edge.
    /// </summary>
    internal static List<Point> BuildSquareOutline(Point center, double size)
    {
        double half = size / 2d;
        return BuildRectangleOutline(new Point(center.X - half, center.Y - half), new Point(center.X + half, center.Y - half), size);
    }
}
