/*
 * Holds the calibration thresholds and the checks that read them. Vdot() builds the default set,
 * and Clone copies a set so its bands and location rules can be edited without touching the
 * source. Validate returns the first reason a set cannot be used, and OrDefault substitutes the
 * defaults when it does. BandOf, LowerBoundOf and MeetsVolume judge a count by the band its
 * observed value falls in, while the travel-time and speed helpers turn a facility class into an
 * allowed difference. LevelOfService grades a delay against fixed threshold tables.
 */
using System.Collections.Generic;
using System.Linq;

namespace VHelper.Calibration
{
    /// <summary>
    /// The acceptance criteria a calibration judges against: where the
    /// band boundaries sit, how close a count has to come, how much of
    /// the corridor has to pass, and what a simulated count is checked
    /// against. Every threshold lives here rather than in the checks, so
    /// a corridor can be judged against a different standard than the
    /// defaults were chosen for.
    /// </summary>
    public sealed class CalibrationCriteria
    {
        /// <summary>
        /// The standard these defaults reproduce.
        /// </summary>
        public const string VdotName = "VDOT TOSAM 2.0 (2020)";

        public const string VdotReference =
            "VDOT Traffic Operations and Safety Analysis Manual (TOSAM) Version 2.0, February 2020, Table 5 and Section 5.4.";

        /// <summary>
        /// Level-of-service delay thresholds at signalized and
        /// unsignalized nodes respectively.
        /// </summary>
        internal static readonly double[] SignalizedLos = new double[] { 10, 20, 35, 55, 80 };
        internal static readonly double[] UnsignalizedLos = new double[] { 10, 15, 25, 35, 50 };

        public CalibrationCriteria() { }

        /// <summary>
        /// Defaults to the same resource text that Vdot() assigns as its name.
        /// </summary>
        public string Name { get; set; } = ResourceStrings.Lookup(1924582748);

        /// <summary>Where the defaults come from.</summary>
        public string Reference { get; set; } = string.Empty;

        /// <summary>Which criteria the standard leaves to other guidance.</summary>
        public string NotChecked { get; set; } = string.Empty;

        /// <summary>
        /// The volume band table, ordered by upper bound; the last band
        /// is open-ended (UpperBound null).
        /// </summary>
        public List<CalibrationVolumeBand> VolumeBands { get; set; } = new List<CalibrationVolumeBand>();

        /// <summary>The share of counts that have to fall within their band's tolerance.</summary>
        public double VolumeShare { get; set; } = 0.85;

        /// <summary>
        /// Validate requires GehThreshold to be above zero and GehShare to be above 0 and at most
        /// 1.
        /// </summary>
        public bool CheckGeh { get; set; } = true;
        public double GehThreshold { get; set; } = 5.0;
        public double GehShare { get; set; } = 0.85;
        /// <summary>
        /// Validate allows zero for both the network GEH threshold and the network total tolerance,
        /// but not negative values.
        /// </summary>
        public double NetworkGehThreshold { get; set; } = 4.0;
        public double NetworkTotalTolerance { get; set; } = 0.05;

        /// <summary>
        /// Validate keeps SampleConfidence strictly between 0.5 and 1, SampleTolerance strictly
        /// between 0 and 1, and MinimumRuns at 2 or more.
        /// </summary>
        public double SampleConfidence { get; set; } = 0.95;
        public double SampleTolerance { get; set; } = 0.10;
        public int MinimumRuns { get; set; } = 10;

        /// <summary>
        /// Travel-time tolerances are shares of the observed time, and Validate requires each to be
        /// above 0 and at most 1. TravelTimeTolerance picks between the two by facility.
        /// </summary>
        public double ArterialTravelTimeTolerance { get; set; } = 0.30;
        public double FreewayTravelTimeTolerance { get; set; } = 0.20;
        public double TravelTimeShare { get; set; } = 0.85;

        /// <summary>
        /// Validate fails on a null entry and otherwise lets each rule validate itself; Clone
        /// copies every rule into a new object.
        /// </summary>
        public List<CalibrationLocationRule> LocationRules { get; set; } = new List<CalibrationLocationRule>();

        /// <summary>
        /// Used only by the speed-based checks: a fixed mph allowance on freeways and a share of
        /// the free-flow speed elsewhere. When TravelTimeBySpeed is on, Validate keeps the first in
        /// (0, 30] and the second in (0, 1).
        /// </summary>
        public double FreewaySpeedTolerance { get; set; } = 3.0;
        public double ArterialFreeFlowShare { get; set; } = 0.1;

