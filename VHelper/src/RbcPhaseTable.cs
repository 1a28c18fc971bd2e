/*
 * Presents RBC phases as a named grid whose single column, FullDescription, reads each phase's
 * full description.
 */
using VHelper;

public sealed class RbcPhaseTable : GridBase<RBCPhase> {
    public RbcPhaseTable(string tableName) : base(tableName) {
    }

    protected override void PopulateCellValueProviderMap() {
        AddCellValueProvider("FullDescription", x => x.FullDescription);
    }
}
