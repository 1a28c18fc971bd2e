/*
 * Mutable holder for a network and two lists of long ids, each set and read through a plain method
 * pair that stores the given reference as is; all three stay null until set.
 */
using System.Collections.Generic;

internal sealed class NetworkSnapshot
{
    private VHelper.VISSIMNetwork network;
    private List<long> firstIds;
    private List<long> secondIds;

    public NetworkSnapshot()
    {
    }

    internal VHelper.VISSIMNetwork Network()
    {
        return network;
    }

    internal void SetNetwork(VHelper.VISSIMNetwork value)
    {
        network = value;
    }

    internal List<long> FirstIds()
    {
        return firstIds;
    }

    internal void SetFirstIds(List<long> value)
    {
        firstIds = value;
    }

    internal List<long> SecondIds()
    {
        return secondIds;
    }

    internal void SetSecondIds(List<long> value)
    {
        secondIds = value;
    }
}
