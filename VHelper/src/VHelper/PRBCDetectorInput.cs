/*
 * A preempt or transit input of a signal controller: the detector ports it reads for presence,
 * check-in and check-out (0 when unused).
 */
namespace VHelper
{
    public class PRBCDetectorInput
    {
        public int PresenceDetectorPort { get; set; }
        public int CheckInDetectorPort { get; set; }
        public int CheckOutDetectorPort { get; set; }
    }
}
