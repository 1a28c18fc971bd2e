/*
 * Two flat row records of node evaluation results: one per time interval and node object, and the
 * other split further by vehicle class. Totals are stored as doubles, and vehicle and person
 * counts as longs.
 */
namespace VHelper
{
    public class NodeEval
    {
        public string ARG_TIMEINTERVAL { get; set; }
        public string OBJECT_ID { get; set; }
        public double QLEN { get; set; }
        public double QLENMAX { get; set; }
        public double SUMDISTANCES { get; set; }
        public double SUMDELAYS { get; set; }
        public double SUMSTOPS { get; set; }
        public double SUMDESSPEEDS { get; set; }
    }

    public class NodeEvalVehClass
    {
        public string ARG_TIMEINTERVAL { get; set; }
        public string ARG_VEHICLECLASS { get; set; }
        public string OBJECT_ID { get; set; }
        public long VEHS { get; set; }
        public long PERS { get; set; }
        /// <summary>
        /// Only VEHDELAY is nullable, so a row can lack a vehicle delay while its other measures
        /// still hold numbers.
        /// </summary>
        public double? VEHDELAY { get; set; }
        public double PERSDELAY { get; set; }
        public double STOPDELAY { get; set; }
        public double STOPS { get; set; }
    }
}
