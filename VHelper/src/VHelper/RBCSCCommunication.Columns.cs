/*
 * SC communication values that RbcscCommunicationCellMap shows as columns and that the controller
 * loaders do not fill: they stand empty until a loader sets them.
 */
namespace VHelper
{
    public partial class RBCSCCommunication
    {
        public int SecondaryID { get; set; }
        public string Comment { get; set; }
        public string Data { get; set; }
    }
}
