/*
 * Holds one per-vehicle-class travel-time result, identified by interval, vehicle class and object
 * id as strings.
 */
using Newtonsoft.Json;

namespace VHelper
{
    public class TravelTimeEvalVehClass
    {
        public TravelTimeEvalVehClass() { }
        public string ARG_TIMEINTERVAL { get; set; }
        public string ARG_VEHICLECLASS { get; set; }
        public string OBJECT_ID { get; set; }
        public long VEHS { get; set; }
        /// <summary>
        /// Nullable, unlike VEHS, which defaults to 0.
        /// </summary>
        public double? TRAVTM { get; set; }
        public double? DISTTRAV { get; set; }
    }
}
