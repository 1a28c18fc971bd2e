/*
 * A pedestrian detector of a signal controller: its ID, the signal groups it calls and the detector
 * port it reads (0 when unused).
 */
using System.Collections.Generic;

namespace VHelper
{
    public class PedestrianDetector
    {
        public int ID { get; set; }
        public List<int> CalledSGs { get; set; }
        public int PedDetPort { get; set; }
    }
}
