public sealed partial class QueueDetectorColumns : GridBase<VHelper.RBCQueueDetector>
{
    public QueueDetectorColumns(string name) : base(name)
    {
    }

    /// <summary>
    /// Pairs each column key, Column1 through Column6, with the method that supplies that column's
    /// cell value, passing each pair to zhz.
    /// </summary>
    protected override void PopulateCellValueProviderMap()
    {
        zhz("Column1", GetFirstValue);
        zhz("Column2", GetSecondValue);
        zhz("Column3", GetThirdValue);
        zhz("Column4", GetFourthValue);
        zhz("Column5", GetFifthValue);
        zhz("Column6", GetSixthValue);
    }
}
