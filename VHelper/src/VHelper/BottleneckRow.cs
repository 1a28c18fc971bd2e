/*
 * Carries one bottleneck's path, segment index, route link, saved record and optional entered
 * rate, together with four display strings.
 */
namespace VHelper
{
    internal sealed class BottleneckRow
    {
        internal FreewayPathRecord Path { get; set; }
        internal int SegmentIndex { get; set; }

        internal RouteLink Inrix { get; set; }

        internal CorridorBottleneck Saved { get; set; }

        internal double? EnteredRate { get; set; }

        public string Where { get; set; }
        public string Source { get; set; }
        public string When { get; set; }
        public string ReachMiles { get; set; }
    }
}
