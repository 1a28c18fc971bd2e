/*
 * The ring-barrier load of the signal plan builder: a ring-barrier controller's data file
 * (VisualSource) turned into the builder's lists through RbcControllerMapper's ring-barrier
 * copies, as the corridor editor's controller view fills its tables from the same file: phases
 * with each pattern's settings, overlaps, vehicle and pedestrian detectors, pattern schedules,
 * the four ring sequences, one pattern object per pattern number and the controller's global
 * values. A ring-barrier file has no queue detectors, SC communications, preempts or transit
 * tables, so those lists stay empty.
 */
using System.Collections.Generic;
using VHelper;

internal sealed partial class SignalPlanBuilder
{
    private void Load(VisualSource source)
    {
        Controller controller = source.Controller;
        if (controller == null)
        {
            return;
        }

        this.Phases.AddRange(RbcControllerMapper.BuildRbcPhases(source, -1));

        foreach (Pattern pattern in Nz(controller.Patterns))
        {
            foreach (VehicleSignalGroupsInPattern item in Nz(pattern.VehicleSignalGroupsInPattern))
            {
                RBCPhase phase = this.Phases.Find(p => p.Number == item.VehicleSignalGroup);
                if (phase != null)
                {
                    RbcControllerMapper.ApplyVehiclePatternSettings(phase, item, pattern.PatternNumber);
                }
            }

            // Only pattern numbers 1 to 8 have a slot on a phase.
            if (pattern.PatternNumber >= 1 && pattern.PatternNumber <= 8)
            {
                foreach (PedestrianSignalGroupsInPattern item in Nz(pattern.PedestrianSignalGroupsInPattern))
                {
                    RBCPhase phase = this.Phases.Find(p => p.PedSGNumber == item.PedestrianSignalGroup);
                    if (phase != null)
                    {
                        phase.GetPattern(pattern.PatternNumber).PedRecall = item.PedRecall;
                    }
                }

                // Times in the file are tenths of a second.
                this.signalValues[pattern.PatternNumber - 1] = new RBCPattern
                {
                    ID = pattern.PatternNumber,
                    MaxGreenMode = pattern.MaxGreenMode,
                    CycleLength = pattern.CycleLength / 10.0,
                    Offset = pattern.Offset / 10.0,
                    PermissiveMode = pattern.PermissiveMode,
                    UseExplicitForceOffs = pattern.UseExplicitForceOffs
                };
            }
        }

        foreach (VehicleOverlapSignalGroup item in Nz(controller.VehicleOverlapSignalGroups))
        {
            RBCOverlapPhase overlapPhase = new RBCOverlapPhase();
            RbcControllerMapper.ApplyOverlapSignalGroup(overlapPhase, item);
            this.OverlapPhases.Add(overlapPhase);
        }

        foreach (VehicleDetector item in Nz(controller.VehicleDetectors))
        {
            RBCVehDetector detector = new RBCVehDetector();
            RbcControllerMapper.ApplyVehicleDetector(detector, item);
            this.VehicleDetectors.Add(detector);
        }

        foreach (PedestrianDetector item in Nz(controller.PedestrianDetectors))
        {
            RBCPedDetector detector = new RBCPedDetector();
            RbcControllerMapper.ApplyPedDetector(detector, item);
            this.PedestrianDetectors.Add(detector);
        }

        foreach (PatternScheduleItem item in Nz(controller.PatternSchedule?.PatternScheduleItems))
        {
            this.PatternSchedules.Add(new RBCPatternSchedule(item.Pattern.ToString(), item.StartTime.ToString()));
        }

        this.Sequences = RbcControllerMapper.BuildRbcSequences(source);
        this.patternSource = new RBCGlobal
        {
            ExecutionFrequency = controller.ExecutionFrequency,
            OffsetReference = controller.OffsetReference
        };
    }
}
