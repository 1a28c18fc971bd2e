/*
 * Maps four column titles to RBCSCCommunication properties (primary ID, secondary ID, comment and
 * data) by passing each title and a lambda that reads the property to zhz.
 */
using VHelper;

public sealed class RbcscCommunicationCellMap : GridBase<RBCSCCommunication>
{
    public RbcscCommunicationCellMap(string name) : base(name)
    {
    }

    protected override void PopulateCellValueProviderMap()
    {
        zhz("ID primary", (RBCSCCommunication item) => item.Number);
        zhz("ID secondary", (RBCSCCommunication item) => item.SecondaryID);
        zhz("Description", (RBCSCCommunication item) => item.Comment);
        zhz("RBCSC Data", (RBCSCCommunication item) => item.Data);
    }
}
