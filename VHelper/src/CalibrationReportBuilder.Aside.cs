/*
 * Moved aside unchanged from CalibrationReportBuilder.BuildSampleSize: the three run-consistency
 * measures of the sample-size estimate. Their selectors (FirstRunMeasure, SecondRunMeasure,
 * ThirdRunMeasure) were lost, and which three of the seven CalibrationRunMeasures values they read
 * can't be told: their labels are hidden strings. Out of the build; CalibrationReportBuilder
 * declares AddConsistencyMeasures as a partial method, so without this file the estimate uses the
 * peak-hour link and movement measures only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper.Calibration;

internal static partial class CalibrationReportBuilder
{
    static partial void AddConsistencyMeasures(List<Tuple<string, List<double>>> measures, CalibrationConsistency consistency)
    {
            measures.Add(Tuple.Create(RuntimeGuard.Lookup(1924622960), ToDoubleList(consistency.Runs.Select(FirstRunMeasure))));
            measures.Add(Tuple.Create(RuntimeGuard.Lookup(1924622940), ToDoubleList(consistency.Runs.Select(SecondRunMeasure))));
            measures.Add(Tuple.Create(RuntimeGuard.Lookup(1924610445), ToDoubleList(consistency.Runs.Select(ThirdRunMeasure))));
    }
}
