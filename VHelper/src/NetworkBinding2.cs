/*
 * What the count-station layer draws from: the network, its count stations, and a delegate that
 * gives the current time slice when the layer is drawn.
 */
using System;
using System.Collections.Generic;
using VHelper;

internal sealed class NetworkBinding2
{
    private VISSIMNetwork network;
    private List<CountStation> countStations;
    private Func<int> countProvider;

    internal VISSIMNetwork GetNetwork()
    {
        return network;
    }

    internal void SetNetwork(VISSIMNetwork value)
    {
        network = value;
    }

    internal List<CountStation> GetCountStations()
    {
        return countStations;
    }

    internal void SetCountStations(List<CountStation> value)
    {
        countStations = value;
    }

    internal Func<int> GetCountProvider()
    {
        return countProvider;
    }

    internal void SetCountProvider(Func<int> value)
    {
        countProvider = value;
    }
}
