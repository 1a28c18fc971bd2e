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
        VHelper.VISSIMNetwork value = network;
        return value;
    }

    internal void SetNetwork(VHelper.VISSIMNetwork value)
    {
        network = value;
    }

    internal List<long> FirstIds()
    {
        List<long> value = firstIds;
        return value;
    }

    internal void SetFirstIds(List<long> value)
    {
        firstIds = value;
    }

    internal List<long> SecondIds()
    {
        List<long> value = secondIds;
        return value;
    }

    internal void SetSecondIds(List<long> value)
    {
        secondIds = value;
    }
}
