/*
 * Keeps one corridor's definition, its route nodes, its paths and a list of warning texts, each
 * replaceable through its setter. ReportInvalidPath adds a warning for each path that fails
 * validation. FindFirstPath and GetMaxPathIndex query Paths through the shared PathFilters
 * instance.
 */
using System.Collections.Generic;
using System.Linq;

public sealed partial class CorridorPathSet
{
    private VHelper.FreewayCorridorDefinition definition;
    private List<RouteNode> segments = new List<RouteNode>();
    private List<string> warnings = new List<string>();

    public VHelper.FreewayCorridorDefinition GetDefinition()
    {
        return definition;
    }

    public void SetDefinition(VHelper.FreewayCorridorDefinition value)
    {
        definition = value;
    }

    public List<CorridorPath> Paths { get; set; } = new List<CorridorPath>();

    public List<RouteNode> GetSegments()
    {
        return segments;
    }

    public void SetSegments(List<RouteNode> value)
    {
        segments = value;
    }

    public List<string> GetWarnings()
    {
        return warnings;
    }

    public void SetWarnings(List<string> value)
    {
        warnings = value;
    }

    public void ReportInvalidPath(CorridorPath path)
    {
        // Null and valid paths are ignored, so only invalid paths produce a warning.
        if (path == null || path.IsValid) { return; }
        // The label falls back in order: the path's own name, then a lookup prefix plus the first
        // link's Id, then a fixed lookup text.
        var name = !string.IsNullOrWhiteSpace(path.Name) ? path.Name : path.GetFirstLink() != null ? StringTable.Lookup(114335287) + path.GetFirstLink().Id.ToString() : StringTable.Lookup(114337347);
        // Appends to whatever list GetWarnings currently returns, so a list handed to SetWarnings
        // receives later warnings.
        GetWarnings().Add(name + StringTable.Lookup(114323134) + path.GetValidationMessage());
    }

    public CorridorPath FindFirstPath()
    {
        // Returns null when Paths is empty or no path passes the filter.
        return Paths.FirstOrDefault(p => PathFilters.Instance.IsFirstPath(p));
    }

    public int GetMaxPathIndex()
    {
        var valid = Paths.Where(p => PathFilters.Instance.HasPathIndex(p)).ToList();
        // With no indexed paths the result is 0, which callers cannot tell apart from a real
        // maximum of 0.
        if (valid.Count == 0) return 0;
        return valid.Max(p => PathFilters.Instance.GetPathIndex(p));
    }

    private sealed partial class PathFilters
    {
        public static readonly PathFilters Instance = new PathFilters();
    }
}
