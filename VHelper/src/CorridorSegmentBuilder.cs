/// <summary>
/// Builds the network elements of a corridor, choosing the route by CorridorType. Arterial
/// corridors go through CorridorBuilder2. Every other type is treated as a freeway, whose paths are
/// validated and then built through CorridorPathBuilder and CorridorZoneBuilder. Link lists loaded
/// for corridors during arterial planning are cached per corridor definition and never removed, so
/// a reused builder keeps returning lists loaded earlier.
/// </summary>
internal sealed partial class CorridorSegmentBuilder {
    private readonly VHelper.VISSIMNetwork network;
    private readonly VHelper.VHelperFile file;
    private readonly System.Collections.Generic.Dictionary<VHelper.FreewayCorridorDefinition, System.Collections.Generic.List<NetworkElement>> corridorCache = new System.Collections.Generic.Dictionary<VHelper.FreewayCorridorDefinition, System.Collections.Generic.List<NetworkElement>>();
    internal CorridorSegmentBuilder(VHelper.VISSIMNetwork network, VHelper.VHelperFile file) {
        this.network = network ?? throw new System.ArgumentNullException("network");
        this.file = file ?? throw new System.ArgumentNullException("file");
    }
    internal System.Collections.Generic.List<NetworkElement> BuildSegments(VHelper.FreewayCorridorDefinition corridor) {
        bool missing = corridor == null;
        if (missing) {
            throw new System.ArgumentNullException("corridor");
        }
        return corridor.CorridorType == VHelper.CorridorType.Arterial ? BuildArterialSegments(corridor) : BuildFreewaySegments(corridor);
    }
    private System.Collections.Generic.List<NetworkElement> BuildFreewaySegments(VHelper.FreewayCorridorDefinition corridor) {
        ValidatePaths(corridor);
        CorridorPathSet pathSet = new CorridorPathBuilder(network).BuildCorridor(corridor);
        return CorridorZoneBuilder.BuildCorridorConnectors(network, pathSet, file);
    }
    private void ValidatePaths(VHelper.FreewayCorridorDefinition corridor) {
        foreach (VHelper.FreewayPathDefinition path in corridor.Paths) {
            System.Collections.Generic.List<long> ids;
            // A null path, a sequence IdParser cannot parse, or an id list that NetworkHelpers.CheckLinkAndConnectorExist
            // rejects stops the whole build with an exception before any path set is built.
            bool invalid = path == null || !IdParser.TryParseIdList(path.LinkConnectorSequence, out ids) || !NetworkHelpers.CheckLinkAndConnectorExist(network, ids);
            if (invalid) {
                throw new System.InvalidOperationException("Each freeway path must be an exact consecutive [Node] [Link or Connector] [Node]* Link? [Node] sequence.");
            }
        }
    }
    private System.Collections.Generic.List<NetworkElement> BuildArterialSegments(VHelper.FreewayCorridorDefinition corridor) {
        // All freeway corridors of the file are passed in with GetCorridorLinks as the loader, and
        // the result is sorted by ascending element Id.
        return System.Linq.Enumerable.ToList<NetworkElement>(System.Linq.Enumerable.OrderBy<NetworkElement, int>(CorridorBuilder2.BuildCorridorPlan(network, file, corridor, file.FreewayCorridors, new System.Func<VHelper.FreewayCorridorDefinition, System.Collections.Generic.List<NetworkElement>>(GetCorridorLinks)).GetElements(), element => element.ZoneId));
    }
    private System.Collections.Generic.List<NetworkElement> GetCorridorLinks(VHelper.FreewayCorridorDefinition corridor) {
        System.Collections.Generic.List<NetworkElement> links;
        // Keyed by the corridor object, so repeated requests during planning load each corridor's
        // links once. The cached list itself is returned, so changes made to it persist in the
        // cache.
        bool notCached = !corridorCache.TryGetValue(corridor, out links);
        if (notCached) {
            links = CorridorBuilder2.LoadCorridorLinks(network, file, corridor);
            corridorCache[corridor] = links;
        }
        return links;
    }
}
