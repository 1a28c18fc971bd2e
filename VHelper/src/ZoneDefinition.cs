/*
 * Describes a zone by its name, priority, code, capacity entries and links, and pairs every
 * capacity entry with every link as a RouteIdentifier.
 */
using System.Collections.Generic;
using System.Linq;

internal sealed class ZoneDefinition
{
    private int priority;

    private string code;

    private IReadOnlyList<RingStyle> links;

    public string Name { get; set; }

    public int GetPriority()
    {
        return this.priority;
    }

    public void SetPriority(int value)
    {
        this.priority = value;
    }

    public string GetCode()
    {
        return this.code;
    }

    public void SetCode(string value)
    {
        this.code = value;
    }

    public IReadOnlyList<SeriesEntry> Capacity { get; set; }

    public IReadOnlyList<RingStyle> GetLinks()
    {
        return this.links;
    }

    public void SetLinks(IReadOnlyList<RingStyle> value)
    {
        this.links = value;
    }

    /// <summary>
    /// Cross product in entry-major order: 2 entries and 3 links give 6 identifiers. The query is
    /// deferred, so Capacity and GetLinks() are read only when it is enumerated. If either is null
    /// at that point, the enumeration throws.
    /// </summary>
    public IEnumerable<RouteIdentifier> EnumerateLinkPairs()
    {
        return from SeriesEntry entry in this.Capacity
               from RingStyle link in this.GetLinks()
               select new RouteIdentifier(link, entry);
    }
}
