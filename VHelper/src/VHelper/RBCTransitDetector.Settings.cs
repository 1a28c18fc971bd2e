/*
 * Holds another set of settings as plain read-write properties with no validation; integers and
 * doubles default to zero, strings to null and the flag to false.
 */
using System.Xml.Serialization;

namespace VHelper
{
    public class RBCTransitDetector
    {
        /// <summary>
        /// Keep a public parameterless constructor if other constructors are added, since
        /// XmlSerializer needs one to create instances.
        /// </summary>
        public RBCTransitDetector()
        {

        }
        public int Number { get; set; }
        public string Call { get; set; }
        public string CallLRV { get; set; }
        public string CheckOut { get; set; }
        public double DelayTime { get; set; }
        public double ExtendTime { get; set; }
        public int TravelTime { get; set; }
        public int TravelTimeSlack { get; set; }
        public int AdjustStep { get; set; }
        public int AdjustMax { get; set; }
        public int Lateness { get; set; }
        public int CheckoutLimit { get; set; }
        public string CheckoutMode { get; set; }
        public string DetectorType { get; set; }
        public bool CallingPoint { get; set; }
        public int CheckinNumber { get; set; }
        public int CheckoutNumber { get; set; }
        public int PresenceNumber { get; set; }
    }
}