        /// <summary>Whether the GEH checks are criteria rather than statistics only reported.</summary>
        public bool GehIsCriterion { get; set; }

        /// <summary>
        /// The smallest travel-time difference, in seconds, that is
        /// always allowed; see <see cref="AllowedTravelTimeDifference"/>.
        /// </summary>
        public double TravelTimeMinimumSeconds { get; set; } = 0.0;

        /// <summary>
        /// Validate keeps this between 0 and 50, just as it keeps TravelTimeMinimumSeconds between
        /// 0 and 600.
        /// </summary>
        public double TravelTimeMinimumMiles { get; set; } = 0.0;

        public bool NetworkTotalOfLinks { get; set; } = false;

        /// <summary>
        /// Switches both Describe methods to speed wording and turns on Validate's checks of the
        /// speed settings.
        /// </summary>
        public bool TravelTimeBySpeed { get; set; }

        /// <summary>
        /// Counts as an acceptance standard on its own in Validate, even when no bands or location
        /// rules are set.
        /// </summary>
        public bool TravelTimeVariation { get; set; }

        /// <summary>
        /// Walks the ascending limits and returns the first grade whose limit the delay does not
        /// exceed, so a delay equal to a limit gets that limit's grade. For example, a signalized
        /// delay of 22 s exceeds 10 and 20 but not 35, giving C. Anything above the last limit (80
        /// signalized, 50 unsignalized) is F.
        /// </summary>
        internal static string LevelOfService(double delay, bool signalized)
        {
            var thresholds = signalized ? SignalizedLos : UnsignalizedLos;
            for (var i = 0; i < thresholds.Length; ++i)
            {
                if (delay <= thresholds[i])
                    return ((char)('A' + i)).ToString();
            }
            return "F";
        }

        /// <summary>
        /// The tolerance a facility class's travel-time measurements are
        /// judged against. Any class that is not a freeway is judged
        /// against the arterial tolerance.
        /// </summary>
        public double TravelTimeTolerance(string facility)
        {
            // The comparison ignores case, and a null facility counts as not a freeway.
            return string.Equals(facility, "freeway", System.StringComparison.OrdinalIgnoreCase)
                ? FreewayTravelTimeTolerance
                : ArterialTravelTimeTolerance;
        }

        /// <summary>
        /// The largest simulated-minus-observed travel time difference,
        /// in seconds, that still satisfies <see
        /// cref="TravelTimeTolerance"/> for a travel time whose observed
        /// value is <paramref name="observed"/>, never smaller than
        /// <see cref="TravelTimeMinimumSeconds"/>.
        /// </summary>
        public double AllowedTravelTimeDifference(string facility, double observed)
        {
            // Takes the larger of the proportional allowance and the fixed floor. A freeway time
            // observed at 300 s allows 0.20 × 300 = 60 s, but a 90 s floor would raise that to 90
            // s.
            return System.Math.Max(TravelTimeTolerance(facility) * observed, TravelTimeMinimumSeconds);
        }

