/*
 * The parts of OverlapPhaseMap that can't build yet (moved unchanged from OverlapPhaseMap.cs):
 * the inactive-overlap marking of the JSON configuration, whose marker test IsInactiveMarker exists
 * nowhere, and FromControllerData (nothing calls it), which reads the legacy controller tables through
 * members that exist nowhere and RbcControllerMapper.ApplyLegacyOverlap from the part left out.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using VHelper;

internal sealed partial class OverlapPhaseMap
{
    static partial void MarkInactiveOverlaps(JObject raw, OverlapPhaseMap result)
    {
        // A missing section yields no entries. Every object with a property accepted by
        // IsInactiveMarker has its id added to the inactive set, which makes Analysis fail for
        // that phase.
        foreach(var overlap in raw[RuntimeGuard.Lookup(1924633267)]?[RuntimeGuard.Lookup(1924633250)]?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
            if(overlap.Properties().Any(IsInactiveMarker))
                result.inactivePhaseOverlaps.Add((int)overlap[RuntimeGuard.Lookup(1924535370)]);
    }

    /// <summary>从控制器数据中解析出 OverlapPhaseMap 实例。</summary>
    /// <param name="data">控制器数据。</param>
    /// <returns>解析出的 OverlapPhaseMap 实例。</returns>
    internal static OverlapPhaseMap FromControllerData(GridCellIndex data)
    {
        var result = new OverlapPhaseMap();
        foreach(RingBand band in data.EnumerateItems())
        {
            var s = data.Discharge.GetSignalGroup(band.End());
            if(s > 0)
                result.signalRingGroups.Add(s, Tuple.Create(band.Ring, band.Start()));
        }
        foreach(RingBand band in data.EnumerateItems())
        {
            // Band ends 1 to 32 share sixteen pedestrian slots: ends 1 and 17 both give (end - 1)
            // % 16 = 0. The length check covers pedestrian arrays shorter than 16.
            var n = (band.End() - 1) % 16;
            if(band.End() > 0 && band.End() <= 32 && data.Discharge.GetPedestrianGroups() != null && n < data.Discharge.GetPedestrianGroups().Length)
                result.PutPrimitive(data.Discharge.GetPedestrianGroups()[n], data.Discharge.GetSignalGroup(band.End()));
        }
        // Builds only the overlap slots with a positive flag. ApplyLegacyOverlap fills the phase
        // from slot j, and its Number becomes the key.
        for(var j = 0 ; j < data.Corridors.GetOverlapFlags().Length ; j++)
        {
            if(data.Corridors.GetOverlapFlags()[j] <= 0) continue;
            var m = new RBCOverlapPhase();
            RbcControllerMapper.ApplyLegacyOverlap(m, data, j);
            result.phasesById.Add(m.Number, m);
        }
        return result;
    }
}
