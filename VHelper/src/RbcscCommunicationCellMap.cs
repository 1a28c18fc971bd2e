/*
 * Maps four column titles to RBCSCCommunication properties (primary ID, secondary ID, comment and
 * data) by passing each title and a lambda that reads the property to AddCellValueProvider.
 */
using VHelper;

public sealed class RbcscCommunicationCellMap : GridBase<RBCSCCommunication>
{
    public RbcscCommunicationCellMap(string name) : base(name)
    {
    }

    protected override void PopulateCellValueProviderMap()
    {
        AddCellValueProvider("ID primary", (RBCSCCommunication item) => item.Number);
        AddCellValueProvider("ID secondary", (RBCSCCommunication item) => item.SecondaryID);
        AddCellValueProvider("Description", (RBCSCCommunication item) => item.Comment);
        AddCellValueProvider("RBCSC Data", (RBCSCCommunication item) => item.Data);
    }
}
