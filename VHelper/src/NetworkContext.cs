/*
 * Holds one mutable VISSIMNetwork reference, read and replaced through the Network method pair.
 */
using VHelper;

internal sealed class NetworkContext
{
    private VISSIMNetwork _network;

    public NetworkContext()
    {
    }

    internal VISSIMNetwork Network()
    {
        return _network;
    }

    internal void Network(VISSIMNetwork value)
    {
        _network = value;
    }
}
