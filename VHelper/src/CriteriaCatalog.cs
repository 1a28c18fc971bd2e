/*
 * Builds the fixed list of calibration criteria sets, each a new CalibrationCriteria whose volume
 * bands, location rules, GEH, network-total, travel-time and run-count settings are filled in by
 * an object initializer. GetAllCriteria calls every factory again on each call, so callers get new
 * objects they can change without touching anyone else's copy. FindCriteria searches that new list
 * by Id. The factories share no state, and the two private helpers return a new list per call, so
 * sets built from the same helper never share a list instance.
 */
using System.Collections.Generic;
using System.Linq;
using VHelper.Calibration;

public static class CriteriaCatalog
{
    /// <summary>
    /// The order of this array is the order callers see. The first entry comes from
    /// CalibrationCriteria.Vdot() and the rest from the factories below, and all eight objects are
    /// rebuilt on every call.
    /// </summary>
    public static IReadOnlyList<CalibrationCriteria> GetAllCriteria() { return new[] { CalibrationCriteria.Vdot(), CreateBaseCriteria(), CreateTravelTimeCriteria(), CreateLongRouteCriteria(), CreateVolumeBandCriteria(), CreateLocationCriteria(), CreateFreewaySpeedCriteria(), CreateArterialSpeedCriteria() }; }
    /// <summary>
    /// Builds the whole list and returns the first entry whose Name equals id by ordinal,
    /// case-sensitive string comparison. It returns null when nothing matches.
    /// </summary>
    public static CalibrationCriteria FindCriteria(string id) { return GetAllCriteria().FirstOrDefault(criterion => criterion.Name == id); }

    /// <summary>
    /// Three bands in rising UpperBound order. The first and last set IsAbsolute and the middle one
    /// leaves it at its default. The last band has no UpperBound, so it is open-ended. A new list
    /// is built per call, so the two sets that use it never share band objects.
    /// </summary>
    private static List<CalibrationVolumeBand> Table2Bands()
    {
        return new List<CalibrationVolumeBand>
        {
            new CalibrationVolumeBand { UpperBound = 700, Tolerance = 100, IsAbsolute = true },
            new CalibrationVolumeBand { UpperBound = 2700, Tolerance = 0.15 },
            new CalibrationVolumeBand { UpperBound = null, Tolerance = 400, IsAbsolute = true },
        };
    }

    /// <summary>
    /// Uses the three Table2Bands bands, counts GEH as a criterion with threshold 5 and share 0.85,
    /// and needs at least 2 runs.
    /// </summary>
    public static CalibrationCriteria CreateBaseCriteria()
    {
        return new CalibrationCriteria
        {
            Name = "VDOT", Reference = "TAT Chapter 2, Table 2; Table 3; Table 4",
            NotChecked = "travel times; GEH includes flows at or below 100 vph (Table 2)",
            VolumeBands = Table2Bands(),
            VolumeShare = 0.85,
            CheckGeh = true, GehIsCriterion = true, GehThreshold = 5, GehShare = 0.85,
            NetworkGehThreshold = 4, NetworkTotalTolerance = 0.05,
            ArterialTravelTimeTolerance = 0.15, FreewayTravelTimeTolerance = 0.15,
            TravelTimeMinimumSeconds = 60, TravelTimeMinimumMiles = 0,
            TravelTimeShare = 0.85,
            SampleConfidence = 0.95, SampleTolerance = 0.10, MinimumRuns = 2,
        };
    }

    /// <summary>
    /// Differs from CreateBaseCriteria in four ways: it has no volume bands, GEH is checked but not
    /// marked as a criterion, TravelTimeVariation is on, and MinimumRuns is 4.
    /// </summary>
    public static CalibrationCriteria CreateTravelTimeCriteria()
    {
        return new CalibrationCriteria
        {
            Name = "PennDOT", Reference = "TAT Chapter 2, Table 16 and section 6.3",
            NotChecked = "speeds; travel times are aggregated over corridors, not per checkpoint (section 6.3)",
            VolumeBands = new List<CalibrationVolumeBand>(),
            VolumeShare = 0.85,
            CheckGeh = true, GehIsCriterion = false, GehThreshold = 5, GehShare = 0.85,
            NetworkGehThreshold = 4, NetworkTotalTolerance = 0.05,
            ArterialTravelTimeTolerance = 0.15, FreewayTravelTimeTolerance = 0.15,
            TravelTimeMinimumSeconds = 60, TravelTimeMinimumMiles = 0,
            TravelTimeShare = 0.85, TravelTimeVariation = true,
            SampleConfidence = 0.95, SampleTolerance = 0.10, MinimumRuns = 4,
        };
    }

