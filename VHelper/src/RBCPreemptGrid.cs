/*
 * Shows RBCPreempt records in a grid whose four columns read the controller id, preempt type,
 * gate-to value and gate action straight off each row object, registering one value provider per
 * column with the base grid.
 */
using VHelper;

/// <summary>
/// Provides a grid view of a RBCPreempt list
/// </summary>
public sealed class RbcPreemptGrid : GridBase<RBCPreempt>
{
  /// <summary>
  /// Initializes a new instance of the <see cref="RbcPreemptGrid"/> class.
  /// </summary>
  /// <param name="name">The name.</param>
  public RbcPreemptGrid(string name) : base(name)
  {
  }

  /// <summary>
  /// Populates the cell value provider map.
  /// </summary>
  protected override void PopulateCellValueProviderMap()
  {
    // Unlike the other three columns, this key is a literal string rather than an UltraManagerForm
    // column-name constant, so renaming the constants does not affect it.
    AddCellValueProvider("ControllerId", RowData => RowData.ControllerId);
    AddCellValueProvider(UltraManagerForm.ColName_PreemptType, RowData => RowData.PreemptType);
    AddCellValueProvider(UltraManagerForm.ColName_PreemptGateTo, RowData => RowData.PreemptGateTo);
    AddCellValueProvider(UltraManagerForm.ColName_PreemptGateAction, RowData => RowData.PreemptGateAction);
  }
}
