/*
 * Builds one zone's row for the demand section from a list of hours. It calls the supplied
 * accessors once per hour and appends each result to one of several parallel lists, so index h of
 * every list refers to hours[h]. The throughput and demand matrices are reduced to the zone's
 * total flow out of it (for origins) or into it (for destinations). Counts, raw values and typed
 * flags are read at the zone's index and fall back to defaults when an accessor or its array is
 * absent or too short.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VHelper
{
    // One origin-destination zone's row in the bottleneck report's
    // demand section, one cell for each hourly state.
    internal sealed class BottleneckDemandZoneRow
    {
        /// <summary>
        /// One label per hour; the shared placeholder appears when no state set was passed or none
        /// matched the hour's phase count.
        /// </summary>
        public List<string> States { get; } = new List<string>();

        /// <summary>
        /// Tooltip text parallel to States, null where no state was found.
        /// </summary>
        public List<string> StateTips { get; } = new List<string>();

        public List<double?> Counts { get; } = new List<double?>();

        public List<double?> Raw { get; } = new List<double?>();

        /// <summary>
        /// True only when onRaw was requested and a raw value exists for that hour.
        /// </summary>
        public List<bool> CountUnused { get; } = new List<bool>();

        public List<bool> Typed { get; } = new List<bool>();

        public List<double> Balanced { get; } = new List<double>();

        public List<double> Demands { get; } = new List<double>();

        internal BottleneckDemandZoneRow(IList<NetworkElement> zones, int zoneIndex,
            string demandClass, IList<SignalParameters> hours,
            Func<SignalParameters, double?[]> countsOf,
            Func<SignalParameters, double[,]> throughputOf,
            Func<SignalParameters, double[,]> demandOf,
            Func<SignalParameters, bool[]> typedOf = null,
            Func<SignalParameters, double?[]> rawOf = null,
            bool onRaw = false,
            SimulationState states = null,
            Func<int, string> clockText = null)
        {
            var zone = zones[zoneIndex];
            foreach (var hour in hours)
            {
                var state = states?.FindByIndex(hour.GetPhaseCount());
                States.Add(state?.ModeLabel ?? CorsimReport.Placeholder);
                StateTips.Add(state?.Describe(clockText));
            }
            // Only origin-destination rows keep the zone object itself; every other demand class
            // leaves Model null.
            Model = demandClass == "Origin-destination" ? zone : null;
            Zone = string.IsNullOrWhiteSpace(zone.Description) ? "Zone " + zone.ZoneId.ToString(CultureInfo.CurrentCulture) : zone.Description;
            Role = zone.AcceptsOrigin() ? "Origin" : "Destination";
            DemandClass = demandClass;
            foreach (var hour in hours)
            {
                var rates = throughputOf(hour);
                var demands = demandOf(hour);
                double balanced = 0, total = 0;
                for (var i = 0; i < zones.Count; ++i)
                {
                    // An origin sums its matrix row (flows leaving it to every zone) and a
                    // destination sums its column. For example, with three zones, origin zone 0
                    // gives rates[0,0]+rates[0,1]+rates[0,2]. Both matrices must span zones.Count
                    // in each dimension.
                    balanced += zone.AcceptsOrigin() ? rates[zoneIndex, i] : rates[i, zoneIndex];
                    total += zone.AcceptsOrigin() ? demands[zoneIndex, i] : demands[i, zoneIndex];
                }
                var counts = countsOf(hour);
                // A null array, or one too short to reach this zone, yields null instead of an
                // index error.
                Counts.Add(counts == null || zoneIndex >= counts.Length ? null : counts[zoneIndex]);
                var raws = rawOf != null ? rawOf(hour) : null;
                double? raw = raws == null || zoneIndex >= raws.Length ? null : raws[zoneIndex];
                Raw.Add(raw);
                CountUnused.Add(onRaw && raw.HasValue);
                var typedFlags = typedOf != null ? typedOf(hour) : null;
                // False when typedOf is omitted or its array does not reach this zone.
                Typed.Add(typedFlags != null && zoneIndex < typedFlags.Length && typedFlags[zoneIndex]);
                Balanced.Add(balanced);
                Demands.Add(total);
            }
        }

        public string Zone { get; }
        public string Role { get; }

        internal NetworkElement Model { get; }
        public string DemandClass { get; }

        /// <summary>
        /// Returns null when the hour has no target values, otherwise the same numbers as nullable
        /// doubles, in the shape rawOf expects.
        /// </summary>
        internal static double?[] TakenFromRaw(SignalParameters hour)
        {
            return hour.GetTargetValues() == null ? null
                : Enumerable.Range(0, hour.GetTargetValues().Length).Select(i => hour.GetTargetValues()[i]).ToArray();
        }
    }
}