    /// <summary>
    /// Shares the base bands but raises NetworkGehThreshold to 5, adds a TravelTimeMinimumMiles of
    /// 1.5 beside the 60-second minimum, and requires 10 runs.
    /// </summary>
    public static CalibrationCriteria CreateLongRouteCriteria()
    {
        return new CalibrationCriteria
        {
            Name = "TxDOT", Reference = "TAT Chapter 2, Table 17",
            NotChecked = "travel times; GEH includes flows at or below 100 vph (section 6.2's screening rule)",
            VolumeBands = Table2Bands(),
            VolumeShare = 0.85,
            CheckGeh = true, GehIsCriterion = true, GehThreshold = 5, GehShare = 0.85,
            NetworkGehThreshold = 5, NetworkTotalTolerance = 0.05,
            ArterialTravelTimeTolerance = 0.15, FreewayTravelTimeTolerance = 0.15,
            TravelTimeMinimumSeconds = 60, TravelTimeMinimumMiles = 1.5,
            TravelTimeShare = 0.85, SampleConfidence = 0.95, SampleTolerance = 0.10, MinimumRuns = 10,
        };
    }

    /// <summary>
    /// Replaces the mixed bands with four bands that all leave IsAbsolute unset. Tolerances fall
    /// from 0.20 to 0.05 as UpperBound rises, and the last band is open-ended. GEH is checked but
    /// not marked as a criterion.
    /// </summary>
    public static CalibrationCriteria CreateVolumeBandCriteria()
    {
        return new CalibrationCriteria
        {
            Name = "CalDOT", Reference = "TAT Chapter 2, Table 2",
            NotChecked = "speeds and travel times (sections 10.3, 10.7)",
            VolumeBands = new List<CalibrationVolumeBand>
            {
                new CalibrationVolumeBand { UpperBound = 100, Tolerance = 0.20 },
                new CalibrationVolumeBand { UpperBound = 300, Tolerance = 0.15 },
                new CalibrationVolumeBand { UpperBound = 1000, Tolerance = 0.10 },
                new CalibrationVolumeBand { UpperBound = null, Tolerance = 0.05 },
            },
            VolumeShare = 0.85,
            CheckGeh = true, GehIsCriterion = false, GehThreshold = 5, GehShare = 0.85,
            NetworkGehThreshold = 4, NetworkTotalTolerance = 0.05,
            ArterialTravelTimeTolerance = 0.15, FreewayTravelTimeTolerance = 0.15,
            TravelTimeMinimumSeconds = 60, TravelTimeMinimumMiles = 0,
            TravelTimeShare = 0.85, SampleConfidence = 0.95, SampleTolerance = 0.10, MinimumRuns = 10,
        };
    }

    /// <summary>
    /// Checks volumes through LocationRules instead of bands: CheckGeh is off, NetworkGehThreshold
    /// is 0 and NetworkTotalOfLinks is on. Two rules carry the same Locations text and differ only
    /// in Test, Value, CountsOver and Share, so Locations alone does not identify a rule.
    /// </summary>
    public static CalibrationCriteria CreateLocationCriteria()
    {
        return new CalibrationCriteria
        {
            Name = "RTI", Reference = "TAT Chapter 2, Table 18",
            NotChecked = "GEH (n/a for screenlines), speeds and travel times",
            VolumeBands = new List<CalibrationVolumeBand>(),
            LocationRules = new List<CalibrationLocationRule>
            {
                new CalibrationLocationRule { Locations = "screenline (directional flow; assignment only)", Test = "VehicleVolume", Value = 5, Share = 0.85 },
                new CalibrationLocationRule { Locations = "4 screenline", Test = "VehicleVolume", Value = 5, Share = 1.0 },
                new CalibrationLocationRule { Locations = "5-6 screenline", Test = "VehicleVolume", Value = 5, Share = 1.0 },
                new CalibrationLocationRule { Locations = "screenline (counts over 100 vph)", Test = "VehicleVolume", Value = 5, CountsOver = 100, Share = 1.0 },
                new CalibrationLocationRule { Locations = "screenline (directional flow; assignment only)", Test = "AbsoluteVolume", Value = 400, CountsOver = 2700, Share = 0.85 },
            },
            VolumeShare = 0.85,
            CheckGeh = false, GehIsCriterion = true, GehThreshold = 5, GehShare = 0.85,
            NetworkGehThreshold = 0, NetworkTotalTolerance = 0.05, NetworkTotalOfLinks = true,
            ArterialTravelTimeTolerance = 0.15, FreewayTravelTimeTolerance = 0.15,
            TravelTimeMinimumSeconds = 60, TravelTimeMinimumMiles = 0,
            TravelTimeShare = 1.0, SampleConfidence = 0.95, SampleTolerance = 0.10, MinimumRuns = 10,
        };
    }

