/*
 * Turns field observations into rows that compare them with the simulation model, each carrying a
 * status text. It covers travel-time runs grouped by site and direction, queue statistics and
 * signal phase timings. Travel-time rows can be matched to model travel-time measurements by
 * projecting their averaged coordinates through the network's reference point. Rows are created
 * with their simulated values cleared. A chosen span of count intervals can also be summed into a
 * timed input period and stored on the network under its simulation start second.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using VHelper;

public static partial class TravelTimeReports
{
	/// <summary>
	/// The checks run in order: no modeled runs, then no measurement, then a non-positive observed
	/// mean, then a 15% relative tolerance. Example: observed 100 s against model 112 s is 12%,
	/// giving "Significant"; 120 s is 20%, giving "Check input data".
	/// </summary>
	internal static string ClassifyTravelTime(long totalModeledRuns, double? modelSeconds, double observedMean)
	{
		if (totalModeledRuns <= 0)
		{
			return "Too few modeled runs";
		}
		if (!modelSeconds.HasValue)
		{
			return "No travel-time measurement";
		}
		// With no positive observed mean no percentage can be taken, so only a model time of zero
		// or less counts as a match.
		if (observedMean <= 0.0)
		{
			if (!(modelSeconds.Value <= 0.0))
			{
				return "Check input data";
			}
			return "Significant";
		}
		// The small margin above 15 lets a difference of exactly 15% pass despite floating-point
		// rounding.
		if (!(Math.Abs(modelSeconds.Value - observedMean) / observedMean * 100.0 <= 15.000000001))
		{
			return "Check input data";
		}
		return "Significant";
	}

	/// <summary>
	/// Makes one row per segment (From/To pair) in each site and direction group. When a group has
	/// more than one segment, it adds a whole-run row covering the most common entrance and exit.
	/// </summary>
	public static List<FieldTravelTimeRow> BuildTravelTimeRows(IEnumerable<ServiceRecord> runs, int distanceUnit, int speedUnit)
	{
		List<FieldTravelTimeRow> list = new List<FieldTravelTimeRow>();
		// Records missing a site or a direction are dropped. Sites sort case-insensitively under the current
		// culture, and directions within a site sort ordinally.
		foreach (IGrouping<Tuple<string, string>, ServiceRecord> item in (from r in runs
			where r.GetSummary() != null && r.Direction != null
			group r by new Tuple<string, string>(r.GetSummary(), r.Direction)).OrderBy((IGrouping<Tuple<string, string>, ServiceRecord> g) => g.Key.Item1, StringComparer.CurrentCultureIgnoreCase).ThenBy((IGrouping<Tuple<string, string>, ServiceRecord> g) => g.Key.Item2, StringComparer.Ordinal))
		{
			// Only non-empty run lists count, so a group without any produces no rows.
			List<List<TripRecord>> list2 = (from x in item.Select((ServiceRecord r) => TransitMetrics.BuildSegments(r.GetSteps(), r.GetSegments()))
				where x != null && x.Count > 0
				select x).ToList();
			if (list2.Count == 0)
			{
				continue;
			}
			List<Tuple<string, string>> list3 = new List<Tuple<string, string>>();
			Dictionary<Tuple<string, string>, List<TripRecord>> dictionary = new Dictionary<Tuple<string, string>, List<TripRecord>>();
			// list3 keeps segments in the order they first appear, because rows are emitted from
			// it rather than from the dictionary.
			foreach (TripRecord item2 in list2.SelectMany((List<TripRecord> x) => x))
			{
				Tuple<string, string> tuple = Tuple.Create(item2.From, item2.To);
				if (!dictionary.TryGetValue(tuple, out var value))
				{
					dictionary[tuple] = value = new List<TripRecord>();
					list3.Add(tuple);
				}
				value.Add(item2);
			}
			foreach (Tuple<string, string> item3 in list3)
			{
				list.Add(BuildRow(item.Key.Item1, item.Key.Item2, item3.Item1, item3.Item2, isWholeRun: false, dictionary[item3], distanceUnit, speedUnit));
			}
			// A single segment already is the whole route, so no whole-run row is added.
			if (list3.Count <= 1)
			{
				continue;
			}
			// Each run list is reduced to one cumulative record. The entrance and exit seen most
			// often are picked; on a tie the group met first wins, because the descending sort is
			// stable. Only records matching both, ignoring case, are averaged.
			List<TripRecord> routeRuns = list2.Select((List<TripRecord> x) => TransitMetrics.CumulativeDistances(x)).ToList();
			string fromEntrance = (from g in routeRuns.GroupBy((TripRecord r) => r.From)
				orderby g.Count() descending
				select g).First().Key;
			string toExit = (from g in routeRuns.GroupBy((TripRecord r) => r.To)
				orderby g.Count() descending
				select g).First().Key;
			list.Add(BuildRow(item.Key.Item1, item.Key.Item2, fromEntrance, toExit, isWholeRun: true, routeRuns.Where((TripRecord r) => r.From.Equals(fromEntrance, StringComparison.OrdinalIgnoreCase) && r.To.Equals(toExit, StringComparison.OrdinalIgnoreCase)).ToList(), distanceUnit, speedUnit));
		}
		return list;
	}

	/// <summary>
	/// Averages, minimums and maximums are taken over rows, so rows must not be empty. Distance and
	/// speed are converted to the requested units, and each coordinate is averaged over the values
	/// that are present.
	/// </summary>
	private static FieldTravelTimeRow BuildRow(string site, string direction, string from, string to, bool isWholeRun, List<TripRecord> rows, int distanceUnit, int speedUnit)
	{
		FieldTravelTimeRow fieldTravelTimeRow = new FieldTravelTimeRow
		{
			Site = site,
			Direction = direction,
			From = from,
			To = to,
			IsWholeRun = isWholeRun,
			Runs = rows.Count,
			ObservedMean = rows.Average((TripRecord r) => r.TotalTravelTime),
			ObservedMin = rows.Min((TripRecord r) => r.TotalTravelTime),
			ObservedMax = rows.Max((TripRecord r) => r.TotalTravelTime),
			Distance = UnitConverter.FromMetersIfImperial(rows.Average((TripRecord r) => r.TravelDistance), distanceUnit),
			AverageSpeed = UnitConverter.SpeedToUnit(rows.Average((TripRecord r) => r.AverageSpeed), speedUnit),
			Stops = rows.Average((TripRecord r) => r.Stops),
			StoppedDelay = rows.Average((TripRecord r) => r.StopDelay),
			FromLat = AverageOrNull(rows.Select((TripRecord r) => r.FromLat)),
			FromLon = AverageOrNull(rows.Select((TripRecord r) => r.FromLon)),
			ToLat = AverageOrNull(rows.Select((TripRecord r) => r.ToLat)),
			ToLon = AverageOrNull(rows.Select((TripRecord r) => r.ToLon))
		};
		fieldTravelTimeRow.SetSimulated(null);
		return fieldTravelTimeRow;
	}

	/// <summary>
	/// Example: 2, null and 4 give 3. If every value is null the result is null rather than 0.
	/// </summary>
	private static double? AverageOrNull(IEnumerable<double?> values)
	{
		List<double> list = values.Where((double? v) => v.HasValue).Select((double? v) => v.Value).ToList();
		if (list.Count != 0)
		{
			return list.Average();
		}
		return null;
	}

	/// <summary>
	/// A reference point at exactly (0, 0) counts as not set.
	/// </summary>
	public static bool HasReferencePoint(VISSIMNetwork network)
	{
		if (network != null && (network.RefPointMap.X != 0.0 || network.RefPointMap.Y != 0.0))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Both field endpoints are projected to screen points. For each measurement, the larger of its
	/// start and end distances is taken, and the smallest such value within 50 units wins; 0 means
	/// no match. Example: distances 10 and 30 score 30, which then becomes the limit. Because the
	/// comparison is &lt;=, a later measurement with an equal score replaces the earlier one.
	/// </summary>
	public static long FindNearestMeasurementId(VISSIMNetwork network, FieldTravelTimeRow row)
	{
		if (!HasReferencePoint(network) || !row.FromLat.HasValue || !row.ToLat.HasValue)
		{
			return 0L;
		}
		Point location = network.Frame.ToGeoPointScreen(row.FromLat.Value, row.FromLon.Value);
		Point location2 = network.Frame.ToGeoPointScreen(row.ToLat.Value, row.ToLon.Value);
		long result = 0L;
		double num = 50.0;
		foreach (TravelTimeMeasurement value in network.TravelTimeMeasurements.Values)
		{
			Point? point = ImportLocationForLink(network, value.StartLinkID, value.StartLinkPos);
			Point? point2 = ImportLocationForLink(network, value.EndLinkID, value.EndLinkPos);
			if (point.HasValue && point2.HasValue)
			{
				Vector vector = point.Value - location;
				double length = vector.Length;
				vector = point2.Value - location2;
				double num2 = Math.Max(length, vector.Length);
				if (num2 <= num)
				{
					result = value.ID;
					num = num2;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Gives null when the link is unknown or its polyline has fewer than two points.
	/// </summary>
	private static Point? ImportLocationForLink(VISSIMNetwork network, long linkId, double position)
	{
		if (!network.TryGetRoad(linkId, out var road) || road.GetPolyline() == null || road.GetPolyline().Count < 2)
		{
			return null;
		}
		return road.GetPointAtDistance(position);
	}

	private static List<T> FieldCandidateGroup<T>(IEnumerable<T> items, Func<T, string> vehicleClass, Func<T, int> fieldRow)
	{
		List<T> list = items.ToList();
		List<T> list2 = list.Where((T r) => string.Equals(vehicleClass(r), "Car", StringComparison.OrdinalIgnoreCase)).ToList();
		List<T> list3 = ((list2.Count > 0) ? list2 : list);
		List<T> list4 = list3.Where((T r) => fieldRow(r) >= 0).ToList();
		return ((list4.Count > 0) ? list4 : list3);
	}

	/// <summary>
	/// Makes one queue row per route statistics set of the entry, with its simulated values
	/// cleared.
	/// </summary>
	public static List<FieldQueueRow> BuildQueueRows(ServiceRecord entry, int headway)
	{
		List<FieldQueueRow> list = TransitMetrics.BuildRouteStats(entry).Select((ParameterSet stats) => CreateQueueRow(stats, entry, headway)).ToList();
		foreach (FieldQueueRow item in list)
		{
			item.SetSimulated(null, null);
		}
		return list;
	}

	/// <summary>
	/// One row per lane of the study: vehicle figures as counted, lengths as those figures times
	/// the headway, the space one queued vehicle takes.
	/// </summary>
	private static FieldQueueRow CreateQueueRow(ParameterSet stats, ServiceRecord entry, int headway)
	{
		return new FieldQueueRow
		{
			Lane = stats.GetLabel(),
			Cycles = stats.GetCount(),
			AverageVehicles = stats.GetScale(),
			MaxVehicles = stats.Max,
			P95Vehicles = stats.GetThreshold(),
			AverageLength = stats.GetScale() * headway,
			MaxLength = stats.Max * headway,
			P95Length = stats.GetThreshold() * headway
		};
	}

	/// <summary>
	/// Makes one row per controller entry and pairs it with the model phase whose Number equals the
	/// entry's key. ModelMaxSplit adds Max1, yellow and red clearance; for example 30 + 4 + 2
	/// gives 36. ModelSplit is set only when the flag is on and the pattern split is positive.
	/// </summary>
	public static List<FieldSignalPhaseRow> BuildSignalPhaseRows(SampleSet controller, IList<VHelper.RBCPhase> geometry, bool useObservedPattern0Splits)
	{
		List<FieldSignalPhaseRow> list = new List<FieldSignalPhaseRow>();
		foreach (KeyValuePair<int, SampleSet2> entry in controller.GetEntries())
		{
			SampleSet2 phase = entry.Value;
			VHelper.RBCPhase modelPhase = geometry?.FirstOrDefault((VHelper.RBCPhase p) => p.Number == entry.Key);
			FieldSignalPhaseRow fieldSignalPhaseRow = new FieldSignalPhaseRow
			{
				Phase = phase.Total,
				Cycles = phase.Items.Count,
				GreenMean = StatisticOrNull(phase.AggregateFirst, (SampleStatistics s) => s.Mean),
				GreenMin = StatisticOrNull(phase.AggregateFirst, (SampleStatistics s) => s.GetMin()),
				GreenMax = StatisticOrNull(phase.AggregateFirst, (SampleStatistics s) => s.Max),
				YellowMean = StatisticOrNull(phase.AggregateSecond, (SampleStatistics s) => s.Mean),
				AllRedMean = StatisticOrNull(phase.AggregateThird, (SampleStatistics s) => s.Mean),
				SplitMean = StatisticOrNull(phase.AggregateFourth, (SampleStatistics s) => s.Mean),
				SplitMin = StatisticOrNull(phase.AggregateFourth, (SampleStatistics s) => s.GetMin()),
				SplitMax = StatisticOrNull(phase.AggregateFourth, (SampleStatistics s) => s.Max)
			};
			if (modelPhase != null)
			{
				fieldSignalPhaseRow.ModelYellow = modelPhase.Yellow;
				fieldSignalPhaseRow.ModelAllRed = modelPhase.RedClearance;
				fieldSignalPhaseRow.ModelMaxSplit = modelPhase.Max1 + modelPhase.Yellow + modelPhase.RedClearance;
				if (useObservedPattern0Splits && modelPhase.PatternTime0Splits > 0.0)
				{
					fieldSignalPhaseRow.ModelSplit = modelPhase.PatternTime0Splits;
				}
				// A mismatch is a gap of more than 0.5 s; for example, observed yellow 4.6 against
				// model 4.0 flags. A missing observed mean never flags.
				bool flag = fieldSignalPhaseRow.YellowMean.HasValue && Math.Abs(fieldSignalPhaseRow.YellowMean.Value - modelPhase.Yellow) > 0.5;
				bool flag2 = fieldSignalPhaseRow.AllRedMean.HasValue && Math.Abs(fieldSignalPhaseRow.AllRedMean.Value - modelPhase.RedClearance) > 0.5;
				fieldSignalPhaseRow.Status = (flag || flag2 ? "Check input data" : "Significant");
			}
			else
			{
				// "No geometry" means no model phases were given, while "Unmapped" means no phase
				// had a matching number.
				fieldSignalPhaseRow.Status = ((geometry == null) ? "No geometry" : "Unmapped");
			}
			list.Add(fieldSignalPhaseRow);
		}
		return list;
	}

	/// <summary>
	/// Gives null for an empty sample, so no mean, minimum or maximum is reported from zero
	/// observations.
	/// </summary>
	private static double? StatisticOrNull(SampleStatistics statistics, Func<SampleStatistics, double> select)
	{
		if (statistics.GetCount() == 0)
		{
			return null;
		}
		return select(statistics);
	}

	/// <summary>
	/// Fails unless the span of intervalCount intervals from firstInterval lies inside the count
	/// table. EndTime is the interval length times the count, rounded to whole seconds; for
	/// example, four 15-minute intervals starting at 600 end at 4200. The summed counts are stored
	/// on the period, and the period is stored under startSimulationSeconds.
	/// </summary>
	public static Segment2 CreateDataInterval(Intersection network, FrameSeries counts, int firstInterval, int intervalCount, int startSimulationSeconds)
	{
		if (network == null)
		{
			throw new ArgumentNullException("network");
		}
		if (intervalCount < 1 || firstInterval < 0 || firstInterval + intervalCount > counts.GetFrameCount())
		{
			throw new ArgumentOutOfRangeException("intervalCount", "Selected count intervals are outside the imported count table.");
		}
		DateTime start = counts.GetTimeAt(firstInterval);
		DateTime end = counts.GetTimeAt(firstInterval + intervalCount);
		Segment2 period = new Segment2();
		period.Label(FormatTimeRange(start, end));
		period.StartTime = startSimulationSeconds;
		period.EndTime = startSimulationSeconds + (int)Math.Round(TimeSpan.FromTicks(counts.GetInterval().Ticks * intervalCount).TotalSeconds);
		period.SetLookup(TransitMetrics.SumCountsPerKey(counts, firstInterval, intervalCount));
		network.GetDetectors()[startSimulationSeconds] = period;
		return period;
	}

	/// <summary>
	/// The start shows only its date when both times fall on the same calendar day, and otherwise
	/// its date and time. The end always shows date and time, and the two are joined by a hyphen,
	/// all in invariant culture.
	/// </summary>
	public static string FormatTimeRange(DateTime start, DateTime end)
	{
		CultureInfo invariantCulture = CultureInfo.InvariantCulture;
		string text = start.ToString((start.ToString("yyyy-M-d", invariantCulture) == end.ToString("yyyy-M-d", invariantCulture)) ? "yyyy-M-d" : "yyyy-M-d HH:mm", invariantCulture);
		return text + "-" + end.ToString("yyyy-M-d HH:mm", invariantCulture);
	}
}
