/*
 * Places base vehicle signal groups at ring and barrier positions and resolves overlap phases to
 * the base groups they follow, to judge whether two phases can be green together. The map is built
 * from the typed configuration, with FromJsonWithData also marking inactive overlaps, or from grid
 * controller data. Each builder registers base groups before pedestrian groups, because
 * PutPrimitive needs a known parent. GetConflictLevel asks Analysis to reduce both phases to base
 * groups and then compares their positions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using VHelper;

/// <summary>
/// 记录各信号组在环与屏障中的位置及重叠阶段，用于判断两个阶段能否同时放行。
/// </summary>
internal sealed partial class OverlapPhaseMap
{
    /// <summary>信号组编号到（环序号，屏障序号）的映射。</summary>
    internal readonly Dictionary<int, Tuple<int, int>> signalRingGroups = new Dictionary<int, Tuple<int, int>>();

    /// <summary>按编号存放的重叠阶段。</summary>
    internal readonly Dictionary<int, RBCOverlapPhase> phasesById = new Dictionary<int, RBCOverlapPhase>();

    /// <summary>被标记为停用的重叠阶段编号。</summary>
    private readonly HashSet<int> inactivePhaseOverlaps = new HashSet<int>();

    /// <summary>从配置 JSON 字符串解析出 OverlapPhaseMap 实例。</summary>
    /// <param name="cfg">配置 JSON 字符串。</param>
    /// <returns>解析出的 OverlapPhaseMap 实例。</returns>
    internal static OverlapPhaseMap FromJson(string cfg)
    {
        var x = JObject.Parse(cfg);
        return FromJsonWithData(x, x.ToObject<VisualSource>());
    }

    /// <summary>从原始配置 JSON 对象和已反序列化的配置中解析出 OverlapPhaseMap 实例，并记录停用的重叠阶段。</summary>
    /// <param name="raw">原始配置 JSON 对象。</param>
    /// <param name="h">已反序列化的配置。</param>
    /// <returns>解析出的 OverlapPhaseMap 实例。</returns>
    internal static OverlapPhaseMap FromJsonWithData(JObject raw, VisualSource h)
    {
        var result = FromController(h);
        // The overlaps marked inactive in the raw JSON go to the inactive set, which makes Analysis
        // fail for that phase (OverlapPhaseMap.Legacy.cs; its marker test is not known).
        MarkInactiveOverlaps(raw, result);
        return result;
    }

    static partial void MarkInactiveOverlaps(JObject raw, OverlapPhaseMap result);

    /// <summary>从已反序列化的配置中解析出 OverlapPhaseMap 实例。</summary>
    /// <param name="h">已反序列化的配置。</param>
    /// <returns>解析出的 OverlapPhaseMap 实例。</returns>
    internal static OverlapPhaseMap FromController(VisualSource h)
    {
        var result = new OverlapPhaseMap();
        var barrierGroups = h?.Controller?.Sequence?.BarrierGroups;
        // Throws before any map is built if the configuration, its controller, its sequence or its
        // barrier group list is absent. This also guarantees that h.Controller is non-null below.
        _ = barrierGroups ?? throw new System.IO.InvalidDataException(RuntimeGuard.Lookup(1924633229));
        for(var y = 0 ; y < barrierGroups.Count ; y++)
        {
            var ringGroups = barrierGroups[y].RingGroups;
            if(ringGroups == null) continue;
            for(var z = 0 ; z < ringGroups.Count ; z++)
            {
                // The position is stored as (ring index z, barrier index y). A signal group that
                // appears in two ring groups makes Dictionary.Add throw.
                foreach(var signalGroup in ringGroups[z].VehicleSignalGroups ?? new List<int>())
                    result.signalRingGroups.Add(signalGroup, Tuple.Create(z, y));
            }
        }
        foreach(var signalGroup in h.Controller.VehicleOverlapSignalGroups ?? new List<VehicleOverlapSignalGroup>())
        {
            // Delay and trail green are divided by 10 into doubles, so 35 becomes 3.5. The parents
            // are joined into one string, which Analysis later splits on space, comma or
            // semicolon.
            var m = new RBCOverlapPhase
            {
                Number = signalGroup.ID,
                ParentPhase = string.Join(RuntimeGuard.Lookup(1924540373), signalGroup.Parents ?? new List<int>()),
                DelayGreen = signalGroup.DelayGreen / 10d,
                TrailGreen = signalGroup.TrailGreen / 10d
            };
            result.phasesById.Add(m.Number, m);
        }
        // Pedestrian groups come after all ring positions exist, because PutPrimitive drops any
        // whose parent is not a base group.
        foreach(var signalGroup in h.Controller.PedestrianSignalGroups ?? new List<PedestrianSignalGroup>())
            result.PutPrimitive(signalGroup.ID, signalGroup.Parent);
        return result;
    }

    /// <summary>把行人信号组登记为以某一车辆信号组为父阶段的重叠阶段。</summary>
    /// <param name="phase">行人信号组编号。</param>
    /// <param name="parent">父车辆信号组编号。</param>
    private void PutPrimitive(int phase, int parent)
    {
        // Skips non-positive ids, ids already taken by a base group or an overlap, and parents
        // that are not base groups. The first registration of an id therefore wins, and no
        // duplicate-key exception can occur here.
        if(phase <= 0 || parent <= 0 || signalRingGroups.ContainsKey(phase) || phasesById.ContainsKey(phase) || !signalRingGroups.ContainsKey(parent))
            return;
        phasesById.Add(phase, new RBCOverlapPhase
        {
            Number = phase,
            ParentPhase = parent.ToString(CultureInfo.InvariantCulture)
        });
    }

    /// <summary>把两个阶段各自归结到基础信号组后，判断它们能否同时放行。</summary>
    /// <param name="source">第一个阶段编号。</param>
    /// <param name="sink">第二个阶段编号。</param>
    internal ConflictLevel GetConflictLevel(int source, int sink)
    {
        var sourceBases = new HashSet<int>();
        var sinkBases = new HashSet<int>();
        var sourceResolved = Analysis(source, sourceBases, new HashSet<int>());
        var sinkResolved = Analysis(sink, sinkBases, new HashSet<int>());
        // Each phase is reduced with its own visiting set. If either one cannot be fully reduced,
        // the answer is Unknown.
        if(!sourceResolved || !sinkResolved)
            return ConflictLevel.Unknown;
        foreach(var a in sourceBases)
            foreach(var b in sinkBases)
            {
                var t = signalRingGroups[a];
                var u = signalRingGroups[b];
                // The phases are compatible when any pair of their base groups is the same group,
                // or sits in different rings within the same barrier. For example, (ring 0,
                // barrier 1) against (ring 1, barrier 1) is compatible, while (0, 1) against (0,
                // 2) is not.
                if(a == b || t.Item1 != u.Item1 && t.Item2 == u.Item2)
                    return ConflictLevel.Compatible;
            }
        return ConflictLevel.Conflicting;
    }

    /// <summary>递归地把阶段归结为其基础信号组。</summary>
    /// <param name="phase">阶段编号。</param>
    /// <param name="basePhases">收集到的基础信号组。</param>
    /// <param name="visiting">当前递归路径上的阶段，用于防止循环。</param>
    /// <returns>能否完全归结。</returns>
    private bool Analysis(int phase, HashSet<int> basePhases, HashSet<int> visiting)
    {
        bool result;
        // An id counts as a base group only when no overlap uses the same id. Reduction fails for
        // inactive phases, phases already on the current path (a cycle), unknown ids, and overlaps
        // with delay, trail or any negative setting.
        if(signalRingGroups.ContainsKey(phase) && !phasesById.ContainsKey(phase))
        {
            basePhases.Add(phase);
            result = true;
        }
        else if(inactivePhaseOverlaps.Contains(phase) || !visiting.Add(phase) || !phasesById.TryGetValue(phase, out var overlap)) result = false;
        else if(overlap.DelayGreen > 0 || overlap.TrailGreen > 0 || !string.IsNullOrWhiteSpace(overlap.NegativeGreen) || !string.IsNullOrWhiteSpace(overlap.NegativeVehicle) || !string.IsNullOrWhiteSpace(overlap.NegativeOverlap))
            result = false;
        else
        {
            // An empty parent list fails. Every parent must parse as an integer and resolve.
            // Because &= always evaluates its right side, the remaining parents are still walked
            // after one fails.
            var parents = (overlap.ParentPhase ?? string.Empty).Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            result = parents.Length != 0;
            foreach(var parent in parents)
                result &= int.TryParse(parent, out var parentId) && Analysis(parentId, basePhases, visiting);
            // Removing the phase once its parents are done lets two branches share a parent
            // without that being taken for a cycle.
            _ = visiting.Remove(phase);
        }
        return result;
    }
}
