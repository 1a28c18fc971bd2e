/*
 * Binds the cell value methods of a grid whose rows are RBCOverlapPhase. The constructor only
 * passes the path on to GridBase.
 */
using VHelper;

/// <summary>
/// 重叠阶段的表格，为每一列登记单元格取值方法。
/// </summary>
public sealed partial class OverlapPhaseSheet : GridBase<RBCOverlapPhase>
{
    public OverlapPhaseSheet(string path) : base(path)
    {
    }

    /// <summary>
    /// Registers eleven providers. Each is keyed by a value from RuntimeGuard.Lookup and paired
    /// with GetCellValue1 through GetCellValue11 in that order, so each key goes with the method on
    /// the same line.
    /// </summary>
    protected override void PopulateCellValueProviderMap()
    {
        AddCellValueProvider(RuntimeGuard.Lookup(1924353920), GetCellValue1);
        AddCellValueProvider(RuntimeGuard.Lookup(1924354035), GetCellValue2);
        AddCellValueProvider(RuntimeGuard.Lookup(1924354029), GetCellValue3);
        AddCellValueProvider(RuntimeGuard.Lookup(1924354015), GetCellValue4);
        AddCellValueProvider(RuntimeGuard.Lookup(1924352824), GetCellValue5);
        AddCellValueProvider(RuntimeGuard.Lookup(1924353844), GetCellValue6);
        AddCellValueProvider(RuntimeGuard.Lookup(1924353851), GetCellValue7);
        AddCellValueProvider(RuntimeGuard.Lookup(1924353814), GetCellValue8);
        AddCellValueProvider(RuntimeGuard.Lookup(1924353795), GetCellValue9);
        AddCellValueProvider(RuntimeGuard.Lookup(1924353916), GetCellValue10);
        AddCellValueProvider(RuntimeGuard.Lookup(1924353877), GetCellValue11);
    }

    // One column per RBCOverlapPhase setting, in the order the class declares them.
    private static object GetCellValue1(RBCOverlapPhase phase) => phase.Number;

    private static object GetCellValue2(RBCOverlapPhase phase) => phase.ParentPhase;

    private static object GetCellValue3(RBCOverlapPhase phase) => phase.DelayGreen;

    private static object GetCellValue4(RBCOverlapPhase phase) => phase.TrailGreen;

    private static object GetCellValue5(RBCOverlapPhase phase) => phase.YellowClr;

    private static object GetCellValue6(RBCOverlapPhase phase) => phase.RedClr;

    private static object GetCellValue7(RBCOverlapPhase phase) => phase.NegativeGreen;

    private static object GetCellValue8(RBCOverlapPhase phase) => phase.NegativeVehicle;

    private static object GetCellValue9(RBCOverlapPhase phase) => phase.NegativeOverlap;

    private static object GetCellValue10(RBCOverlapPhase phase) => phase.DelayEnable;

    private static object GetCellValue11(RBCOverlapPhase phase) => phase.TrailEnable;
}
