/// <summary>
/// Колонки таблицы результатов преемпции.
/// </summary>
public sealed partial class RbcPreemptColumnMap : GridBase<VHelper.RBCPreempt>
{
    /// <summary>
    /// The name is passed unchanged to the GridBase constructor.
    /// </summary>
    public RbcPreemptColumnMap(string name) : base(name)
    {
    }

    /// <summary>
    /// Registers nine columns, each pairing a header text from RuntimeGuard.Lookup with a selector
    /// method. Columns are added in this order: the first selector through the ninth.
    /// </summary>
    protected override void PopulateCellValueProviderMap()
    {
        AddCellValueProvider(RuntimeGuard.Lookup(1924354328), FirstSelector);
        AddCellValueProvider(RuntimeGuard.Lookup(1924403042), SecondSelector);
        AddCellValueProvider(RuntimeGuard.Lookup(1924354420), ThirdSelector);
        AddCellValueProvider(RuntimeGuard.Lookup(1924354405), FourthSelector);
        AddCellValueProvider(RuntimeGuard.Lookup(1924354389), FifthSelector);
        AddCellValueProvider(RuntimeGuard.Lookup(1924354376), SixthSelector);
        AddCellValueProvider(RuntimeGuard.Lookup(1924354745), SeventhSelector);
        AddCellValueProvider(RuntimeGuard.Lookup(1924354711), EighthSelector);
        AddCellValueProvider(RuntimeGuard.Lookup(1924354702), NinthSelector);
    }
}
