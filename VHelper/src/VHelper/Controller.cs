/*
 * Groups a signal controller's settings as plain properties: execution frequency, offset
 * reference, pattern schedule and patterns, sequence, and the lists of detectors and signal
 * groups. Preempt and transit inputs share the PRBCDetectorInput type. Nothing here initializes
 * the lists, so each one stays null until it is assigned.
 */
using System.Collections.Generic;

namespace VHelper;

public class Controller
{
    public int ExecutionFrequency { get; set; }
    public string OffsetReference { get; set; }
    public PatternSchedule PatternSchedule { get; set; }
    public List<Pattern> Patterns { get; set; }
    public List<PedestrianDetector> PedestrianDetectors { get; set; }
    public List<PedestrianSignalGroup> PedestrianSignalGroups { get; set; }
    public Sequence Sequence { get; set; }
    public List<VehicleDetector> VehicleDetectors { get; set; }
    public List<PRBCDetectorInput> PreemptInputs { get; set; }
    public List<PRBCDetectorInput> TransitInputs { get; set; }
    public List<VehicleOverlapSignalGroup> VehicleOverlapSignalGroups { get; set; }
    public List<VehicleSignalGroup> VehicleSignalGroups { get; set; }
}
