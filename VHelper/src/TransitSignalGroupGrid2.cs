/*
 * Defines a grid over RBCTransitSG rows whose columns are registered by property name, each paired
 * with a delegate that reads that property from a row; the network folder goes unchanged to the
 * GridBase constructor.
 */
using VHelper;

public sealed class TransitSignalGroupGrid2 : GridBase<RBCTransitSG>
{
    public TransitSignalGroupGrid2(string networkFolder) : base(networkFolder)
    {
    }

    /// <summary>
    /// Keys come from nameof, so renaming a property on RBCTransitSG changes its key here at
    /// compile time instead of leaving a stale string.
    /// </summary>
    protected override void PopulateCellValueProviderMap()
    {
        AddCellValueProvider(nameof(RBCTransitSG.SignalControllerID), m => m.SignalControllerID);
        AddCellValueProvider(nameof(RBCTransitSG.SignalGroupID), m => m.SignalGroupID);
        AddCellValueProvider(nameof(RBCTransitSG.ControllerFilePath), m => m.ControllerFilePath);
        AddCellValueProvider(nameof(RBCTransitSG.AutoGenerate), m => m.AutoGenerate);
        AddCellValueProvider(nameof(RBCTransitSG.MaxCallDuration), m => m.MaxCallDuration);
        AddCellValueProvider(nameof(RBCTransitSG.ServiceTime), m => m.ServiceTime);
        AddCellValueProvider(nameof(RBCTransitSG.ClearTime), m => m.ClearTime);
        AddCellValueProvider(nameof(RBCTransitSG.CanterlineStart), m => m.CanterlineStart);
        AddCellValueProvider(nameof(RBCTransitSG.CanterlineMid), m => m.CanterlineMid);
        AddCellValueProvider(nameof(RBCTransitSG.BerthAssignmentStart), m => m.BerthAssignmentStart);
        AddCellValueProvider(nameof(RBCTransitSG.BerthAssignmentMid), m => m.BerthAssignmentMid);
        AddCellValueProvider(nameof(RBCTransitSG.LinkID), m => m.LinkID);
        AddCellValueProvider(nameof(RBCTransitSG.BerthID), m => m.BerthID);
    }
}