    /// <summary>
    /// Four lane-volume rules. The first three use Value 3 with Share 1.0, and the last uses Value
    /// 5 with Share 0.85. A new list is returned per call because two criteria sets use it.
    /// </summary>
    private static List<CalibrationLocationRule> OdotLinkRules()
    {
        return new List<CalibrationLocationRule>
        {
            new CalibrationLocationRule { Locations = "1-3 screenline", Test = "VehicleVolume", Value = 3, Share = 1.0, LaneVolumes = true },
            new CalibrationLocationRule { Locations = "4 screenline", Test = "VehicleVolume", Value = 3, Share = 1.0, LaneVolumes = true },
            new CalibrationLocationRule { Locations = "5-6 screenline", Test = "VehicleVolume", Value = 3, Share = 1.0, LaneVolumes = true },
            new CalibrationLocationRule { Locations = "7 screenline", Test = "VehicleVolume", Value = 5, Share = 0.85, LaneVolumes = true },
        };
    }

    /// <summary>
    /// Travel time is judged by speed here: TravelTimeBySpeed is on, FreewaySpeedTolerance and
    /// ArterialFreeFlowShare are set, and both travel-time minimums are zero. The values match
    /// CreateArterialSpeedCriteria except for the three texts and 11 runs instead of 2.
    /// </summary>
    public static CalibrationCriteria CreateFreewaySpeedCriteria()
    {
        return new CalibrationCriteria
        {
            Name = "ODOT", Reference = "TAT Chapter 2, Table 19",
            NotChecked = "speeds and travel times",
            VolumeBands = new List<CalibrationVolumeBand>(),
            LocationRules = OdotLinkRules(),
            VolumeShare = 0.85,
            CheckGeh = false, GehIsCriterion = true, GehThreshold = 5, GehShare = 0.85,
            NetworkGehThreshold = 0, NetworkTotalTolerance = 0.05, NetworkTotalOfLinks = true,
            ArterialTravelTimeTolerance = 0.15, FreewayTravelTimeTolerance = 0.15,
            TravelTimeMinimumSeconds = 0, TravelTimeMinimumMiles = 0, TravelTimeShare = 1.0, TravelTimeBySpeed = true,
            FreewaySpeedTolerance = 3, ArterialFreeFlowShare = 0.10,
            SampleConfidence = 0.95, SampleTolerance = 0.10, MinimumRuns = 11,
        };
    }

    /// <summary>
    /// Same values as CreateFreewaySpeedCriteria apart from Name, Reference, NotChecked and a
    /// MinimumRuns of 2. The shared settings are written out separately in each method.
    /// </summary>
    public static CalibrationCriteria CreateArterialSpeedCriteria()
    {
        return new CalibrationCriteria
        {
            Name = "Gener8", Reference = "TAT Chapter 2, Table 21",
            NotChecked = "GEH, travel time and speed measures (Table 21 does not tabulate them)",
            VolumeBands = new List<CalibrationVolumeBand>(),
            LocationRules = OdotLinkRules(),
            VolumeShare = 0.85,
            CheckGeh = false, GehIsCriterion = true, GehThreshold = 5, GehShare = 0.85,
            NetworkGehThreshold = 0, NetworkTotalTolerance = 0.05, NetworkTotalOfLinks = true,
            ArterialTravelTimeTolerance = 0.15, FreewayTravelTimeTolerance = 0.15,
            TravelTimeMinimumSeconds = 0, TravelTimeMinimumMiles = 0, TravelTimeShare = 1.0, TravelTimeBySpeed = true,
            FreewaySpeedTolerance = 3, ArterialFreeFlowShare = 0.10,
            SampleConfidence = 0.95, SampleTolerance = 0.10, MinimumRuns = 2,
        };
    }
}