        /// <summary>
        /// The same case-insensitive freeway test as TravelTimeTolerance, shared by the speed
        /// helpers and the descriptions.
        /// </summary>
        static bool IsFreeway(string facility)
        {
            return string.Equals(facility, "freeway", System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The allowed speed difference, in miles per hour: a fixed
        /// tolerance on a freeway, a share of the free-flow speed on an
        /// arterial, or null where the arterial has no free-flow speed.
        /// </summary>
        public double? AllowedSpeedDifference(string facility, double freeFlowSpeed)
        {
            // Freeways ignore freeFlowSpeed. An arterial with a free-flow speed of 45 and the
            // default 0.1 share is allowed 4.5 mph.
            return IsFreeway(facility)
                ? FreewaySpeedTolerance
                : freeFlowSpeed > 0 ? ArterialFreeFlowShare * freeFlowSpeed : null;
        }

        /// <summary>
        /// Whether the simulation's own speed over
        /// <paramref name="simulated"/>'s travel time, for a path exactly
        /// <paramref name="miles"/> long, is within the allowed
        /// difference of the observed one. Both speeds are derived from
        /// the same miles figure rather than measured independently.
        /// </summary>
        public bool? MeetsBySpeed(string facility, double observed, double simulated,
            double? miles, double freeFlowSpeed)
        {
            var allowed = AllowedSpeedDifference(facility, freeFlowSpeed);
            // Returns null, meaning not judged, when there is no allowance or when miles, the
            // observed time or the simulated time is missing or not positive. This also keeps the
            // divisions below from dividing by zero.
            if (allowed == null || miles == null || miles.Value <= 0 || observed <= 0 || simulated <= 0)
                return null;
            // Converts seconds to miles per hour: 2 miles in 120 s is 60 mph and in 130 s about
            // 55.4 mph. The 4.6 mph gap fails the default 3 mph freeway allowance.
            var observedMph = miles.Value * 3600.0 / observed;
            var simulatedMph = miles.Value * 3600.0 / simulated;
            // The tiny slack lets a difference that lands exactly on the allowance pass despite
            // floating-point rounding.
            return System.Math.Abs(simulatedMph - observedMph) <= allowed.Value + 1e-9;
        }

        /// <summary>One line's account of the travel-time tolerance, for a report's own wording.</summary>
        public string DescribeTravelTime(string facility)
        {
            // When TravelTimeBySpeed is set, the speed wording replaces the time wording entirely
            // and the seconds floor is not mentioned.
            if (TravelTimeBySpeed)
            {
                return IsFreeway(facility)
                    ? "within " + FreewaySpeedTolerance.ToString(ResourceStrings.Lookup(1924589779), System.Globalization.CultureInfo.InvariantCulture) + " mph"
                    : "within " + (ArterialFreeFlowShare * 100).ToString(ResourceStrings.Lookup(1924589779), System.Globalization.CultureInfo.InvariantCulture) + "% of the free-flow speed";
            }
            // Numbers are formatted with the invariant culture, so the text reads the same under
            // any user locale; the share is shown as a percentage.
            var text = "within " + (TravelTimeTolerance(facility) * 100).ToString(ResourceStrings.Lookup(1924589779), System.Globalization.CultureInfo.InvariantCulture) + "%";
            // The floor is mentioned only when it is positive, matching
            // AllowedTravelTimeDifference, where a zero floor never changes the result.
            if (TravelTimeMinimumSeconds > 0)
                text += " or " + TravelTimeMinimumSeconds.ToString(ResourceStrings.Lookup(1924589779), System.Globalization.CultureInfo.InvariantCulture) + " s, whichever is larger";
            return text;
        }

        /// <summary>One line's account of the travel-time rule, for the
        /// settings dialog's documentation pane.</summary>
        public string DescribeTravelTimeRule(string facility)
        {
            // Follows the same branches as DescribeTravelTime, with fuller wording for the
            // settings pane.
            if (TravelTimeBySpeed)
            {
                return IsFreeway(facility)
                    ? "free-flow speed within " + FreewaySpeedTolerance.ToString(ResourceStrings.Lookup(1924589779), System.Globalization.CultureInfo.InvariantCulture) + " mph; congested speed within this share of the observed speed"
                    : "free-flow speed within " + (ArterialFreeFlowShare * 100).ToString(ResourceStrings.Lookup(1924589779), System.Globalization.CultureInfo.InvariantCulture) + ResourceStrings.Lookup(1924583133);
            }
            var text = "travel time within " + (TravelTimeTolerance(facility) * 100).ToString(ResourceStrings.Lookup(1924589779), System.Globalization.CultureInfo.InvariantCulture) + "% of the observed one";
            if (TravelTimeMinimumSeconds > 0)
                text += ", or " + TravelTimeMinimumSeconds.ToString(ResourceStrings.Lookup(1924589779), System.Globalization.CultureInfo.InvariantCulture) + " s, whichever is larger";
            return text;
        }

        /// <summary>
        /// The settings VDOT <i>TOSAM 2.0</i> itself prescribes, which is
        /// what this program starts from.
        /// </summary>
        public static CalibrationCriteria Vdot()
        {
            // Sets every threshold explicitly rather than relying on the property initializers. It
            // ends with four bands, the last open-ended with an absolute tolerance, so the result
            // passes Validate.
            return new CalibrationCriteria()
            {
                Name = ResourceStrings.Lookup(1924582748),
                Reference = ResourceStrings.Lookup(1924583354),
                NotChecked =
                    "the facility-specific signal travel times of TOSAM Table 7 (outside a signalized corridor's own numbers); " +
                    "the standard's volume warrants and section 5.4.2's volume- and movement-based acceptance tables (functions only at intersections - VHelper judges no intersection counts); " +
                    "minimum-green measures beyond the two stated - ticking away, and the recode itself (here naming the phase and a representative flow rather than discrediting a duplicate because its siblings worked).",

                GehIsCriterion = false,
                TravelTimeMinimumSeconds = 0.0,
                TravelTimeMinimumMiles = 0.0,

                VolumeBands = new List<CalibrationVolumeBand>
                {
                    // VDOT TOSAM 2.0, Table 5: ±20% / ±15% / ±10% / ±500.
                    new CalibrationVolumeBand { UpperBound = 100, Tolerance = 0.2 },
                    new CalibrationVolumeBand { UpperBound = 1000, Tolerance = 0.15 },
                    new CalibrationVolumeBand { UpperBound = 5000, Tolerance = 0.10 },
                    new CalibrationVolumeBand { UpperBound = null, Tolerance = 500, IsAbsolute = true },
                },
                VolumeShare = 0.85,

                CheckGeh = true,
                GehThreshold = 5.0,
                GehShare = 0.85,
                NetworkGehThreshold = 4.0,
                NetworkTotalTolerance = 0.05,

                SampleConfidence = 0.95,
                SampleTolerance = 0.10,
                MinimumRuns = 10,

                ArterialTravelTimeTolerance = 0.30,
                FreewayTravelTimeTolerance = 0.20,
                TravelTimeShare = 0.85,
            };
        }

        public CalibrationCriteria Clone()
        {
            // MemberwiseClone copies every number, flag and string. The two lists are then rebuilt
            // with new element objects, so editing the clone's bands or rules leaves the original
            // untouched.
            var clone = (CalibrationCriteria)MemberwiseClone();
            // A null band list becomes an empty list in the clone.
            clone.VolumeBands = (VolumeBands ?? new List<CalibrationVolumeBand>()).Select(b => new CalibrationVolumeBand
            {
                UpperBound = b.UpperBound,
                Tolerance = b.Tolerance,
                IsAbsolute = b.IsAbsolute,
            }).ToList();
            // A null rule list becomes an empty list in the clone.
            clone.LocationRules = (LocationRules ?? new List<CalibrationLocationRule>()).Select(r => r.Clone()).ToList();
            return clone;
        }

        /// <summary>
        /// The criteria to judge with: <paramref name="criteria"/> when
        /// it is set and sound, otherwise VDOT's defaults.
        /// </summary>
        internal static CalibrationCriteria OrDefault(CalibrationCriteria criteria)
        {
            // A set that validates is returned as the same instance, not a copy; a null or unsound
            // set is replaced by a fresh default set.
            return criteria != null && criteria.Validate() == null ? criteria : Vdot();
        }

        /// <summary>
        /// Returns a message describing why these criteria cannot be
        /// judged against, or null when they can.
        /// </summary>
        public string Validate()
        {
            // At least one of volume bands, location rules or variation measurement must be
            // present, or the criteria would judge nothing.
            bool any = (VolumeBands?.Count ?? 0) > 0 || (LocationRules?.Count ?? 0) > 0 || TravelTimeVariation;
            if (!any)
                return "These criteria name no acceptance standard - set a VISSIM travel-time tolerance for calibrating freeway corridors, set arterial fit tolerances for calibrating arterial networks, or turn on variation measurement for model-recalibration studies.";
            // Checks run in a fixed order and only the first failure is returned, so a set with
            // several problems reports them one at a time.
            for (var i = 0; i < (VolumeBands?.Count ?? 0); ++i)
            {
                var band = VolumeBands[i];
                if (band == null)
                    return "A volume band is empty.";
                // Only the last band may lack an upper bound, and it must lack one; this is what
                // lets BandOf place every count.
                var last = i == VolumeBands.Count - 1;
                if (last != (band.UpperBound == null))
                    return last
                        ? "The last volume band must be open-ended - leave its upper bound blank."
                        : "A volume band needs an upper bound.";
                // Bounds must be positive and strictly rising. The previous band's bound can be
                // read safely because the earlier pass over it already required a bound on every
                // band except the last.
                if (band.UpperBound != null && (band.UpperBound.Value <= 0
                    || (i > 0 && band.UpperBound.Value <= VolumeBands[i - 1].UpperBound.Value)))
                    return ResourceStrings.Lookup(1924583544);
                // An absolute tolerance may exceed 1, as the default 500 does, but a share may
                // not.
                if (band.Tolerance < 0 || (!band.IsAbsolute && band.Tolerance > 1))
                    return "A volume band's tolerance cannot be negative or, as a share, above 100%.";
            }
            // The share and threshold checks apply even when no volume bands are set.
            if (VolumeShare <= 0 || VolumeShare > 1 || GehShare <= 0 || GehShare > 1)
                return "Pass shares must be between 0% and 100%.";
            if (GehThreshold <= 0 || NetworkGehThreshold < 0 || NetworkTotalTolerance < 0)
                return "Thresholds and tolerances cannot be negative, and the GEH threshold must be positive.";
            foreach (var rule in LocationRules ?? new List<CalibrationLocationRule>())
            {
                // A null rule gets its own message; otherwise the rule's own Validate decides.
                string problem = rule == null ? ResourceStrings.Lookup(1924584115) : rule.Validate();
                if (problem != null)
                    return problem;
            }
            // The speed settings are checked only when the speed-based mode is on.
            if (TravelTimeBySpeed && (FreewaySpeedTolerance <= 0 || FreewaySpeedTolerance > 30
                || ArterialFreeFlowShare <= 0 || ArterialFreeFlowShare >= 1))
                return ResourceStrings.Lookup(1924584092);
            if (SampleConfidence <= 0.5 || SampleConfidence >= 1)
                return ResourceStrings.Lookup(1924583967);
            if (SampleTolerance <= 0 || SampleTolerance >= 1)
                return ResourceStrings.Lookup(1924584005);
            if (MinimumRuns < 2)
                return ResourceStrings.Lookup(1924584334);
            if (ArterialTravelTimeTolerance <= 0 || ArterialTravelTimeTolerance > 1
                || FreewayTravelTimeTolerance <= 0 || FreewayTravelTimeTolerance > 1
                || TravelTimeShare <= 0 || TravelTimeShare > 1)
                return ResourceStrings.Lookup(1924584415);
            if (TravelTimeMinimumSeconds < 0 || TravelTimeMinimumSeconds > 600)
                return ResourceStrings.Lookup(1924584192);
            if (TravelTimeMinimumMiles < 0 || TravelTimeMinimumMiles > 50)
                return ResourceStrings.Lookup(1924584274);
            // Null means the set is sound, which is the signal OrDefault relies on.
            return null;
        }

        /// <summary>
        /// The index of the volume band a count falls in, or -1 when no
        /// bands are set.
        /// </summary>
        public int BandOf(double count)
        {
            if (VolumeBands == null || VolumeBands.Count == 0)
                return -1;
            for (var i = 0; i < VolumeBands.Count; ++i)
            {
                // A count belongs to the first band whose bound exceeds it, so bounds are
                // exclusive. With the defaults, 99 falls in band 0, 100 in band 1, and 5000 in the
                // open-ended last band.
                if (VolumeBands[i].UpperBound == null || count < VolumeBands[i].UpperBound.Value)
                    return i;
            }
            // Reached only when every band has an upper bound the count meets or exceeds, which
            // Validate rules out; the count then takes the last band.
            return VolumeBands.Count - 1;
        }

        public double LowerBoundOf(int band)
        {
            // Band 0 starts at zero and each later band starts at its predecessor's upper bound,
            // so default band 2 starts at 1000. A missing bound reads as zero.
            return band <= 0 ? 0.0 : VolumeBands[band - 1].UpperBound.GetValueOrDefault();
        }

        public string DescribeBand(int band)
        {
            // Passes the computed lower bound to the band so its text can show the band's full
            // range.
            return VolumeBands[band].Describe(LowerBoundOf(band));
        }

        /// <summary>
        /// Whether a simulated count comes within its band's tolerance of
        /// the observed one; always true when no bands are set.
        /// </summary>
        public bool MeetsVolume(double count, double simulated)
        {
            // With no bands there is nothing to judge, so any simulated value passes.
            if (BandOf(count) < 0)
                return true;
            // The band is chosen by the observed count, not the simulated one, and that band's
            // AllowedDifference for the observed count sets the limit, with the same rounding
            // slack as MeetsBySpeed.
            var band = VolumeBands[BandOf(count)];
            return System.Math.Abs(simulated - count) <= band.AllowedDifference(count) + 1e-9;
        }
    }

    /// <summary>
    /// One acceptance criterion's value and whether it was met.
    /// </summary>
    public sealed class CalibrationCriterionValue
    {
        public string Value { get; set; } = string.Empty;
        public bool? Met { get; set; }

        /// <summary>
        /// A check mark for met, a cross for not met, and a dash when Met is null.
        /// </summary>
        public string MetText => Met == true ? "✓" : Met == false ? "✗" : "—";

        public CalibrationCriterionValue() { }
    }

    /// <summary>
    /// One criterion's row: the item judged, the criterion text, where it comes from, and one value
    /// per column in Values.
    /// </summary>
    public sealed class CalibrationCriterionResult
    {
        public string Item { get; set; } = string.Empty;
        public string Criterion { get; set; } = string.Empty;
        public string Source { get; set; } = string.Empty;
        public List<CalibrationCriterionValue> Values { get; set; } = new List<CalibrationCriterionValue>();

        public CalibrationCriterionResult() { }
    }
}
