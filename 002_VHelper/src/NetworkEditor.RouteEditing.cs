/*
 * Link-geometry helpers of the network editor that only the route editor and its overlay renderer
 * call: which polyline vertices can be edited, and where a set of lanes lies at a distance.
 */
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
}
