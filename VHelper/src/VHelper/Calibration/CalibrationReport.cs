/*
 * Holds the data of a calibration report and the rule logic that scores each count.
 * CalibrationLocationRule is the only type with real behaviour: AppliesTo picks which counts a
 * rule covers, Meets scores one count against a fixed-volume, percent or divergence test, and
 * Validate, DescribeTest, Describe and Item check and label the rule. The other types are plain
 * property bags that CalibrationReport gathers into lists per movement, link, intersection,
 * travel-time route and hour, with summary and tally rows beside them. Several read-only
 * properties derive text or pass flags from sibling values, so those values must be set before the
 * property is read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VHelper.Calibration
{
    /// <summary>
    /// One count's fit for one hour. The nullable members let a row carry a count with no simulated
    /// value and no verdict, matching the null results that CalibrationLocationRule.Meets and GehOf
    /// can return.
    /// </summary>
    public sealed class CalibrationHourFit
    {
        /// <summary>
        /// Defaults to -1, so a fit that was never given a band stays distinct from band 0.
        /// </summary>
        public int Band { get; set; } = -1;
        public string Rules { get; set; } = string.Empty;
        public string Los { get; set; } = string.Empty;
        public int StartTime { get; set; }
        public double Count { get; set; }
        public double? Simulated { get; set; }
        public double? Difference { get; set; }
        public double? PercentDifference { get; set; }
        public bool? MeetsVolume { get; set; }
        public double? Geh { get; set; }
        public bool? MeetsGeh { get; set; }
        public double? LaneGeh { get; set; }
        public bool? MeetsRules { get; set; }
        public double? Delay { get; set; }
        public double? QueueAverage { get; set; }
        public double? QueueMax { get; set; }
    }

    public sealed class CalibrationHourSummary
    {
        public List<CalibrationBandTally> Bands { get; set; } = new List<CalibrationBandTally>();
        public int StartTime { get; set; }
        public int Checked { get; set; }
        public int Passing { get; set; }
        public double? Share { get; set; }
        public bool? Met { get; set; }
        public int GehChecked { get; set; }
        public int GehPassing { get; set; }
        public double? GehShare { get; set; }
        public bool? GehMet { get; set; }
        public int WithoutResults { get; set; }
        public int ZeroCounts { get; set; }
    }

    public sealed class CalibrationIntersectionHour
    {
        public string Los { get; set; } = string.Empty;
        public string Approach { get; set; } = string.Empty;
        public int StartTime { get; set; }
        public double Volume { get; set; }
        public double? Delay { get; set; }

        /// <summary>
        /// Joins Los, a looked-up separator, Delay formatted with a looked-up format under
        /// invariant culture, and a looked-up suffix. Invariant culture keeps the decimal mark the
        /// same whatever the machine locale. Without a delay the Los is dropped as well, and one
        /// fixed looked-up text stands in for the whole value.
        /// </summary>
        public string LosAndDelay
        {
            get
            {
                return Delay.HasValue
                    ? Los + ResourceStrings.Lookup(1924536494) + Delay.Value.ToString(ResourceStrings.Lookup(1924566194), CultureInfo.InvariantCulture) + ResourceStrings.Lookup(1924536465)
                    : ResourceStrings.Lookup(1924544803);
            }
        }

        /// <summary>
        /// Appends the approach only when there is a delay and Approach is non-empty, so a row
        /// without a delay never shows an approach.
        /// </summary>
        public string Display
        {
            get
            {
                return Delay.HasValue && Approach.Length > 0 ? LosAndDelay + ResourceStrings.Lookup(1924540373) + Approach : LosAndDelay;
            }
        }
    }

    /// <summary>
    /// Control and Basis are derived from Signalized and WorstApproach on each read, so set the
    /// flags rather than the text.
    /// </summary>
    public sealed class CalibrationIntersectionRow
    {
        public string Name { get; set; } = string.Empty;
        public string Note { get; set; } = string.Empty;
        public List<long> MapLinks { get; set; } = new List<long>();
        public List<CalibrationIntersectionHour> Hours { get; set; } = new List<CalibrationIntersectionHour>();
        public long Id { get; set; }
        public bool Signalized { get; set; }

        public string Control
        {
            get { return Signalized ? ResourceStrings.Lookup(1924596419) : ResourceStrings.Lookup(1924596438); }
        }

        public bool WorstApproach { get; set; }

        public string Basis
        {
            get { return WorstApproach ? ResourceStrings.Lookup(1924596247) : ResourceStrings.Lookup(1924596274); }
        }
    }

    public sealed class CalibrationLinkClass
    {
        public string Class { get; set; } = string.Empty;
        public long Link { get; set; }
    }

    /// <summary>
    /// One calibration rule: the locations it covers, the test it runs with threshold Value, a
    /// Share kept in (0, 1] by Validate, an optional minimum count and a per-lane switch for the
    /// divergence test. Locations and Test are matched by exact string equality against looked-up
    /// names, so they must hold one of those names verbatim.
    /// </summary>
    public sealed class CalibrationLocationRule
    {
        public const string Geh = "GEH";
        public const string Vph = "vph";
        public const string Percent = "%";

        /// <summary>
        /// The accepted values of Test, checked by Validate. The first entry is also Test's
        /// default, and Meets scores it with the divergence test.
        /// </summary>
        public static readonly IReadOnlyList<string> Tests = new string[]
        {
            ResourceStrings.Lookup(1924606340),
            ResourceStrings.Lookup(1924596778),
            ResourceStrings.Lookup(1924581617)
        };

        /// <summary>
        /// The default name makes AppliesTo return true for counts of every kind except the one
        /// handled first.
        /// </summary>
        public string Locations { get; set; } = ResourceStrings.Lookup(1924596794);
        public string Test { get; set; } = ResourceStrings.Lookup(1924606340);
        /// <summary>
        /// With these defaults a new rule runs the divergence test with threshold 5, has Share 1.0
        /// and sets no minimum count.
        /// </summary>
        public double Value { get; set; } = 5.0d;
        public double Share { get; set; } = 1.0d;
        public double CountsOver { get; set; }
        public bool LaneVolumes { get; set; }

        /// <summary>
        /// Shallow copy. Every member is a string or a number, so the copy can be changed without
        /// touching the original.
        /// </summary>
        public CalibrationLocationRule Clone()
        {
            return (CalibrationLocationRule)MemberwiseClone();
        }

        /// <summary>
        /// Decides whether this rule covers one count. A count at or below CountsOver is dropped
        /// first, with a 1e-09 margin so a count equal to the threshold is also out: with
        /// CountsOver 100, a count of 100 is skipped and 100.5 is kept. A CountsOver of 0 turns the
        /// filter off.
        /// </summary>
        internal bool AppliesTo(string kind, string linkClass, bool entryOrExit, double count)
        {
            if (CountsOver > 0.0d && count <= CountsOver + 1e-09) return false;

            // Counts of this one kind are covered only by rules whose Locations is the matching
            // name. That name appears nowhere in the chain below, so such a rule never covers any
            // other kind.
            if (kind == ResourceStrings.Lookup(1924584503))
            {
                return Locations == ResourceStrings.Lookup(1924596764);
            }

            // Each remaining location name maps to a single link-class match, to the entry-or-exit
            // flag, or to a set of three link classes. The default name matches everything, and an
            // unknown name matches nothing.
            string locations = Locations;
            if (locations == ResourceStrings.Lookup(1924596852))
                return linkClass == ResourceStrings.Lookup(1924552899);
            if (locations == ResourceStrings.Lookup(1924596832))
                return linkClass == ResourceStrings.Lookup(1924596226);
            if (locations == ResourceStrings.Lookup(1924596820))
                return entryOrExit;
            if (locations == ResourceStrings.Lookup(1924596812))
                return linkClass == ResourceStrings.Lookup(1924552899)
                    || linkClass == ResourceStrings.Lookup(1924596226)
                    || linkClass == ResourceStrings.Lookup(1924596343);
            if (locations == ResourceStrings.Lookup(1924597153))
                return linkClass == ResourceStrings.Lookup(1924552709);
            if (locations == ResourceStrings.Lookup(1924596794))
                return true;
            return false;
        }

        /// <summary>
        /// Returns null when count and simulated sum to zero or less, so an empty location gets no
        /// divergence. With LaneVolumes set and more than one lane, both volumes are divided by the
        /// lane count first: 1200 counted and 900 simulated over 3 lanes become 400 and 300 before
        /// TrafficStatistics.SymmetricDivergence is applied. With one lane, or with LaneVolumes
        /// off, the raw volumes are used.
        /// </summary>
        internal double? GehOf(double count, double simulated, int lanes)
        {
            if (count + simulated <= 0.0d) return null;

            int divisor = LaneVolumes && lanes > 1 ? lanes : 1;
            return TrafficStatistics.SymmetricDivergence(simulated / divisor, count / divisor);
        }

        /// <summary>
        /// Scores one count against the rule's test. A null result means no verdict, not a failure.
        /// Any Test other than the two looked-up names, including the default, falls through to the
        /// divergence test at the end.
        /// </summary>
        internal bool? Meets(double count, double simulated, int lanes)
        {
            string test = Test;
            if (test == ResourceStrings.Lookup(1924596778))
            {
                // Absolute-difference test with a 1e-09 tolerance, so a difference exactly equal
                // to Value passes: with Value 5 and a count of 100, simulated 105 passes and
                // 105.01 fails.
                return Math.Abs(simulated - count) <= Value + 1e-09;
            }

            if (test == ResourceStrings.Lookup(1924581617))
            {
                // Value is a fraction here, so the limit scales with the count: Value 0.1 and a
                // count of 200 allow a difference of up to 20, so simulated 215 passes. A zero,
                // negative or NaN count gives no verdict, because no percentage can be taken.
                if (!(count > 0.0d)) return null;
                return Math.Abs(simulated - count) <= Value * count + 1e-09;
            }

            double? geh = GehOf(count, simulated, lanes);
            if (!geh.HasValue) return null;
            // Strictly below Value, unlike the inclusive volume and percent tests, so a divergence
            // of exactly 5 fails a threshold of 5.
            return geh.Value < Value;
        }

        /// <summary>
        /// Builds the short test label from the same three branches as Meets. The percent branch
        /// shows Value times 100, so a stored 0.1 reads as 10. The divergence label adds a per-lane
        /// marker when LaneVolumes is set.
        /// </summary>
        public string DescribeTest()
        {
            string value = Value.ToString(ResourceStrings.Lookup(1924597150), CultureInfo.InvariantCulture);
            string test = Test;

            if (test == ResourceStrings.Lookup(1924596778))
            {
                return ResourceStrings.Lookup(1924597135) + value + ResourceStrings.Lookup(1924597247);
            }

            if (test == ResourceStrings.Lookup(1924581617))
            {
                return ResourceStrings.Lookup(1924597135)
                    + (Value * 100.0d).ToString(ResourceStrings.Lookup(1924589779), CultureInfo.InvariantCulture)
                    + ResourceStrings.Lookup(1924581617);
            }

            return ResourceStrings.Lookup(1924597216) + value + (LaneVolumes ? ResourceStrings.Lookup(1924597207) : string.Empty);
        }

        /// <summary>
        /// Full rule text: the test label, a looked-up joiner, the share part, the normalized
        /// location name and, when CountsOver is positive, a minimum-count clause. A Share of
        /// 0.999999999 or more prints the looked-up whole-set text instead of a percentage, so 1.0
        /// never appears as 100. A Share of 0.85 is printed from 85.
        /// </summary>
        public string Describe()
        {
            return DescribeTest()
                + ResourceStrings.Lookup(1924575405)
                + (Share >= 0.999999999
                    ? ResourceStrings.Lookup(1924597041)
                    : (Share * 100.0d).ToString(ResourceStrings.Lookup(1924589779), CultureInfo.InvariantCulture) + ResourceStrings.Lookup(1924597197))
                + CultureKeys.NormalizeKey(Locations)
                + (CountsOver > 0.0d
                    ? ResourceStrings.Lookup(1924597050) + CountsOver.ToString(ResourceStrings.Lookup(1924581517), CultureInfo.InvariantCulture) + ResourceStrings.Lookup(1924597247)
                    : string.Empty);
        }

        /// <summary>
        /// Short label made of three parts. The first is a label per location name, with a fallback
        /// for any other name including the default. The second is the divergence marker, plus the
        /// per-lane marker when LaneVolumes is set; the volume and percent tests share one marker
        /// instead. The last part is the minimum-count clause. Because of the shared marker, two
        /// rules that differ only in volume versus percent produce the same Item.
        /// </summary>
        public string Item()
        {
            string item;
            string locations = Locations;
            if (locations == ResourceStrings.Lookup(1924596764))
                item = ResourceStrings.Lookup(1924597033);
            else if (locations == ResourceStrings.Lookup(1924596852))
                item = ResourceStrings.Lookup(1924596998);
            else if (locations == ResourceStrings.Lookup(1924596832))
                item = ResourceStrings.Lookup(1924596226);
            else if (locations == ResourceStrings.Lookup(1924596820))
                item = ResourceStrings.Lookup(1924596301);
            else if (locations == ResourceStrings.Lookup(1924596812))
                item = ResourceStrings.Lookup(1924597107);
            else if (locations == ResourceStrings.Lookup(1924597153))
                item = ResourceStrings.Lookup(1924597077);
            else
                item = ResourceStrings.Lookup(1924540278);

            return item
                + (Test == ResourceStrings.Lookup(1924606340)
                    ? ResourceStrings.Lookup(1924597424) + (LaneVolumes ? ResourceStrings.Lookup(1924597207) : string.Empty)
                    : ResourceStrings.Lookup(1924597059))
                + (CountsOver > 0.0d
                    ? ResourceStrings.Lookup(1924597413) + CountsOver.ToString(ResourceStrings.Lookup(1924581517), CultureInfo.InvariantCulture) + ResourceStrings.Lookup(1924597247)
                    : string.Empty);
        }

        /// <summary>
        /// Returns the looked-up message of the first failed check, or null when the rule is
        /// usable, so callers read null as valid. The checks run in this order: a known location
        /// name; a known test; a positive Value, which must also be at most 1 for the percent test;
        /// Share in (0, 1]; a non-negative CountsOver; and LaneVolumes only with the divergence
        /// test and never with the location name that AppliesTo handles on its own.
        /// </summary>
        internal string Validate()
        {
            if (!CultureKeys.KnownNames.Contains(Locations))
                return ResourceStrings.Lookup(1924597392);
            if (!Tests.Contains(Test))
                return ResourceStrings.Lookup(1924597468);
            if (Value <= 0.0d || (Test == ResourceStrings.Lookup(1924581617) && Value > 1.0d))
                return ResourceStrings.Lookup(1924597294);
            if (Share <= 0.0d || Share > 1.0d)
                return ResourceStrings.Lookup(1924597332);
            if (CountsOver < 0.0d)
                return ResourceStrings.Lookup(1924597664);
            if (LaneVolumes && (Test != ResourceStrings.Lookup(1924606340) || Locations == ResourceStrings.Lookup(1924596764)))
                return ResourceStrings.Lookup(1924597753);
            return null;
        }
    }

    /// <summary>
    /// One movement at Node from FromLink to ToLink. Volume is nullable, so a movement can be
    /// listed before it has a volume.
    /// </summary>
    public sealed class CalibrationNodeMovement
    {
        public string Name { get; set; } = string.Empty;
        public string Code { get; set; } = string.Empty;
        public string Note { get; set; } = string.Empty;
        public List<string> CountedCodes { get; set; } = new List<string>();
        public long Node { get; set; }
        public long FromLink { get; set; }
        public long ToLink { get; set; }
        public bool NamedByUser { get; set; }
        public bool PassesThrough { get; set; }
        public double? Volume { get; set; }
    }

    public sealed class CalibrationObservedTime
    {
        public int StartTime { get; set; }
        public double Seconds { get; set; }
    }

    /// <summary>
    /// Everything one report holds. Every list starts empty, so readers can enumerate without null
    /// checks, but Criteria and Variation have no default and stay null until they are set.
    /// </summary>
    public sealed class CalibrationReport
    {
        public string NetworkPath { get; set; } = string.Empty;
        public List<int> Hours { get; set; } = new List<int>();
        public List<string> HourLabels { get; set; } = new List<string>();
        public string Run { get; set; } = ResourceStrings.Lookup(1924544825);
        public string LengthUnit { get; set; } = ResourceStrings.Lookup(1924532087);
        public string ResultsSource { get; set; } = string.Empty;
        public List<CalibrationRun> Runs { get; set; } = new List<CalibrationRun>();
        public List<CalibrationCountRow> Movements { get; set; } = new List<CalibrationCountRow>();
        public List<CalibrationCountRow> Links { get; set; } = new List<CalibrationCountRow>();
        public List<CalibrationHourSummary> MovementSummary { get; set; } = new List<CalibrationHourSummary>();
        public List<CalibrationHourSummary> LinkSummary { get; set; } = new List<CalibrationHourSummary>();
        public List<CalibrationRuleSummary> RuleSummaries { get; set; } = new List<CalibrationRuleSummary>();
        public List<CalibrationTotals> Totals { get; set; } = new List<CalibrationTotals>();
        public CalibrationConsistency Consistency { get; set; } = new CalibrationConsistency();
        public CalibrationSampleSize SampleSize { get; set; } = new CalibrationSampleSize();
        public List<CalibrationCriterionResult> Summary { get; set; } = new List<CalibrationCriterionResult>();
        public List<CalibrationIntersectionRow> Intersections { get; set; } = new List<CalibrationIntersectionRow>();
        public List<CalibrationTravelTimeRow> TravelTimes { get; set; } = new List<CalibrationTravelTimeRow>();
        public List<CalibrationTravelTimeSummary> ArterialTravelTimeSummary { get; set; } = new List<CalibrationTravelTimeSummary>();
        public List<CalibrationTravelTimeSummary> FreewayTravelTimeSummary { get; set; } = new List<CalibrationTravelTimeSummary>();
        public List<CalibrationNodeMovement> NodeMovements { get; set; } = new List<CalibrationNodeMovement>();
        public List<CalibrationBottleneckRow> Bottlenecks { get; set; } = new List<CalibrationBottleneckRow>();
        public List<string> BottleneckNotes { get; set; } = new List<string>();
        public List<string> Warnings { get; set; } = new List<string>();
        public CalibrationCriteria Criteria { get; set; }
        public CalibrationVariationReport Variation { get; set; }
        public int UncountedMovements { get; set; }
    }

    /// <summary>
    /// Inputs for building a report. StartTime, EndTime and ClockAtZero are nullable so each can be
    /// left unset, and Criteria stays null unless it is assigned.
    /// </summary>
    public sealed class CalibrationReportSettings
    {
        public List<CalibrationTravelTimeInput> TravelTimes { get; set; } = new List<CalibrationTravelTimeInput>();
        public List<CalibrationCodeOverride> CodeOverrides { get; set; } = new List<CalibrationCodeOverride>();
        public string VariationRun { get; set; } = string.Empty;
        public List<CalibrationLinkClass> LinkClasses { get; set; } = new List<CalibrationLinkClass>();
        public CalibrationCriteria Criteria { get; set; }
        public int? StartTime { get; set; }
        public int? EndTime { get; set; }
        public int? ClockAtZero { get; set; }
    }

    public sealed class CalibrationRuleSummary
    {
        public string Item { get; set; } = string.Empty;
        public string Criterion { get; set; } = string.Empty;
        public List<CalibrationRuleTally> Hours { get; set; } = new List<CalibrationRuleTally>();
    }

    public sealed class CalibrationRuleTally
    {
        public int StartTime { get; set; }
        public int Checked { get; set; }
        public int Passing { get; set; }
        public double? Share { get; set; }
        public bool? Met { get; set; }
    }

    public sealed class CalibrationRun
    {
        public string Run { get; set; } = string.Empty;
        public int? Seed { get; set; }
    }

    public sealed class CalibrationRunMeasures
    {
        public string Run { get; set; } = string.Empty;
        public int? Seed { get; set; }
        public double? AverageDelay { get; set; }
        public double? AverageSpeed { get; set; }
        public double? AverageStopDelay { get; set; }
        public double? TotalDelayHours { get; set; }
        public double? LatentDemandAtEnd { get; set; }
        public double? VehiclesInNetworkAtEnd { get; set; }
        public double? VehiclesArrived { get; set; }
    }

    /// <summary>
    /// Stores the figures of one measure; nothing here computes them, so RunsNeeded must be filled
    /// in together with the statistics it came from.
    /// </summary>
    public sealed class CalibrationSampleMeasure
    {
        public string Name { get; set; } = string.Empty;
        public List<double> Values { get; set; } = new List<double>();
        public double Mean { get; set; }
        public double StandardDeviation { get; set; }
        public double T { get; set; }
        public double AllowedError { get; set; }
        public int RunsNeeded { get; set; }
    }

    /// <summary>
    /// RequiredRuns and Met are nullable, so the check can be recorded without a verdict.
    /// </summary>
    public sealed class CalibrationSampleSize
    {
        public List<CalibrationSampleMeasure> Measures { get; set; } = new List<CalibrationSampleMeasure>();
        public string Note { get; set; } = string.Empty;
        public double Confidence { get; set; }
        public double Tolerance { get; set; }
        public int MinimumRuns { get; set; }
        public int RunsPerformed { get; set; }
        public int? RequiredRuns { get; set; }
        public bool? Met { get; set; }
    }

    public sealed class CalibrationTotals
    {
        public int StartTime { get; set; }
        public double MovementCount { get; set; }
        public double MovementSimulated { get; set; }
        public double LinkCount { get; set; }
        public double LinkSimulated { get; set; }

        /// <summary>
        /// The totals add the movement and link parts on each read, so they always match the four
        /// stored parts: 1200 movement plus 800 link gives 2000. PercentDifference, Geh and the two
        /// flags below are stored values and must be updated separately.
        /// </summary>
        public double TotalCount
        {
            get { return MovementCount + LinkCount; }
        }

        public double TotalSimulated
        {
            get { return MovementSimulated + LinkSimulated; }
        }

        public double? PercentDifference { get; set; }
        public double Geh { get; set; }
        public bool? GehMet { get; set; }
        public bool? PercentMet { get; set; }
    }

    public sealed class CalibrationTravelTimeFit
    {
        public int StartTime { get; set; }
        public double? Observed { get; set; }
        public double? Simulated { get; set; }
        public double? Difference { get; set; }
        public double? PercentDifference { get; set; }
        public bool? Meets { get; set; }
        public double? ObservedSpeed { get; set; }
        public double? SimulatedSpeed { get; set; }
    }

    public sealed class CalibrationTravelTimeInput
    {
        public const string Freeway = "Freeway";
        public const string Arterial = "Arterial";

        /// <summary>
        /// Defaults to a looked-up name rather than to one of the Freeway or Arterial constants
        /// above.
        /// </summary>
        public string Facility { get; set; } = ResourceStrings.Lookup(1924552709);
        public string Route { get; set; } = string.Empty;
        public List<CalibrationObservedTime> Observed { get; set; } = new List<CalibrationObservedTime>();
        public long Measurement { get; set; }
        public double FreeFlowSpeed { get; set; }
        /// <summary>
        /// The variation report's grouping: measurements marked Running that share a Path name
        /// form one path, in Sequence order.
        /// </summary>
        public string Path { get; set; } = string.Empty;
        public int Sequence { get; set; }
        public bool Running { get; set; }

        /// <summary>
        /// Returns the first observation for the hour that has positive Seconds. Zero or negative
        /// entries count as missing and are skipped, so a later valid duplicate for the same hour
        /// is still found. Returns null when no entry qualifies.
        /// </summary>
        public double? ObservedAt(int hour)
        {
            foreach (CalibrationObservedTime observed in Observed)
            {
                if (observed.StartTime == hour && observed.Seconds > 0.0d)
                {
                    return observed.Seconds;
                }
            }

            return null;
        }
    }

    public sealed class CalibrationTravelTimeRow
    {
        public string Kind { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Facility { get; set; } = string.Empty;
        public string Route { get; set; } = string.Empty;
        public List<long> MapLinks { get; set; } = new List<long>();
        public string Note { get; set; } = string.Empty;
        public List<CalibrationTravelTimeFit> Hours { get; set; } = new List<CalibrationTravelTimeFit>();
        public long Measurement { get; set; }
        public double? Miles { get; set; }
        public double FreeFlowSpeed { get; set; }
    }

    public sealed class CalibrationTravelTimeSummary
    {
        public int StartTime { get; set; }
        public int Checked { get; set; }
        public int Passing { get; set; }
        public double? Share { get; set; }
        public bool? Met { get; set; }
    }

    public sealed class CalibrationVariationCheck
    {
        public int Intervals { get; set; }
        public int Missing { get; set; }
        public int WithinTwoSigma { get; set; }
        public int WithinOneSigma { get; set; }
        public bool CriticalWithinOneSigma { get; set; }
        public double? MeanAbsoluteError { get; set; }
        public double? MeanError { get; set; }
        public bool MeetsI { get; set; }
        public bool MeetsII { get; set; }
        public bool? MeetsIII { get; set; }
        public bool? MeetsIV { get; set; }

        /// <summary>
        /// Requires all four criteria. MeetsIII and MeetsIV count as failed when null, so an
        /// undecided criterion blocks MeetsAll.
        /// </summary>
        public bool MeetsAll
        {
            get
            {
                return MeetsI && MeetsII && MeetsIII.GetValueOrDefault() && MeetsIV.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Counts met criteria from 0 to 4, with null treated as not met: MeetsI true, MeetsII
        /// false, MeetsIII null and MeetsIV true give 2.
        /// </summary>
        public int CriteriaMet
        {
            get
            {
                return (MeetsI ? 1 : 0)
                    + (MeetsII ? 1 : 0)
                    + (MeetsIII.GetValueOrDefault() ? 1 : 0)
                    + (MeetsIV.GetValueOrDefault() ? 1 : 0);
            }
        }
    }

    public sealed class CalibrationVariationDay
    {
        public List<double> Times { get; set; } = new List<double>();
        public DateTime Date { get; set; }
    }

    public sealed class CalibrationVariationInterval
    {
        public string Label { get; set; } = string.Empty;
        public int StartTime { get; set; }
        public double Representative { get; set; }
        public double Mean { get; set; }
        public double Sigma { get; set; }
        public double? Simulated { get; set; }
        public bool? WithinTwoSigma { get; set; }
        public bool? WithinOneSigma { get; set; }
        public bool Critical { get; set; }

        /// <summary>
        /// The bands are centred on Representative, not on Mean, and the wide band uses 1.96 sigma:
        /// Representative 300 and Sigma 20 give 260.8 to 339.2, and the narrow band gives 280 to
        /// 320.
        /// </summary>
        public double TwoSigmaLow
        {
            get { return Representative - 1.96 * Sigma; }
        }

        public double TwoSigmaHigh
        {
            get { return Representative + 1.96 * Sigma; }
        }

        public double OneSigmaLow
        {
            get { return Representative - Sigma; }
        }

        public double OneSigmaHigh
        {
            get { return Representative + Sigma; }
        }
    }

    /// <summary>
    /// One route in the day-to-day check. Check has no default and stays null until a result is
    /// assigned.
    /// </summary>
    public sealed class CalibrationVariationPath
    {
        public string Kind { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Facility { get; set; } = string.Empty;
        public string Segments { get; set; } = string.Empty;
        public List<long> MapLinks { get; set; } = new List<long>();
        public List<int> CriticalIntervals { get; set; } = new List<int>();
        public string Note { get; set; } = string.Empty;
        public List<CalibrationVariationInterval> Intervals { get; set; } = new List<CalibrationVariationInterval>();
        public List<CalibrationVariationDay> Days { get; set; } = new List<CalibrationVariationDay>();
        public long Measurement { get; set; }
        public double Miles { get; set; }
        public double BdaeThreshold { get; set; }
        public double ToleranceError { get; set; }
        public int? RunsNeeded { get; set; }
        public CalibrationVariationCheck Check { get; set; }
    }

    public sealed partial class CalibrationVariationReport
    {
        public List<int> Intervals { get; set; } = new List<int>();
        public List<string> IntervalLabels { get; set; } = new List<string>();
        public string DaysChosen { get; set; } = string.Empty;
        public List<DateTime> Days { get; set; } = new List<DateTime>();
        public List<DateTime> LeftOutDays { get; set; } = new List<DateTime>();
        public string Run { get; set; } = string.Empty;
        public List<CalibrationVariationPath> Paths { get; set; } = new List<CalibrationVariationPath>();
        public List<CalibrationVariationRun> Runs { get; set; } = new List<CalibrationVariationRun>();
        public List<string> Notes { get; set; } = new List<string>();
        public int IntervalSeconds { get; set; }
        public DateTime? RepresentativeDay { get; set; }
        public bool RunChosenByYou { get; set; }
        public int? RunsNeeded { get; set; }
        public int RunsUsed { get; set; }

        /// <summary>
        /// Null when there are no paths or when PathUndecided holds for any path. Otherwise true
        /// only if PathMet holds for every path, so one undecided path leaves the whole report
        /// undecided rather than failed.
        /// </summary>
        public bool? AllMet
        {
            get
            {
                if (Paths.Count != 0 && !Paths.Any(PathUndecided))
                {
                    return Paths.All(PathMet);
                }

                return null;
            }
        }

        /// <summary>
        /// A path without a check has no data to judge, so it is undecided.
        /// </summary>
        private static bool PathUndecided(CalibrationVariationPath path)
        {
            return path.Check == null;
        }

        private static bool PathMet(CalibrationVariationPath path)
        {
            return path.Check.MeetsAll;
        }
    }

    public sealed class CalibrationVariationRun
    {
        public string Run { get; set; } = string.Empty;
        public int? Seed { get; set; }
        public int Paths { get; set; }
        public int PathsMeetingAll { get; set; }
        public int CriteriaMet { get; set; }

        /// <summary>
        /// False when Paths is 0, so a run with no paths never counts as meeting everything.
        /// Otherwise every counted path must meet all criteria.
        /// </summary>
        public bool AllMet
        {
            get { return Paths > 0 && PathsMeetingAll == Paths; }
        }
    }
}
