/*
 * The segment helpers of the bottleneck editor: the text that names a segment in its rows, lists
 * and messages, and the segment of a path that an INRIX route link starts in.
 */
using System.Collections.Generic;
using System.Globalization;

internal static partial class FreewayAnalysis
{
    /// <summary>
    /// Names a segment by its link and its start milepost, e.g. "Link 12, MP 1.25".
    /// </summary>
    internal static string DescribeSegment(VHelper.FreewaySegment segment)
    {
        return "Link " + segment.LinkID.ToString(CultureInfo.CurrentCulture) + ", " + FormatMilepost(segment);
    }

    /// <summary>
    /// The index of the segment whose span (start inclusive, end exclusive) holds the route
    /// link's start position; a position past the last segment's end falls in none. Returns -1
    /// when no segment holds it.
    /// </summary>
    internal static int FindSegmentIndex(IList<VHelper.FreewaySegment> segments, RouteLink link)
    {
        if (segments == null || link == null)
        {
            return -1;
        }
        double position = link.StartPosition();
        for (int i = 0; i < segments.Count; i++)
        {
            if (position >= segments[i].StartPosition && position < segments[i].EndPosition)
            {
                return i;
            }
        }
        return -1;
    }
}
