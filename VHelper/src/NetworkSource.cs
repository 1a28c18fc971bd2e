/*
 * Holds a loaded network and its count comparisons in two independent fields; the setters replace
 * references without validation, and both read back null until set.
 */
using System.Collections.Generic;
using VHelper;

internal sealed class NetworkSource
{
    private VISSIMNetwork _network;
    private IList<CountComparison2> _items;

    internal VISSIMNetwork GetNetwork()
    {
        return _network;
    }

    internal void SetNetwork(VISSIMNetwork network)
    {
        _network = network;
    }

    internal IList<CountComparison2> GetItems()
    {
        return _items;
    }

    internal void SetItems(IList<CountComparison2> items)
    {
        _items = items;
    }
}
