/*
 * A named grid over RBCPedDetector rows with two columns, one showing each detector's pedestrian
 * count and one its state, with column keys taken from RuntimeGuard.Lookup.
 */
using System;
using VHelper;

public sealed class PedDetectorGrid : GridBase<RBCPedDetector>
{
    public PedDetectorGrid(string name) : base(name)
    {
    }

    protected override void PopulateCellValueProviderMap()
    {
        AddCellValueProvider(RuntimeGuard.Lookup(1924354448), detector => detector.PedCount);
        AddCellValueProvider(RuntimeGuard.Lookup(1924354446), detector => detector.PedState);
    }
}
