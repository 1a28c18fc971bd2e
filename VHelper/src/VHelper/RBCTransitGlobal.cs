/*
 * Holds values shared by all transit entries: detector slack and threshold as ints, and two
 * alternative sequence texts.
 */
namespace VHelper
{
    public class RBCTransitGlobal
    {
        public RBCTransitGlobal() { }
        public int DetectorSlack { get; set; }
        public int DetectorThreshold { get; set; }
        public string FreeAltSequence { get; set; }
        public string CoordAltSequence { get; set; }
    }
}
