/*
 * Holds one pedestrian detector's settings: its number and the phases it calls (an unparsed
 * string), with the pedestrian count and state a detector grid shows.
 */
namespace VHelper
{
    public class RBCPedDetector
    {
        public RBCPedDetector() { }

        public int Number { get; set; }
        public string Call { get; set; }
        public int PedCount { get; set; }
        public string PedState { get; set; }
    }
}
