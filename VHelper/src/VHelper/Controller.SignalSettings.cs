/*
 * Holds a signal controller's settings as plain settable properties: execution frequency, offset
 * reference, pattern schedule and patterns, sequence, detector and input lists, and signal groups.
 * Nothing is computed, and the empty constructor leaves every list null until assigned.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace VHelper
{
    public class Controller
    {
        public Controller ()
        {
        }
        public int ExecutionFrequency { get; set; }
        public string OffsetReference { get; set; }
        public PatternSchedule PatternSchedule { get; set; }
        public List<Pattern> Patterns { get; set; }
        public List<PedestrianDetector> PedestrianDetectors { get; set; }
        public List<PedestrianSignalGroup> PedestrianSignalGroups { get; set; }
        public Sequence Sequence { get; set; }
        public List<VehicleDetector> VehicleDetectors { get; set; }
        /// <summary>
        /// Preempt and transit inputs share one input type and are told apart only by which list
        /// holds them.
        /// </summary>
        public List<PRBCDetectorInput> PreemptInputs { get; set; }
        public List<PRBCDetectorInput> TransitInputs { get; set; }
        public List<VehicleOverlapSignalGroup> VehicleOverlapSignalGroups { get; set; }
        public List<VehicleSignalGroup> VehicleSignalGroups { get; set; }
    }
}
