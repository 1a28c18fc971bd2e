/*
 * One row read by an IPathSource: a link ID and its value for each time interval (by interval
 * start).
 */
using System.Collections.Generic;

public sealed class PathEntry
{
    private readonly Dictionary<int, double> values = new Dictionary<int, double>();

    public long LinkId { get; set; }

    public Dictionary<int, double> GetValues()
    {
        return values;
    }
}
