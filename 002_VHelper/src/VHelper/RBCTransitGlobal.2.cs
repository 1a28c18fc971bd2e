using System.Xml.Serialization;

namespace VHelper
{
    public class RBCTransitGlobal
    {
        public RBCTransitGlobal()
        {

        }
        public int DetectorSlack { get; set; }
        public int DetectorThreshold { get; set; }
        public string FreeAltSequence { get; set; }
        public string CoordAltSequence { get; set; }
    }
}
