/*
 * Holds transit settings that apply globally as plain properties, six integers and two strings,
 * left at zero or null by the empty constructor.
 */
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
        public int MinimumGreen { get; set; }
        public int MaximumGreen { get; set; }
        public int YellowRed { get; set; }
        public int DemandDistanceCheckIn { get; set; }
    }
}
