/*
 * Keeps one network and one list of long identifiers, each read and replaced through a getter and
 * setter pair.
 */
#nullable disable

using System.Collections.Generic;

internal sealed class NetworkContext2
{
    private VHelper.VISSIMNetwork network;

    /// <summary>
    /// Null until SetIds runs; the stored list is shared, not copied.
    /// </summary>
    private List<long> ids;

    internal VHelper.VISSIMNetwork GetNetwork() => network;

    internal void SetNetwork(VHelper.VISSIMNetwork a) { network = a; }

    internal List<long> GetIds() => ids;

    internal void SetIds(List<long> a) { ids = a; }
}
