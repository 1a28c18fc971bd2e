public sealed partial class QueueDetectorColumns : GridBase<VHelper.RBCQueueDetector>
{
    public QueueDetectorColumns(string name) : base(name)
    {
    }

    /// <summary>
    /// Pairs each column key, Column1 through Column6, with the method that supplies that column's
    /// cell value, passing each pair to AddCellValueProvider.
    /// </summary>
    protected override void PopulateCellValueProviderMap()
    {
        AddCellValueProvider("Column1", GetFirstValue);
        AddCellValueProvider("Column2", GetSecondValue);
        AddCellValueProvider("Column3", GetThirdValue);
        AddCellValueProvider("Column4", GetFourthValue);
        AddCellValueProvider("Column5", GetFifthValue);
        AddCellValueProvider("Column6", GetSixthValue);
    }
}
