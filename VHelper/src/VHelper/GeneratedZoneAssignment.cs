/*
 * Records a StreetLight zone assigned to a generated zone, with its stable key, zone id and last
 * known description. A retired flag marks the assignment retired while the record stays in place.
 */
namespace VHelper
{
    /// <summary>
    /// One StreetLight zone assigned to a generated zone row. Each assignment
    /// is individually retirable.
    /// </summary>
    public class GeneratedZoneAssignment
    {
        public string StableKey { get; set; }
        public int ZoneId { get; set; }
        public string StreetLightZoneId { get; set; }
        public string LastKnownDescription { get; set; }
        public bool IsRetired { get; set; }
    }
}
