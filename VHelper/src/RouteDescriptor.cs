/*
 * The counts read for one link from a worksheet: the link id and one count per column key.
 */
using System.Collections.Generic;

public sealed class RouteDescriptor
{
    private readonly Dictionary<int, int> counts = new Dictionary<int, int>();

    public long LinkId { get; set; }

    public Dictionary<int, int> GetCounts() => counts;
}
