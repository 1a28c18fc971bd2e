/*
 * Describes a user-defined attribute as plain string properties plus a flag for whether it may be
 * empty, with no logic.
 */
namespace VHelper
{
    public class VISSIMUserDefinedAttribute
    {
        public string DataSrcType { get; set; }
        public string DataType { get; set; }
        public string Formula { get; set; }
        public string LongName { get; set; }
        public string ShortName { get; set; }
        public string ID { get; set; }
        public string ObjType { get; set; }
        public bool CanBeEmpty { get; set; }
    }
}
