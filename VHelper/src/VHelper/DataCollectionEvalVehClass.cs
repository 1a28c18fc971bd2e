/*
 * One data collection result per time interval and vehicle class, with attribute-named properties.
 * The nullable averages, delay and rate may be absent, while the other measures always hold a
 * value.
 */
namespace VHelper
{
    public class DataCollectionEvalVehClass
    {
        public string ARG_TIMEINTERVAL { get; set; }
        public string ARG_VEHICLECLASS { get; set; }
        public string OBJECT_ID { get; set; }
        public double ACCELERATION { get; set; }
        public double DIST { get; set; }
        public double LENGTH { get; set; }
        public long VEHS { get; set; }
        public long PERS { get; set; }
        public double OCCUPTM { get; set; }
        public double? QUEUEDELAY { get; set; }
        public double? SPEEDAVGARITH { get; set; }
        public double? SPEEDAVGHARM { get; set; }
        public double? OCCUPRATE { get; set; }
    }
}
