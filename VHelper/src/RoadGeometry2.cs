/*
 * Splits snapshots, ordered by GetIndex, into runs whose consecutive indices differ by at most 3
 * and which all share the first entry's IsActive value; indices 1, 2, 5, 9 (all active) give [1,
 * 2, 5] and [9].
 */
using System.Collections.Generic;
using System.Linq;

public static partial class RoadGeometry2
{
    internal static IEnumerable<List<VehicleSnapshot>> GetRunGroups(List<VehicleSnapshot> snapshots)
    {
        var group = new List<VehicleSnapshot>();
        foreach (var snapshot in snapshots.OrderBy(s => s.GetIndex()))
        {
            if (group.Count > 0 && (snapshot.GetIndex() - group[group.Count - 1].GetIndex() > 3 || snapshot.IsActive() != group[0].IsActive()))
            {
                yield return group;
                group = new List<VehicleSnapshot>();
            }
            group.Add(snapshot);
        }

        if (group.Count > 0)
            yield return group;
    }
}
