/*
 * One timing pattern of a ring-barrier controller as read from its file: the pattern number, the
 * cycle length and offset in tenths of a second, the max-green and permissive modes, whether
 * force-offs are explicit, and the settings of each vehicle and pedestrian signal group in it.
 * The lists stay null until assigned, like the other controller lists.
 */
using System.Collections.Generic;

namespace VHelper
{
    public class Pattern
    {
        public int PatternNumber { get; set; }
        public int CycleLength { get; set; }
        public int Offset { get; set; }
        public string MaxGreenMode { get; set; }
        public string PermissiveMode { get; set; }
        public bool UseExplicitForceOffs { get; set; }
        public List<VehicleSignalGroupsInPattern> VehicleSignalGroupsInPattern { get; set; }
        public List<PedestrianSignalGroupsInPattern> PedestrianSignalGroupsInPattern { get; set; }
    }
}
