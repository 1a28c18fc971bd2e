/*
 * Helpers for the NetworkLoader partial class that turn loaded network data into model objects and
 * report on the load. A split text record is mapped by field position onto a Link3, and single
 * keywords are mapped onto ObjectType values. XML attributes are read into simulation settings and
 * driving behavior through small typed readers that fall back to a given value when an attribute
 * is missing or blank. The rest count and log load steps, map step messages to display names
 * through StringTable, guard dictionary inserts and lookups with named errors, and show message
 * boxes on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using VHelper;

internal static partial class NetworkLoader
	{
		/// <summary>
		/// The callback is never invoked here; only whether it is null matters. With a null
		/// callback, or with no WPF Application running, the box is shown directly on the calling
		/// thread. Otherwise Dispatcher.Invoke runs it on the UI thread and blocks the caller until
		/// the box is closed.
		/// </summary>
		private static void ShowMessageOnUi(string message, Action<string> callback)
		{
			if (callback is null || System.Windows.Application.Current is null)
			{
				System.Windows.MessageBox.Show(message);
				return;
			}

			System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => System.Windows.MessageBox.Show(message)));
		}
		/// <summary>
		/// Values are read by position from an already split record. Convert uses the current
		/// culture here, while the XML readers below use XmlConvert's culture-invariant format.
		/// </summary>
		private static void FillRoadLink(Link3 link, string[] fields)
		{
			link.Length = Convert.ToDouble(fields[1]);
			link.NumofLanes = Convert.ToInt32(fields[3]);

			// Lane widths start at field 5, one per lane. With NumofLanes = 2 they come from
			// fields 5 and 6.
			for (int i = 0; i < link.NumofLanes; i++)
			{
				link.GetLanewidths().Add(Convert.ToSingle(fields[5 + i]));
			}

			// The do-while increments before its first test, so the marker search always starts at
			// field 6 whatever the lane count. If no field matches, indexing runs past the end and
			// throws IndexOutOfRangeException.
			int index = 5;
			do
			{
				index++;
			} while (fields[index] != StringTable.Lookup(114517828));


			// Thickness is optional. It is taken from the field just before the marker only when
			// the field two before the marker is a specific keyword; otherwise Thickness keeps its
			// prior value.
			if (fields[index - 2] == StringTable.Lookup(114514094))
			{
				link.Thickness = Convert.ToDouble(fields[index - 1]);
			}

			// Everything after the marker uses fixed offsets from it. With the marker at 9,
			// Gradient is field 10, CostPerKm 12, the two surcharges 14 and 16, and
			// EvalSegmentLength 19.
			link.Gradient = fields[index + 1];

			link.CostPerKm = Convert.ToSingle(fields[index + 3]);

			link.Surcharge1 = Convert.ToSingle(fields[index + 5]);

			link.Surcharge2 = Convert.ToSingle(fields[index + 7]);

			link.EvalSegmentLength = Convert.ToDouble(fields[index + 10]);

			// The evaluation flag is optional and checked for length before indexing. Its
			// comparison ignores case under the current culture. A shorter record, or any other
			// text, leaves the link not evaluated.
			if (fields.Length > index + 11 && string.Equals(fields[index + 11], StringTable.Lookup(114514063), StringComparison.CurrentCultureIgnoreCase))
			{
				link.IsEvaluated = true;
			}
			else
			{
				link.IsEvaluated = false;
			}

			// Only the record's last field is compared here, whatever its offset from the marker.
			// A match hides vehicles; anything else shows them.
			if (string.Equals(fields[fields.Length - 1], StringTable.Lookup(114514803), StringComparison.CurrentCultureIgnoreCase))
			{
				link.ShowVehicle = false;
			}
			else
			{
				link.ShowVehicle = true;
			}
		}
		/// <summary>
		/// Each guard is tested in order with ordinal, case-sensitive string equality, and the
		/// first match wins. If nothing matches, including for null, the passed-in current type is
		/// returned unchanged, so callers can chain this over several keywords.
		/// </summary>
		private static ObjectType ParseLinkType(ObjectType current, string keyword)
		{
			ObjectType result = current;
			switch (keyword)
			{
				case var _ when keyword == StringTable.Lookup(114514755): result = ObjectType.Type22; break;
				case var _ when keyword == StringTable.Lookup(114514768): result = ObjectType.Type24; break;
				case var _ when keyword == StringTable.Lookup(114515113): result = ObjectType.Type6; break;
				case var _ when keyword == StringTable.Lookup(114515073): result = ObjectType.Type32; break;
				case var _ when keyword == StringTable.Lookup(114515170): result = ObjectType.Type46; break;
				case var _ when keyword == StringTable.Lookup(114515198): result = ObjectType.Type10; break;
				case var _ when keyword == StringTable.Lookup(114515161): result = ObjectType.Type31; break;
				case var _ when keyword == StringTable.Lookup(114515000): result = ObjectType.Type15; break;
				case var _ when keyword == StringTable.Lookup(114514968): result = ObjectType.Type48; break;
				case var _ when keyword == StringTable.Lookup(114515069): result = ObjectType.Type45; break;

				case var _ when keyword == StringTable.Lookup(114515024): result = ObjectType.Type14; break;
				case var _ when keyword == StringTable.Lookup(114515378): result = ObjectType.Type23; break;
				case var _ when keyword == StringTable.Lookup(114515338): result = ObjectType.Type2; break;
				case var _ when keyword == StringTable.Lookup(114515438): result = ObjectType.Type12; break;
				case var _ when keyword == StringTable.Lookup(114515395): result = ObjectType.Type39; break;
				case var _ when keyword == StringTable.Lookup(114515233): result = ObjectType.Type13; break;
				case var _ when keyword == StringTable.Lookup(114515206): result = ObjectType.Type3; break;
				case var _ when keyword == StringTable.Lookup(114515301): result = ObjectType.Type47; break;
				case var _ when keyword == StringTable.Lookup(114515276): result = ObjectType.Type19; break;
				case var _ when keyword == StringTable.Lookup(114515621): result = ObjectType.Type28; break;

				case var _ when keyword == StringTable.Lookup(114515641): result = ObjectType.Type35; break;
				case var _ when keyword == StringTable.Lookup(114515601): result = ObjectType.Type5; break;
				case var _ when keyword == StringTable.Lookup(114515701): result = ObjectType.Type33; break;
				case var _ when keyword == StringTable.Lookup(114515664): result = ObjectType.Type11; break;
				case var _ when keyword == StringTable.Lookup(114515497): result = ObjectType.Type29; break;
				case var _ when keyword == StringTable.Lookup(114515467): result = ObjectType.Type44; break;
				case var _ when keyword == StringTable.Lookup(114515553): result = ObjectType.Type9; break;
				case var _ when keyword == StringTable.Lookup(114515581): result = ObjectType.Type7; break;
				case var _ when keyword == StringTable.Lookup(114515536): result = ObjectType.Type30; break;
				case var _ when keyword == StringTable.Lookup(114515892): result = ObjectType.Type8; break;

				case var _ when keyword == StringTable.Lookup(114515856): result = ObjectType.Type18; break;
				case var _ when keyword == StringTable.Lookup(114515959): result = ObjectType.Type26; break;
				case var _ when keyword == StringTable.Lookup(114515917): result = ObjectType.Type25; break;
				case var _ when keyword == StringTable.Lookup(114515930): result = ObjectType.Type27; break;
				case var _ when keyword == StringTable.Lookup(114515772): result = ObjectType.Type17; break;
				case var _ when keyword == StringTable.Lookup(114515733): result = ObjectType.Type37; break;
				case var _ when keyword == StringTable.Lookup(114515809): result = ObjectType.Type16; break;
				case var _ when keyword == StringTable.Lookup(114515783): result = ObjectType.Type34; break;
				case var _ when keyword == StringTable.Lookup(114515801): result = ObjectType.Type21; break;
				case var _ when keyword == StringTable.Lookup(114512050): result = ObjectType.Type40; break;

				case var _ when keyword == StringTable.Lookup(114512099): result = ObjectType.Type41; break;
				case var _ when keyword == StringTable.Lookup(114512079): result = ObjectType.Type38; break;
				case var _ when keyword == StringTable.Lookup(114511908): result = ObjectType.Type4; break;
				case var _ when keyword == StringTable.Lookup(114511935): result = ObjectType.Type36; break;
				case var _ when keyword == StringTable.Lookup(114511894): result = ObjectType.Type1; break;
				default: break;
			}
			return result;
		}
		/// <summary>
		/// A null node or a node without an attribute collection adds nothing. Attributes are
		/// appended in document order and never deduplicated, so a second call with the same target
		/// adds the same pairs again.
		/// </summary>
		private static void CopyAttributes(System.Xml.XmlNode node, ICollection<KeyValuePair<string, string>> target)
		{
			if (node?.Attributes == null) return;

			foreach (System.Xml.XmlAttribute attr in node.Attributes)
			{
				target.Add(new KeyValuePair<string, string>(attr.Name, attr.Value));
			}
		}
		/// <summary>
		/// Each property falls back to the default shown when its attribute is missing or blank.
		/// Integer attributes go through ReadIntAttribute, so a value such as "4.0" is accepted as
		/// 4.
		/// </summary>
		internal static VISSIMSimulationSetting ReadSimulationSetting(System.Xml.XmlNode node) => new VISSIMSimulationSetting
		{
			NumCores = ReadIntAttribute(node, StringTable.Lookup(114503820), 1),
			NumRuns = ReadIntAttribute(node, StringTable.Lookup(114503837), 0),
			RandSeed = ReadIntAttribute(node, StringTable.Lookup(114503919), 0),
			RandSeedIncr = ReadIntAttribute(node, StringTable.Lookup(114503920), 0),

			SimBreakAt = ReadIntAttribute(node, StringTable.Lookup(114503885), 0),
			SimPeriod = ReadIntAttribute(node, StringTable.Lookup(114503900), 1),
			SimRes = ReadIntAttribute(node, StringTable.Lookup(114503724), 10),
			SimSpeed = ReadFloatAttribute(node, StringTable.Lookup(114503743), 10.0f),
			StartTm = ReadIntAttribute(node, StringTable.Lookup(114503680), 0),

			UseAllCores = ReadInvariantBoolAttribute(node, StringTable.Lookup(114503698), true),
			UseMaxSimSpeed = ReadInvariantBoolAttribute(node, StringTable.Lookup(114503776), true),
		};
		/// <summary>
		/// Unlike the fallback readers, each value here is overwritten only when the attribute
		/// exists, and no blank check is made. A present but empty value reaches XmlConvert and
		/// throws FormatException. The node and its Attributes collection must be non-null.
		/// </summary>
		internal static void ReadZipperSettings(System.Xml.XmlNode node, VISSIMDrivingBehavior behavior)
		{
			if (node.Attributes[StringTable.Lookup(114311446)] != null)
			{
				behavior.zipper = XmlConvert.ToBoolean(node.Attributes[StringTable.Lookup(114311446)].Value);
			}
			if (node.Attributes[StringTable.Lookup(114311498)] != null)
			{
				behavior.zipperMinSpeed = XmlConvert.ToDouble(node.Attributes[StringTable.Lookup(114311498)].Value);
			}
			if (node.Attributes[StringTable.Lookup(114311819)] != null)
			{
				behavior.zipperOvtTmDistr = XmlConvert.ToInt32(node.Attributes[StringTable.Lookup(114311819)].Value);
			}
		}
		/// <summary>
		/// Every read passes the field's current value as fallback. Attributes that are missing or
		/// blank therefore keep whatever the behavior already held, so it should be initialised
		/// before this call.
		/// </summary>
		internal static void ReadDrivingBehavior(System.Xml.XmlNode node, VISSIMDrivingBehavior behavior)
		{
			behavior.lookAheadDistMin = ReadDoubleAttribute(node, StringTable.Lookup(114503803), behavior.lookAheadDistMin);
			behavior.lookAheadDistMax = ReadDoubleAttribute(node, StringTable.Lookup(114503764), behavior.lookAheadDistMax);
			behavior.numInteractObj = ReadIntAttribute(node, StringTable.Lookup(114504109), behavior.numInteractObj);
			behavior.numInteractVeh = ReadIntAttribute(node, StringTable.Lookup(114504120), behavior.numInteractVeh);
			behavior.lookBackDistMin = ReadDoubleAttribute(node, StringTable.Lookup(114504083), behavior.lookBackDistMin);
			behavior.lookBackDistMax = ReadDoubleAttribute(node, StringTable.Lookup(114504173), behavior.lookBackDistMax);
			behavior.standDistIsFix = ReadBoolAttribute(node, StringTable.Lookup(114504135), behavior.standDistIsFix);
			behavior.standDist = ReadDoubleAttribute(node, StringTable.Lookup(114504146), behavior.standDist);
			behavior.recovSlow = ReadBoolAttribute(node, StringTable.Lookup(114503970), behavior.recovSlow);
			behavior.recovSpeed = ReadDoubleAttribute(node, StringTable.Lookup(114503986), behavior.recovSpeed);
			behavior.recovAcc = ReadDoubleAttribute(node, StringTable.Lookup(114503937), behavior.recovAcc);
			behavior.recovSafDist = ReadDoubleAttribute(node, StringTable.Lookup(114503954), behavior.recovSafDist);
			behavior.recovDist = ReadDoubleAttribute(node, StringTable.Lookup(114504047), behavior.recovDist);
			behavior.jerkLimit = ReadBoolAttribute(node, StringTable.Lookup(114504063), behavior.jerkLimit);
			behavior.incrsAccel = ReadDoubleAttribute(node, StringTable.Lookup(114504015), behavior.incrsAccel);
			behavior.rearCorr = ReadBoolAttribute(node, StringTable.Lookup(114504030), behavior.rearCorr);
			behavior.rearCorrMaxSpeed = ReadDoubleAttribute(node, StringTable.Lookup(114504367), behavior.rearCorrMaxSpeed);
			behavior.rearCorrStart = ReadDoubleAttribute(node, StringTable.Lookup(114504376), behavior.rearCorrStart);
			behavior.rearCorrEnd = ReadDoubleAttribute(node, StringTable.Lookup(114504340), behavior.rearCorrEnd);
			behavior.minHdwy = ReadDoubleAttribute(node, StringTable.Lookup(114504418), behavior.minHdwy);

			// Each matching child node becomes a new VISSIMVehClassFollowingBehavior appended to
			// VehClassFollowing. Existing entries are neither cleared nor merged, so reading the
			// same node twice doubles the list.
			var classNodes = node.SelectNodes(StringTable.Lookup(114504442));
			if (classNodes == null) return;
			foreach (XmlNode classNode in classNodes)
			{
				// Fallbacks here are the fresh object's own initial values, not values from the
				// parent behavior.
				var following = new VISSIMVehClassFollowingBehavior();
				following.VehClass = ReadIntAttribute(classNode, StringTable.Lookup(114512853), following.VehClass);
				following.AccelerationFactor = ReadDoubleAttribute(classNode, StringTable.Lookup(114314559), following.AccelerationFactor);
				following.w74bxAdd = ReadDoubleAttribute(classNode, StringTable.Lookup(114314499), following.w74bxAdd);
				following.w74bxMult = ReadDoubleAttribute(classNode, StringTable.Lookup(114314516), following.w74bxMult);
				following.StandstillDistance = ReadDoubleAttribute(classNode, StringTable.Lookup(114314460), following.StandstillDistance);
				following.w99cc1Distr = ReadIntAttribute(classNode, StringTable.Lookup(114314296), following.w99cc1Distr);

				// This is the same attribute name as the behavior-level incrsAccel, but read from
				// the class node, so each vehicle class can carry its own value.
				following.incrsAccel = ReadDoubleAttribute(classNode, StringTable.Lookup(114504015), following.incrsAccel);
				behavior.VehClassFollowing.Add(following);
			}
		}

		/// <summary>
		/// The null-conditional chain makes a null node, a node without attributes, and a missing
		/// attribute all yield the fallback. XmlConvert parses in culture-invariant format, so
		/// "1.5" reads the same under any locale, and malformed text throws FormatException.
		/// </summary>
		private static double ReadDoubleAttribute(System.Xml.XmlNode node, string name, double fallback)
		{
			string text = node?.Attributes?[name]?.Value;
			return string.IsNullOrWhiteSpace(text) ? fallback : XmlConvert.ToDouble(text);
		}
		/// <summary>
		/// XmlConvert.ToBoolean accepts only "true", "false", "1" and "0" after trimming, and is
		/// case-sensitive, so "True" throws here. ReadInvariantBoolAttribute lowercases first.
		/// </summary>
		private static bool ReadBoolAttribute(System.Xml.XmlNode node, string name, bool fallback)
		{
			string text = node?.Attributes?[name]?.Value;
			return string.IsNullOrWhiteSpace(text) ? fallback : XmlConvert.ToBoolean(text);
		}
		/// <summary>
		/// The text is parsed as a double and then rounded by Convert.ToInt32, which rounds halves
		/// to even. "3.0" gives 3, "2.5" gives 2 and "3.5" gives 4. Values outside the int range
		/// throw OverflowException.
		/// </summary>
		private static int ReadIntAttribute(System.Xml.XmlNode node, string name, int fallback)
		{
			string text = node?.Attributes?[name]?.Value;
			return string.IsNullOrWhiteSpace(text) ? fallback : Convert.ToInt32(XmlConvert.ToDouble(text));
		}
		private static float ReadFloatAttribute(System.Xml.XmlNode node, string name, float fallback)
		{
			string text = node?.Attributes?[name]?.Value;
			return string.IsNullOrWhiteSpace(text) ? fallback : XmlConvert.ToSingle(text);
		}
		/// <summary>
		/// Lowercasing with the invariant culture lets "True" or "FALSE" parse. Text outside the
		/// accepted forms still throws.
		/// </summary>
		private static bool ReadInvariantBoolAttribute(System.Xml.XmlNode node, string name, bool fallback)
		{
			string text = node?.Attributes?[name]?.Value;
			return string.IsNullOrWhiteSpace(text) ? fallback : XmlConvert.ToBoolean(text.ToLowerInvariant());
		}

		/// <summary>
		/// The counter is passed by reference so the caller's tally advances on every call. The
		/// progress reporter gets the raw message together with its display name, which is empty
		/// when none is known. onStep gets the trimmed message. The application log is written only
		/// when the Logging setting is on.
		/// </summary>
		private static void CountAndLog(ref int counter, string message, ProgressReporter progress, Action<string> onStep)
		{
			counter += 1;
			if (progress != null)
			{
				progress.Report(message, LookupDisplayName(message));
			}

			onStep?.Invoke(message.Trim());
			if (VHelper.Properties.Settings.Default.Logging) DiagnosticReporter.AppLog.Info(message);
		}
		/// <summary>
		/// Null becomes an empty key, and surrounding whitespace is ignored before matching.
		/// Several keys can share one display label. Any unmatched message returns an empty string
		/// rather than null.
		/// </summary>
		private static string LookupDisplayName(string text)
		{
			string key = (text ?? string.Empty).Trim();
			switch (key)
			{
				case var _ when key == StringTable.Lookup(114504246): return StringTable.Lookup(114512356);
				case var _ when key == StringTable.Lookup(114504202):
				case var _ when key == StringTable.Lookup(114504217):
				case var _ when key == StringTable.Lookup(114504296):
					return StringTable.Lookup(114512566);
				case var _ when key == StringTable.Lookup(114504258): return StringTable.Lookup(114512756);
				case var _ when key == StringTable.Lookup(114504281): return StringTable.Lookup(114512899);

				case var _ when key == StringTable.Lookup(114504635): return StringTable.Lookup(114513377);
				case var _ when key == StringTable.Lookup(114504604): return StringTable.Lookup(114513216);
				case var _ when key == StringTable.Lookup(114504690): return StringTable.Lookup(114513719);
				case var _ when key == StringTable.Lookup(114504656): return StringTable.Lookup(114513788);
				case var _ when key == StringTable.Lookup(114504503): return StringTable.Lookup(114509848);

				case var _ when key == StringTable.Lookup(114504463): return StringTable.Lookup(114510321);
				case var _ when key == StringTable.Lookup(114504472): return StringTable.Lookup(114510189);
				case var _ when key == StringTable.Lookup(114504574): return StringTable.Lookup(114510352);
				case var _ when key == StringTable.Lookup(114504529): return StringTable.Lookup(114510785);
				case var _ when key == StringTable.Lookup(114504882): return StringTable.Lookup(114510867);

				case var _ when key == StringTable.Lookup(114504862): return StringTable.Lookup(114511234);
				case var _ when key == StringTable.Lookup(114504953): return StringTable.Lookup(114511150);
				case var _ when key == StringTable.Lookup(114504915): return StringTable.Lookup(114511545);
				case var _ when key == StringTable.Lookup(114504766): return StringTable.Lookup(114511404);
				case var _ when key == StringTable.Lookup(114504735): return StringTable.Lookup(114511836);

				case var _ when key == StringTable.Lookup(114504827): return StringTable.Lookup(114507957);
				case var _ when key == StringTable.Lookup(114504792): return StringTable.Lookup(114507794);
				case var _ when key == StringTable.Lookup(114505151): return StringTable.Lookup(114508206);
				case var _ when key == StringTable.Lookup(114505191): return StringTable.Lookup(114508061);
				case var _ when key == StringTable.Lookup(114505158): return StringTable.Lookup(114508425);

				case var _ when key == StringTable.Lookup(114505176): return StringTable.Lookup(114508708);
				case var _ when key == StringTable.Lookup(114505008): return StringTable.Lookup(114508575);
				case var _ when key == StringTable.Lookup(114504986): return StringTable.Lookup(114508830);
				case var _ when key == StringTable.Lookup(114505085): return StringTable.Lookup(114509248);
				case var _ when key == StringTable.Lookup(114505052): return StringTable.Lookup(114509338);

				case var _ when key == StringTable.Lookup(114505400): return StringTable.Lookup(114509778);
				case var _ when key == StringTable.Lookup(114505361): return StringTable.Lookup(114505827);
				case var _ when key == StringTable.Lookup(114505441): return StringTable.Lookup(114506119);
				case var _ when key == StringTable.Lookup(114505470): return StringTable.Lookup(114506197);
				case var _ when key == StringTable.Lookup(114505422): return StringTable.Lookup(114505991);

				case var _ when key == StringTable.Lookup(114505436): return StringTable.Lookup(114506466);
				case var _ when key == StringTable.Lookup(114505256): return StringTable.Lookup(114506694);
				case var _ when key == StringTable.Lookup(114505227): return StringTable.Lookup(114506608);
				case var _ when key == StringTable.Lookup(114505242): return StringTable.Lookup(114506922);
				case var _ when key == StringTable.Lookup(114505330): return StringTable.Lookup(114507007);

				case var _ when key == StringTable.Lookup(114505290): return StringTable.Lookup(114507234);
				case var _ when key == StringTable.Lookup(114505655): return StringTable.Lookup(114507406);
				case var _ when key == StringTable.Lookup(114505609): return StringTable.Lookup(114507460);
				case var _ when key == StringTable.Lookup(114505707): return StringTable.Lookup(114507530);

				default: return string.Empty;
			}
		}
		/// <summary>
		/// Only the three listed parking kinds have labels; any other value returns an empty
		/// string.
		/// </summary>
		private static string GetSectionKindLabel(ConnectorEnums.ParkingKind kind)
		{
			switch (kind)
			{
				case ConnectorEnums.ParkingKind.Static: return StringTable.Lookup(114505670);
				case ConnectorEnums.ParkingKind.Partial: return StringTable.Lookup(114505582);
				case ConnectorEnums.ParkingKind.Parking: return StringTable.Lookup(114501778);
				default:
					return string.Empty;
			}
		}
		/// <summary>
		/// A duplicate key throws InvalidOperationException naming the dictionary and the key, in
		/// place of the less specific error from IDictionary.Add. In that case the existing entry
		/// is left untouched and nothing is added.
		/// </summary>
		private static void AddUniqueEntry<TKey, TValue>(IDictionary<TKey, TValue> dictionary, TKey key, TValue value, string dictionaryName, ProgressReporter progress)
		{
			if (dictionary.ContainsKey(key))
			{
				throw new InvalidOperationException(string.Format(StringTable.Lookup(114501638), dictionaryName, key));
			}

			dictionary.Add(key, value);
		}
		/// <summary>
		/// A single TryGetValue does the lookup. A missing key throws KeyNotFoundException whose
		/// message names both the dictionary and the key.
		/// </summary>
		private static TValue GetRequiredEntry<TKey, TValue>(IDictionary<TKey, TValue> dictionary, TKey key, string dictionaryName, ProgressReporter progress)
		{
			if (!dictionary.TryGetValue(key, out TValue value))
			{
				throw new KeyNotFoundException(string.Format(StringTable.Lookup(114501656), dictionaryName, key));
			}

			return value;
		}
	}
