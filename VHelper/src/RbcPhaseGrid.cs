/*
 * Grid of signal phases that shows each phase's ID, name and duration in the columns No, Name and
 * Duration.
 */
using VHelper;

public sealed class RbcPhaseGrid : GridBase<RBCPhase>
{
    public RbcPhaseGrid(string aName) : base(aName)
    {
    }

    protected override void PopulateCellValueProviderMap()
    {
        AddCellValueProvider("No", aPhase => aPhase.Number);
        AddCellValueProvider("Name", aPhase => aPhase.SGName);
        AddCellValueProvider("Duration", aPhase => aPhase.Duration);
    }
}
