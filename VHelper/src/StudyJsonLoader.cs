using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static partial class StudyJsonLoader
{
	/// <summary>
	/// Limit in bytes, compared with FileInfo.Length before anything is read: 104857600 is 100 ×
	/// 1024 × 1024, so a file of exactly that size passes and one byte more is rejected.
	/// </summary>
	private const long MaxFileSize = 104857600L;

	/// <summary>
	/// ParseStudy accepts exactly this version; a file without the version field reads as 0 and is
	/// rejected.
	/// </summary>
	private const int SupportedSchemaVersion = 1;

	/// <summary>
	/// Maps each study kind to its display text; a value outside the listed cases falls back to the
	/// enum's own name, so it still gets a label instead of an exception.
	/// </summary>
	public static string KindName(RoutingEnums.StudyType kind)
	{
		switch (kind)
		{
		case RoutingEnums.StudyType.TravelTime:
			return RuntimeGuard.Lookup(1924420712);
		case RoutingEnums.StudyType.Trajectory:
			return RuntimeGuard.Lookup(1924420678);
		case RoutingEnums.StudyType.HeightProfile:
			return RuntimeGuard.Lookup(1924421053);
		case RoutingEnums.StudyType.Queue:
			return RuntimeGuard.Lookup(1924421032);
		case RoutingEnums.StudyType.DelayStudy:
			return RuntimeGuard.Lookup(1924420996);
		case RoutingEnums.StudyType.Signal:
			return RuntimeGuard.Lookup(1924421093);
		case RoutingEnums.StudyType.Tmc2:
			return RuntimeGuard.Lookup(1924421082);
		case RoutingEnums.StudyType.Classification:
			return RuntimeGuard.Lookup(1924420921);
		default:
			return kind.ToString();
		}
	}

	/// <summary>
	/// Checks existence and size before reading the whole file into memory, then parses it and
	/// stamps the record with the absolute path; a relative path is resolved against the current
	/// directory at this point.
	/// </summary>
	public static ServiceRecord LoadFile(string path)
	{
		FileInfo info = new FileInfo(path);
		if (!info.Exists)
		{
			throw new FileNotFoundException(RuntimeGuard.Lookup(1924420882), path);
		}
		if (info.Length > MaxFileSize)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924420976));
		}
		ServiceRecord record = ParseStudy(File.ReadAllText(path));
		record.FilePath = Path.GetFullPath(path);
		return record;
	}

	/// <summary>
	/// Null input is treated as empty text, so StringReader never receives null; every parse or
	/// validation failure leaves as InvalidDataException.
	/// </summary>
	public static ServiceRecord ParseStudy(string json)
	{
		JObject root;
		try
		{
			// DateParseHandling.None keeps timestamps as raw strings so ToDateTime alone decides
			// how they are parsed; MaxDepth 64 makes deeper nesting fail inside the try, where it
			// is rewrapped below.
			using (JsonTextReader reader = new JsonTextReader(new StringReader(json ?? string.Empty))
			{
				DateParseHandling = DateParseHandling.None,
				MaxDepth = 64
			})
			{
				// A well-formed document whose top level is an array or a scalar gives null here
				// and is rejected by the check that follows, not by the catch.
				root = JToken.ReadFrom(reader) as JObject;
			}
		}
		catch (JsonException ex)
		{
			// Syntax errors are rewrapped so callers only handle InvalidDataException; the
			// reader's message is appended and the original is kept as inner exception.
			throw new InvalidDataException(RuntimeGuard.Lookup(1924420937) + ex.Message, ex);
		}

		if (root == null)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924421290));
		}
		// A missing marker reads as an empty string and fails the comparison just like a wrong
		// value.
		if (GetString(root, RuntimeGuard.Lookup(1924421345)) != RuntimeGuard.Lookup(1924421332))
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924421323));
		}
		int version = GetInt(root, RuntimeGuard.Lookup(1924421230)).GetValueOrDefault();
		// Both bounds use the same constant, so any other value, such as 0 or 2, throws with the
		// found and supported versions in the message.
		if (version < SupportedSchemaVersion || version > SupportedSchemaVersion)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924421212) + version.ToString() + RuntimeGuard.Lookup(1924421564) + SupportedSchemaVersion.ToString() + RuntimeGuard.Lookup(1924421515));
		}

		// An unknown or missing kind throws from ParseKind before the data object is examined; a
		// missing id becomes an empty string.
		ServiceRecord record = new ServiceRecord
		{
			Id = GetString(root, RuntimeGuard.Lookup(1924531681)),
			Kind = ParseKind(GetString(root, RuntimeGuard.Lookup(1924421603)))
		};
		record.SetSummary(GetString(root, RuntimeGuard.Lookup(1924421588)));
		record.SetDetail(GetString(root, RuntimeGuard.Lookup(1924421593)));
		record.Notes = GetString(root, RuntimeGuard.Lookup(1924421583));
		// The creation timestamp is mandatory: ToDateTime throws when it is missing, not a string
		// or unparseable.
		record.SetCreated(ToDateTime(root[RuntimeGuard.Lookup(1924421427)], RuntimeGuard.Lookup(1924421427)));
		// The UTC offset in minutes stays null when absent rather than defaulting.
		record.SetUtcOffsetMinutes(GetInt(root, RuntimeGuard.Lookup(1924421409)));

		// Every kind requires a data object, even if all its arrays turn out empty.
		JObject data = root[RuntimeGuard.Lookup(1924421394)] as JObject;
		if (data == null)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924421383));
		}

		// Only the fields for the record's kind are read and anything else under data is ignored;
		// every kind ParseKind can return has a case here.
		switch (record.Kind)
		{
		case RoutingEnums.StudyType.TravelTime:
		case RoutingEnums.StudyType.Trajectory:
		case RoutingEnums.StudyType.HeightProfile:
			// Each track point needs a timestamp and both coordinates, while elevation, speed,
			// acceleration and heading stay null when absent; a missing points array yields no
			// points, but a non-array value throws.
			foreach (JToken pointToken in GetArray(data, RuntimeGuard.Lookup(1924421476)))
			{
				TrackPoint point = new TrackPoint();
				point.Timestamp = ToDateTime(pointToken[RuntimeGuard.Lookup(1924613605)], RuntimeGuard.Lookup(1924421482));
				double? x = GetDouble(pointToken, RuntimeGuard.Lookup(1924421466));
				if (!x.HasValue)
				{
					throw new InvalidDataException(RuntimeGuard.Lookup(1924421452));
				}
				point.PositionX = x.Value;
				double? y = GetDouble(pointToken, RuntimeGuard.Lookup(1924421800));
				if (!y.HasValue)
				{
					throw new InvalidDataException(RuntimeGuard.Lookup(1924421778));
				}
				point.PositionY = y.Value;
				point.Elevation = GetDouble(pointToken, RuntimeGuard.Lookup(1924421881));
				point.Speed = GetDouble(pointToken, RuntimeGuard.Lookup(1924421859));
				point.Acceleration = GetDouble(pointToken, RuntimeGuard.Lookup(1924421845));
				point.Heading = GetDouble(pointToken, RuntimeGuard.Lookup(1924421855));
				record.GetSteps().Add(point);
			}
			// Markers read the same two coordinate keys as track points but treat both as
			// optional.
			foreach (JToken markerToken in GetArray(data, RuntimeGuard.Lookup(1924421825)))
			{
				ChartMarker marker = new ChartMarker();
				marker.SetTime(ToDateTime(markerToken[RuntimeGuard.Lookup(1924613605)], RuntimeGuard.Lookup(1924421683)));
				marker.Label = GetString(markerToken, RuntimeGuard.Lookup(1924421679));
				marker.SetFirstValue(GetDouble(markerToken, RuntimeGuard.Lookup(1924421466)));
				marker.SetSecondValue(GetDouble(markerToken, RuntimeGuard.Lookup(1924421800)));
				record.GetSegments().Add(marker);
			}
			// Direction, run number and distance belong to the whole trace and may all be absent.
			record.Direction = GetString(data, RuntimeGuard.Lookup(1924421651));
			record.Run = GetInt(data, RuntimeGuard.Lookup(1924640525));
			record.SetScale(GetDouble(data, RuntimeGuard.Lookup(1924421635)));
			break;
		case RoutingEnums.StudyType.Queue:
			// The default speed falls back to 25 only when the field is missing; an explicit value
			// of 0 or below is rejected, so absent gives 25 while 0 throws.
			record.GetTags().AddRange(GetArray(data, RuntimeGuard.Lookup(1924532508)).Select(JTokenSelectors.Instance.SelectString));
			record.SetDefaultSpeed(GetDouble(data, RuntimeGuard.Lookup(1924421745)).GetValueOrDefault(25d));
			if (record.GetDefaultSpeed() <= 0d)
			{
				throw new InvalidDataException(RuntimeGuard.Lookup(1924421729));
			}
			// Each lane snapshot needs a timestamp; a missing or non-object vehicles value leaves
			// its map untouched, while each present entry must be a whole number, so 3.0 is stored
			// as 3 and 3.5 throws.
			foreach (JToken laneToken in GetArray(data, RuntimeGuard.Lookup(1924422069)))
			{
				CountSnapshot snapshot = new CountSnapshot();
				snapshot.SetTimestamp(ToDateTime(laneToken[RuntimeGuard.Lookup(1924613605)], RuntimeGuard.Lookup(1924422072)));
				JObject vehicles = laneToken[RuntimeGuard.Lookup(1924422057)] as JObject;
				if (vehicles != null)
				{
					foreach (JProperty property in vehicles.Properties())
					{
						snapshot.Vehicles[property.Name] = ToInt32(property.Value, RuntimeGuard.Lookup(1924422033));
					}
				}
				record.GetLanes().Add(snapshot);
			}
			break;
		case RoutingEnums.StudyType.DelayStudy:
		{
			// Only the flow rate is required here; the other values fall back to 0 for the vehicle
			// and heavy counts, 1 for lanes and link length, and 35 for speed.
			LinkMetrics2 metrics = new LinkMetrics2();
			double? flowRate = GetDouble(data, RuntimeGuard.Lookup(1924422018));
			if (!flowRate.HasValue)
			{
				throw new InvalidDataException(RuntimeGuard.Lookup(1924422130));
			}
			metrics.SetFlowRate(flowRate.Value);
			// ToList runs the selector immediately, so any exception it raises surfaces inside
			// ParseStudy rather than later when the counts are used.
			metrics.SetCounts(GetArray(data, RuntimeGuard.Lookup(1924422080)).Select(JTokenSelectors.Instance.SelectCount).ToList());
			metrics.SetVehicleCount(GetInt(data, RuntimeGuard.Lookup(1924421938)).GetValueOrDefault());
			metrics.SetHeavyCount(GetInt(data, RuntimeGuard.Lookup(1924421920)).GetValueOrDefault());
			metrics.Lanes = GetInt(data, RuntimeGuard.Lookup(1924532508)).GetValueOrDefault(1);
			metrics.SetLinkLength(GetInt(data, RuntimeGuard.Lookup(1924422069)).GetValueOrDefault(1));
			metrics.SetSpeedMph(GetDouble(data, RuntimeGuard.Lookup(1924421907)).GetValueOrDefault(35d));
			record.Delay = metrics;
			// The start time is optional for delay studies; an absent or null value leaves
			// SetStart uncalled.
			if (data[RuntimeGuard.Lookup(1924421901)] != null && data[RuntimeGuard.Lookup(1924421901)].Type != JTokenType.Null)
			{
				record.SetStart(ToDateTime(data[RuntimeGuard.Lookup(1924421901)], RuntimeGuard.Lookup(1924421901)));
			}
			break;
		}
		case RoutingEnums.StudyType.Signal:
			record.GetIds().AddRange(GetArray(data, RuntimeGuard.Lookup(1924422001)).Select(JTokenSelectors.Instance.SelectId));
			record.SetLane(GetInt(data, RuntimeGuard.Lookup(1924421988)));
			// Each signal event needs an integer index, an aspect that ParseSignalAspect
			// recognises, and a timestamp, so one unknown aspect rejects the whole file.
			foreach (JToken eventToken in GetArray(data, RuntimeGuard.Lookup(1924421971)))
			{
				TimedState state = new TimedState();
				state.SetIndex(ToInt32(eventToken[RuntimeGuard.Lookup(1924421958)], RuntimeGuard.Lookup(1924420708)));
				state.State = ParseSignalAspect(GetString(eventToken, RuntimeGuard.Lookup(1924535211)));
				state.SetTimestamp(ToDateTime(eventToken[RuntimeGuard.Lookup(1924613605)], RuntimeGuard.Lookup(1924421966)));
				record.GetEvents().Add(state);
			}
			break;
		case RoutingEnums.StudyType.Tmc2:
		case RoutingEnums.StudyType.Classification:
			// For these kinds the start time is mandatory and throws when missing, unlike the
			// delay study; the end time is read only when present.
			record.SetStart(ToDateTime(data[RuntimeGuard.Lookup(1924421901)], RuntimeGuard.Lookup(1924421901)));
			if (data[RuntimeGuard.Lookup(1924422335)] != null && data[RuntimeGuard.Lookup(1924422335)].Type != JTokenType.Null)
			{
				record.SetEnd(ToDateTime(data[RuntimeGuard.Lookup(1924422335)], RuntimeGuard.Lookup(1924422335)));
			}
			record.SetCode(GetString(data, RuntimeGuard.Lookup(1924422305)));
			record.SetReference(GetString(data, RuntimeGuard.Lookup(1924422294)));
			foreach (JToken entryToken in GetArray(data, RuntimeGuard.Lookup(1924421971)))
			{
				KeyEntry entry = new KeyEntry
				{
					Key = GetString(entryToken, RuntimeGuard.Lookup(1924422279))
				};
				entry.SetTimestamp(ToDateTime(entryToken[RuntimeGuard.Lookup(1924613605)], RuntimeGuard.Lookup(1924421966)));
				JToken flag = entryToken[RuntimeGuard.Lookup(1924422287)];
				// The flag is true only for the literal JSON boolean true; a missing value, the
				// string "true" or the number 1 all give false.
				entry.SetFlag(flag != null && flag.Type == JTokenType.Boolean && (bool)flag);
				record.GetSections().Add(entry);
			}
			break;
		}
		return record;
	}

	/// <summary>
	/// Uses exact, case-sensitive comparisons and never assumes a default kind: an empty or
	/// unrecognised value throws with that value embedded in the message.
	/// </summary>
	internal static RoutingEnums.StudyType ParseKind(string value)
	{
		if (value == RuntimeGuard.Lookup(1924422390))
		{
			return RoutingEnums.StudyType.TravelTime;
		}
		if (value == RuntimeGuard.Lookup(1924422369))
		{
			return RoutingEnums.StudyType.Trajectory;
		}
		if (value == RuntimeGuard.Lookup(1924422352))
		{
			return RoutingEnums.StudyType.HeightProfile;
		}
		if (value == RuntimeGuard.Lookup(1924422348))
		{
			return RoutingEnums.StudyType.Queue;
		}
		if (value == RuntimeGuard.Lookup(1924422192))
		{
			return RoutingEnums.StudyType.DelayStudy;
		}
		if (value == RuntimeGuard.Lookup(1924422179))
		{
			return RoutingEnums.StudyType.Signal;
		}
		if (value == RuntimeGuard.Lookup(1924422166))
		{
			return RoutingEnums.StudyType.Tmc2;
		}
		if (value == RuntimeGuard.Lookup(1924422168))
		{
			return RoutingEnums.StudyType.Classification;
		}
		throw new InvalidDataException(RuntimeGuard.Lookup(1924422263) + value + RuntimeGuard.Lookup(1924422248));
	}

	/// <summary>
	/// Same exact matching as ParseKind for the three aspects; any other text, including empty,
	/// throws.
	/// </summary>
	private static RoutingEnums.SignalAspect ParseSignalAspect(string value)
	{
		if (value == RuntimeGuard.Lookup(1924422570))
		{
			return RoutingEnums.SignalAspect.Green;
		}
		if (value == RuntimeGuard.Lookup(1924422558))
		{
			return RoutingEnums.SignalAspect.Yellow;
		}
		if (value == RuntimeGuard.Lookup(1924422541))
		{
			return RoutingEnums.SignalAspect.Red;
		}
		throw new InvalidDataException(RuntimeGuard.Lookup(1924422647) + value + RuntimeGuard.Lookup(1924422634));
	}

	/// <summary>
	/// Missing and JSON-null both yield an empty sequence, so callers can enumerate without a
	/// check, while an object or scalar in its place throws with the field name.
	/// </summary>
	private static IEnumerable<JToken> GetArray(JObject parent, string name)
	{
		JToken token = parent[name];
		if (token == null || token.Type == JTokenType.Null)
		{
			return Enumerable.Empty<JToken>();
		}
		JArray array = token as JArray;
		if (array == null)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924602141) + name + RuntimeGuard.Lookup(1924422621));
		}
		return array;
	}

	/// <summary>
	/// Never returns null: missing or null gives an empty string. Other token types are not
	/// rejected but turned into text, so a number 5 comes back as "5".
	/// </summary>
	private static string GetString(JToken parent, string name)
	{
		JToken token = parent[name];
		return token == null || token.Type == JTokenType.Null ? string.Empty : token.ToString();
	}

	/// <summary>
	/// Accepts only JSON integers and floats, so a quoted "3.5" throws; NaN and infinities are also
	/// rejected, so only finite values reach the record.
	/// </summary>
	private static double? GetDouble(JToken parent, string name)
	{
		JToken token = parent[name];
		if (token == null || token.Type == JTokenType.Null)
		{
			return null;
		}
		if (token.Type != JTokenType.Integer && token.Type != JTokenType.Float)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924602141) + name + RuntimeGuard.Lookup(1924422455));
		}
		double value = (double)token;
		if (double.IsNaN(value) || double.IsInfinity(value))
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924602141) + name + RuntimeGuard.Lookup(1924422443));
		}
		return value;
	}

	/// <summary>
	/// An absent or null field gives null; anything present must pass ToInt32 and otherwise throws.
	/// </summary>
	private static int? GetInt(JToken parent, string name)
	{
		JToken token = parent[name];
		if (token != null && token.Type != JTokenType.Null)
		{
			return ToInt32(token, name);
		}
		return null;
	}

	/// <summary>
	/// Accepts floats with no fractional part: 42.0 gives 42, while 42.5 throws, and so does 3e9
	/// because it exceeds int.MaxValue. A null token throws too, which is how required integers
	/// such as event indexes are enforced.
	/// </summary>
	private static int ToInt32(JToken token, string name)
	{
		if (token == null || (token.Type != JTokenType.Integer && token.Type != JTokenType.Float))
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924422411) + name + RuntimeGuard.Lookup(1924422514));
		}
		double value = (double)token;
		if (value != Math.Floor(value) || value < int.MinValue || value > int.MaxValue)
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924422411) + name + RuntimeGuard.Lookup(1924422514));
		}
		return (int)value;
	}

	/// <summary>
	/// Only string tokens are accepted. Text without an offset is taken as UTC and text with one is
	/// converted, so a value carrying +02:00 comes back two hours earlier; the name argument only
	/// labels the error message.
	/// </summary>
	private static DateTime ToDateTime(JToken token, string name)
	{
		DateTimeOffset parsed = default(DateTimeOffset);
		if (token == null || token.Type != JTokenType.String || !DateTimeOffset.TryParse((string)token, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out parsed))
		{
			throw new InvalidDataException(RuntimeGuard.Lookup(1924602141) + name + RuntimeGuard.Lookup(1924422493));
		}
		return parsed.UtcDateTime;
	}

	private sealed partial class JTokenSelectors
	{
		/// <summary>
		/// Single shared instance whose selector methods are passed as delegates to the LINQ Select
		/// calls above.
		/// </summary>
		public static readonly JTokenSelectors Instance = new JTokenSelectors();

		internal string SelectString(JToken token)
		{
			return token.ToString();
		}

		/// <summary>
		/// Each count, like each signal id, must be a whole number; the array's name labels the
		/// error.
		/// </summary>
		internal int SelectCount(JToken token)
		{
			return ToInt32(token, RuntimeGuard.Lookup(1924422080));
		}

		internal int SelectId(JToken token)
		{
			return ToInt32(token, RuntimeGuard.Lookup(1924422001));
		}
	}
}
