/*
 * Maps vehicle type IDs to vehicle class values for one link of a VISSIM network, and checks that
 * the network defines the vehicle types the corridor demand needs. MapVehicleTypeIds removes
 * duplicate types, then fills one shared dictionary in two passes. The first pass uses objects
 * reached through the link's connector, plus network property items that resolve to the link. The
 * second pass uses the link's RSAs segment records in position order. Both passes resolve through
 * TryResolveVehicleClass and skip IDs already mapped, so first-pass results always win. Ambiguous
 * choices and segment-based mappings go to DiagnosticReporter, and FormatMessageList builds a
 * capped text listing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Markup;

namespace CorridorEditor
{
	public sealed partial class CorridorDemandWindow : Window, INotifyPropertyChanged, IComponentConnector, IStyleConnector
	{
		/// <summary>
		/// For each of three roles, picks the lowest-ID vehicle type whose Type is "VEHICLE", whose
		/// travel time sensitivity is nonzero and whose two travel time attributes match that
		/// role's pair. Returns false with a message when the network has no vehicle types or a
		/// required role has no match. All out values are reset first, so every failure path leaves
		/// null types and, where no message applies, an empty error.
		/// </summary>
		internal static bool ValidateVehicleTypes(VHelper.VISSIMNetwork network, bool requireCarTypes, bool requireBicycleType, out VHelper.VISSIMVehicleType carType, out VHelper.VISSIMVehicleType bikeType, out VHelper.VISSIMVehicleType bicycleType, out string error)
		{
			carType = null;
			bikeType = null;
			bicycleType = null;
			error = string.Empty;
			// A null network and a null VehicleTypes collection give the same error; the lookups
			// below are skipped, so all three types stay null.
			bool noVehicleTypes = network?.VehicleTypes == null;
			bool result;
			if (noVehicleTypes)
			{
				error = StringTable.Lookup(114385607);
				result = false;
			}
			else
			{
				// Ordering by ID before FirstOrDefault makes the pick deterministic when several
				// types qualify: matches with IDs 40 and 12 yield 12.
				carType = network.VehicleTypes.Where((VHelper.VISSIMVehicleType type) => type.Type == "VEHICLE" && type.TravelTimeSensitivity != 0.0 && type.TravelTimeAttribute == "VEHICLECLASSIFICATION" && type.TravelTimeViewpointAttribute == "IND_VARIABLE").OrderBy((VHelper.VISSIMVehicleType type) => type.ID).FirstOrDefault<VHelper.VISSIMVehicleType>();
				bikeType = network.VehicleTypes.Where((VHelper.VISSIMVehicleType type) => type.Type == "VEHICLE" && type.TravelTimeSensitivity != 0.0 && type.TravelTimeAttribute == "BIKE" && type.TravelTimeViewpointAttribute == "IND_VARIABLE").OrderBy((VHelper.VISSIMVehicleType type) => type.ID).FirstOrDefault<VHelper.VISSIMVehicleType>();
				bicycleType = network.VehicleTypes.Where((VHelper.VISSIMVehicleType type) => type.Type == "VEHICLE" && type.TravelTimeSensitivity != 0.0 && type.TravelTimeAttribute == "VEHICLECLASSIFICATION" && type.TravelTimeViewpointAttribute == "BICYCLES").OrderBy((VHelper.VISSIMVehicleType type) => type.ID).FirstOrDefault<VHelper.VISSIMVehicleType>();
				List<string> missing = new List<string>();
				// requireCarTypes governs both this check and the next one; requireBicycleType
				// governs only the third.
				bool carMissing = requireCarTypes && carType == null;
				if (carMissing)
				{
					missing.Add(StringTable.Lookup(114385450));
				}
				bool bikeMissing = requireCarTypes && bikeType == null;
				if (bikeMissing)
				{
					missing.Add(StringTable.Lookup(114306378));
				}
				bool bicycleMissing = requireBicycleType && bicycleType == null;
				if (bicycleMissing)
				{
					missing.Add(StringTable.Lookup(114306554));
				}
				// The error is the prefix text, the missing labels joined by the separator, then
				// the suffix text; labels keep car, bike, bicycle order.
				bool anyMissing = missing.Count > 0;
				if (anyMissing)
				{
					error = StringTable.Lookup(114385456) + string.Join(StringTable.Lookup(114315561), missing) + StringTable.Lookup(114315568);
					result = false;
				}
				else
				{
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns a dictionary keyed by vehicle type ID; types neither pass can resolve are simply
		/// absent. Null entries are dropped and duplicate IDs keep their first occurrence, so
		/// [A(5), null, B(5), C(7)] becomes [A, C].
		/// </summary>
		internal static Dictionary<int, int> MapVehicleTypeIds(VHelper.VISSIMNetwork network, long linkId, VHelper.VISSIMVehicleType[] vehicleTypes)
		{
			Dictionary<int, int> mapping = new Dictionary<int, int>();
			List<VHelper.VISSIMVehicleType> distinctTypes = (vehicleTypes ?? new VHelper.VISSIMVehicleType[0]).Where((VHelper.VISSIMVehicleType type) => type != null).GroupBy((VHelper.VISSIMVehicleType type) => type.ID).Select((IGrouping<int, VHelper.VISSIMVehicleType> group) => group.FirstOrDefault<VHelper.VISSIMVehicleType>()).ToList<VHelper.VISSIMVehicleType>();
			// Must run before the segment pass, because MapRemainingVehicleTypes only fills IDs
			// still missing from mapping.
			MapVehicleTypesAcrossConnectors(network, linkId, distinctTypes, mapping);
			MapRemainingVehicleTypes(network, linkId, distinctTypes, mapping);
			return mapping;
		}

		/// <summary>
		/// Starts with a header, appends at most the first 20 messages on their own lines, adds an
		/// overflow line when more exist, then a blank line and a closing text. A null list counts
		/// as empty and yields only header and closing text.
		/// </summary>
		internal static string FormatMessageList(IList<string> messages)
		{
			int total = (messages == null) ? 0 : messages.Count;
			StringBuilder stringBuilder = new StringBuilder(StringTable.Lookup(114387172));
			foreach (string value in (messages ?? new string[0]).Take(20))
			{
				stringBuilder.AppendLine();
				stringBuilder.Append(value);
			}
			// With 23 messages, remaining is 3 and the second word form is used; with 21 it is 1
			// and the first form is used; with 20 or fewer the overflow line is omitted.
			int remaining = total - 20;
			bool hasMore = remaining > 0;
			if (hasMore)
			{
				stringBuilder.AppendLine();
				stringBuilder.AppendFormat(CultureInfo.InvariantCulture, StringTable.Lookup(114385433), new object[]
				{
					remaining,
					(remaining == 1) ? StringTable.Lookup(114327379) : StringTable.Lookup(114327375)
				});
			}
			stringBuilder.AppendLine();
			stringBuilder.AppendLine();
			stringBuilder.Append(StringTable.Lookup(114385827));
			return stringBuilder.ToString();
		}

		/// <summary>
		/// First pass; it does nothing when the network is null, the link ID is not positive, there
		/// are no types or mapping is null. Each collected element is handled on its own and may
		/// only add types still unmapped.
		/// </summary>
		private static void MapVehicleTypesAcrossConnectors(VHelper.VISSIMNetwork network, long linkId, IList<VHelper.VISSIMVehicleType> vehicleTypes, IDictionary<int, int> mapping)
		{
			bool invalid = network == null || linkId <= 0L || vehicleTypes == null || vehicleTypes.Count == 0 || mapping == null;
			if (!invalid)
			{
				foreach (object element in CollectLinkElements(network, linkId))
				{
					MapVehicleTypesToReferences(network, element, vehicleTypes, mapping);
				}
			}
		}

		/// <summary>
		/// Second pass over RSAs records on this link with non-negative Position, visited by
		/// ascending Position and then ID, so the first segment along the link that resolves a type
		/// decides it. Each mapping made here is also reported.
		/// </summary>
		private static void MapRemainingVehicleTypes(VHelper.VISSIMNetwork network, long linkId, IList<VHelper.VISSIMVehicleType> vehicleTypes, IDictionary<int, int> mapping)
		{
			bool invalid = network == null || network.RSAs == null || linkId <= 0L || vehicleTypes == null || vehicleTypes.Count == 0 || mapping == null;
			if (!invalid)
			{
				List<KeyValuePair<int?, int>> entries;
				foreach (SegmentRecord segment in network.RSAs.Values.Where((SegmentRecord item) => item != null && item.LinkID == linkId && item.Position >= 0.0).OrderBy((SegmentRecord item) => item.Position).ThenBy((SegmentRecord item) => item.ID))
				{
					// Keeps only class counts with a nonzero value whose class key exists in
					// network.VehicleClasses; a segment with none is skipped. Keys are wrapped as
					// nullable to match what TryResolveVehicleClass takes.
					entries = segment.GetVehicleClassCounts().Select((KeyValuePair<int, int> item) => new KeyValuePair<int?, int>(new int?(item.Key), item.Value)).Where((KeyValuePair<int?, int> item) => item.Key != null && item.Value != 0 && network.VehicleClasses != null && network.VehicleClasses.ContainsKey(item.Key.Value)).ToList<KeyValuePair<int?, int>>();
					bool noEntries = entries.Count == 0;
					if (!noEntries)
					{
						foreach (VHelper.VISSIMVehicleType vehicleType in vehicleTypes)
						{
							bool skip = vehicleType == null || mapping.ContainsKey(vehicleType.ID);
							if (!skip)
							{
								int resolvedValue;
								// Unlike the connector pass, there is no single-value fallback
								// here; an unresolved type stays open for later segments.
								bool resolved = TryResolveVehicleClass(network, StringTable.Lookup(114385887), segment, entries, vehicleType, out resolvedValue);
								if (resolved)
								{
									mapping[vehicleType.ID] = resolvedValue;
									ReportVehicleTypeMapping(network, segment, vehicleType, resolvedValue);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gathers items from the link's connector without filtering, and items from network
		/// properties whose extracted link ID equals linkId. Items are grouped by identity hash
		/// code, keeping the first of each group. The result is then sorted by the metadata token
		/// of the item's runtime type, so items of one type sit together, and the stable sort keeps
		/// collection order within a type.
		/// </summary>
		private static IEnumerable<object> CollectLinkElements(VHelper.VISSIMNetwork network, long linkId)
		{
			List<object> elements = new List<object>();
			LinkConnector connector = null;
			bool hasConnector = network.LinkConnectorsDict != null && network.LinkConnectorsDict.TryGetValue(linkId, out connector) && connector != null;
			if (hasConnector)
			{
				// No link filter is passed here, so every item found on the connector is kept.
				CollectReachableObjects(connector, elements, null);
			}
			CollectReachableObjects(network, elements, new long?(linkId));
			List<object> distinctElements = elements.Where((object item) => item != null).GroupBy((object item) => RuntimeHelpers.GetHashCode(item)).Select((IGrouping<int, object> group) => group.FirstOrDefault<object>()).OrderBy((object item) => item.GetType().MetadataToken).ToList<object>();
			return distinctElements;
		}

		/// <summary>
		/// Reflects over public instance properties and keeps only those whose normalized name
		/// contains either of two lookup keys. Each such value is flattened by EnumerateItems into
		/// target, and null items are skipped. When linkId is given, items whose extracted link ID
		/// is missing or different are dropped.
		/// </summary>
		private static void CollectReachableObjects(object source, ICollection<object> target, long? linkId)
		{
			bool invalid = source == null || target == null;
			if (!invalid)
			{
				PropertyInfo[] properties = source.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
				foreach (PropertyInfo propertyInfo in properties)
				{
					string key = NormalizeKey(propertyInfo.Name);
					bool notRelevant = !key.Contains(StringTable.Lookup(114385701)) && !key.Contains(StringTable.Lookup(114385722));
					if (notRelevant)
					{
						continue;
					}
					object value = ReadPropertyValue(source, propertyInfo);
					foreach (object item in EnumerateItems(value))
					{
						bool isNull = item == null;
						if (!isNull)
						{
							bool filterByLink = linkId.HasValue;
							if (filterByLink)
							{
								long? itemLinkId = ExtractSimulationTime(item);
								bool otherLink = !itemLinkId.HasValue || itemLinkId.Value != linkId.Value;
								if (otherLink)
								{
									continue;
								}
							}
							target.Add(item);
						}
					}
				}
			}
		}

		/// <summary>
		/// Resolves a link ID for an element in three steps. It first calls ReadFirstIntProperty
		/// with seven names. Failing that, it converts the value FindFirstPropertyValue finds under
		/// three other names with ToNullableInt. Failing that too, it probes that same value with
		/// ReadFirstIntProperty for four more names. The result is null when no step yields a
		/// value.
		/// </summary>
		private static long? ExtractSimulationTime(object element)
		{
			long? result;
			int? directId = ReadFirstIntProperty(element, new string[]
			{
				StringTable.Lookup(114385683),
				StringTable.Lookup(114385773),
				StringTable.Lookup(114385735),
				StringTable.Lookup(114385738),
				StringTable.Lookup(114385757),
				StringTable.Lookup(114386080),
				StringTable.Lookup(114316196)
			});
			bool hasDirectId = directId.HasValue;
			if (hasDirectId)
			{
				result = new long?((long)directId.Value);
			}
			else
			{
				object linkValue = FindFirstPropertyValue(element, new string[]
				{
					StringTable.Lookup(114386096),
					StringTable.Lookup(114327093),
					StringTable.Lookup(114386060)
				});
				int? linkNumber = ToNullableInt(linkValue);
				bool hasLinkNumber = linkNumber.HasValue;
				if (hasLinkNumber)
				{
					result = new long?((long)linkNumber.Value);
				}
				else
				{
					// Reached when the found value does not convert to an int, so its own
					// properties are probed; ReportUnresolvedVehicleType uses the same four names
					// for element IDs.
					int? nestedId = ReadFirstIntProperty(linkValue, new string[]
					{
						StringTable.Lookup(114319286),
						StringTable.Lookup(114315882),
						StringTable.Lookup(114315417),
						StringTable.Lookup(114311939)
					});
					result = (!nestedId.HasValue) ? null : new long?((long)nestedId.GetValueOrDefault());
				}
			}
			return result;
		}

		/// <summary>
		/// For each unmapped type, it tries TryResolveVehicleClass first. Failing that, it uses the
		/// single distinct positive value if the entries have exactly one. Failing that, it uses
		/// the single distinct value if all entries share one. Otherwise the type is left unmapped.
		/// Values {3,3,-1} give 3, {-4,-4} give -4, and {2,5} give nothing.
		/// </summary>
		private static void MapVehicleTypesToReferences(VHelper.VISSIMNetwork network, object element, IEnumerable<VHelper.VISSIMVehicleType> vehicleTypes, IDictionary<int, int> mapping)
		{
			bool invalid = network == null || element == null || vehicleTypes == null || mapping == null;
			if (!invalid)
			{
				List<KeyValuePair<int?, int>> entries = FlattenDemandEntries(element).Where((KeyValuePair<int?, int> item) => item.Key != null && item.Value != 0 && network.VehicleClasses != null && network.VehicleClasses.ContainsKey(item.Key.Value)).ToList<KeyValuePair<int?, int>>();
				bool noEntries = entries.Count == 0;
				if (!noEntries)
				{
					// Does not depend on the vehicle type, so it is computed once per element.
					List<int> positiveValues = entries.Where((KeyValuePair<int?, int> item) => item.Value > 0).Select((KeyValuePair<int?, int> item) => item.Value).Distinct<int>().ToList<int>();
					foreach (VHelper.VISSIMVehicleType vehicleType in vehicleTypes)
					{
						bool skip = vehicleType == null || mapping.ContainsKey(vehicleType.ID);
						if (!skip)
						{
							int resolvedValue;
							bool resolved = TryResolveVehicleClass(network, StringTable.Lookup(114386151), element, entries, vehicleType, out resolvedValue);
							if (resolved)
							{
								mapping[vehicleType.ID] = resolvedValue;
							}
							else
							{
								List<int> allValues = entries.Select((KeyValuePair<int?, int> item) => item.Value).Distinct<int>().ToList<int>();
								bool singlePositive = positiveValues.Count == 1;
								if (singlePositive)
								{
									mapping[vehicleType.ID] = positiveValues[0];
								}
								else
								{
									bool singleValue = allValues.Count == 1;
									if (singleValue)
									{
										mapping[vehicleType.ID] = allValues[0];
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Scores each entry by the size of its class's allowed-ID list, counting only classes that
		/// allow this type. The first entry whose class has size 1 wins outright. Otherwise the
		/// smallest class above 1 wins, with ties broken by entry order. Example: entries class 10
		/// (size 3, value 4), class 11 (size 2, value 7), class 12 (size 2, value 9) give
		/// candidates 11, 12, 10, so the result is 7, and 12 and 10 are reported.
		/// </summary>
		private static bool TryResolveVehicleClass(VHelper.VISSIMNetwork network, string source, object element, IList<KeyValuePair<int?, int>> entries, VHelper.VISSIMVehicleType vehicleType, out int resolvedValue)
		{
			resolvedValue = 0;
			bool result;
			if (vehicleType == null)
			{
				result = false;
			}
			else
			{
				KeyValuePair<int?, int>? exactMatch = entries.Where((KeyValuePair<int?, int> item) => GetClassVehicleCount(network, item.Key, vehicleType.ID) == 1).Select((KeyValuePair<int?, int> item) => (KeyValuePair<int?, int>?)item).FirstOrDefault();
				// Entries whose class is unknown or does not allow the type get a null size; a
				// null compared with > 1 is false, so they drop out.
				var candidates = entries.Select((KeyValuePair<int?, int> item, int index) => new
				{
					Entry = item,
					Index = index,
					ClassSize = GetClassVehicleCount(network, item.Key, vehicleType.ID)
				}).Where(candidate => candidate.ClassSize > 1).OrderBy(candidate => candidate.ClassSize.Value).ThenBy(candidate => candidate.Index).ToList();
				bool hasExactMatch = exactMatch.HasValue;
				if (hasExactMatch)
				{
					// Even with an exact match, every larger-class candidate is reported as an
					// alternative.
					bool hasOtherCandidates = candidates.Count > 0;
					if (hasOtherCandidates)
					{
						ReportUnresolvedVehicleType(network, source, element, vehicleType, exactMatch.Value, candidates.Select(candidate => candidate.Entry).ToList());
					}
					resolvedValue = exactMatch.Value.Value;
					result = true;
				}
				else
				{
					bool hasCandidates = candidates.Count > 0;
					if (hasCandidates)
					{
						KeyValuePair<int?, int> bestMatch = candidates[0].Entry;
						bool ambiguous = candidates.Count > 1;
						if (ambiguous)
						{
							ReportUnresolvedVehicleType(network, source, element, vehicleType, bestMatch, candidates.Skip(1).Select(candidate => candidate.Entry).ToList());
						}
						resolvedValue = bestMatch.Value;
						result = true;
					}
					else
					{
						result = false;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Does nothing without a network or alternatives. The location text combines the source
		/// (default text if blank), the element ID from four property names (placeholder if none)
		/// and optional link text. The message lists the type, the chosen entry and the
		/// separator-joined alternatives.
		/// </summary>
		private static void ReportUnresolvedVehicleType(VHelper.VISSIMNetwork network, string source, object element, VHelper.VISSIMVehicleType vehicleType, KeyValuePair<int?, int> chosen, IList<KeyValuePair<int?, int>> others)
		{
			bool invalid = network == null || others == null || others.Count == 0;
			if (!invalid)
			{
				int? elementId = ReadFirstIntProperty(element, new string[]
				{
					StringTable.Lookup(114319286),
					StringTable.Lookup(114315882),
					StringTable.Lookup(114315417),
					StringTable.Lookup(114311939)
				});
				long? linkId = ExtractSimulationTime(element);
				string location = string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114386157), new object[]
				{
					string.IsNullOrWhiteSpace(source) ? StringTable.Lookup(114386172) : source,
					elementId.HasValue ? elementId.Value.ToString(CultureInfo.InvariantCulture) : StringTable.Lookup(114386121),
					linkId.HasValue ? string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114386137), new object[]
					{
						linkId.Value
					}) : string.Empty
				});
				string vehicleTypeText = (vehicleType == null) ? StringTable.Lookup(114386121) : string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114385974), new object[]
				{
					vehicleType.Name,
					vehicleType.ID
				});
				DiagnosticReporter.Report(network, location, string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114385926), new object[]
				{
					vehicleTypeText,
					DescribeVehicleClassEntry(network, chosen),
					string.Join(StringTable.Lookup(114315561), others.Select((KeyValuePair<int?, int> item) => DescribeVehicleClassEntry(network, item)).ToArray())
				}), StringTable.Lookup(114386013), default(System.Windows.Point), default(ParkingKind?), null, null, null, null, false, null, default(IssueSeverity), null);
			}
		}

		/// <summary>
		/// Records each segment-pass mapping: segment ID and link ID form the location; type name,
		/// type ID and resolved value form the message.
		/// </summary>
		private static void ReportVehicleTypeMapping(VHelper.VISSIMNetwork network, SegmentRecord segment, VHelper.VISSIMVehicleType vehicleType, int resolvedValue)
		{
			bool invalid = network == null || segment == null || vehicleType == null;
			if (!invalid)
			{
				DiagnosticReporter.Report(network, string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114386331), new object[]
				{
					segment.ID,
					segment.LinkID
				}), string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114386417), new object[]
				{
					vehicleType.Name,
					vehicleType.ID,
					resolvedValue
				}), StringTable.Lookup(114386270), default(System.Windows.Point), default(ParkingKind?), null, null, null, null, false, null, default(IssueSeverity), null);
			}
		}

		/// <summary>
		/// The class text is a default when the key is null, the ID and name when the class is
		/// known, and the ID alone otherwise; the entry value is appended through the outer format.
		/// </summary>
		private static string DescribeVehicleClassEntry(VHelper.VISSIMNetwork network, KeyValuePair<int?, int> entry)
		{
			string classText = StringTable.Lookup(114386677);
			bool hasClass = entry.Key.HasValue;
			if (hasClass)
			{
				VehicleType vehicleClass = null;
				bool known = network != null && network.VehicleClasses != null && network.VehicleClasses.TryGetValue(entry.Key.Value, out vehicleClass) && vehicleClass != null;
				if (known)
				{
					classText = string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114386631), new object[]
					{
						entry.Key.Value,
						vehicleClass.Name
					});
				}
				else
				{
					classText = string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114386641), new object[]
					{
						entry.Key.Value
					});
				}
			}
			return string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114386465), new object[]
			{
				classText,
				entry.Value
			});
		}

		/// <summary>
		/// Returns the count of the class's AllowedIds when the class exists and its list contains
		/// vehicleTypeId, and null otherwise. It reads network.VehicleClasses without a null check
		/// on network; both calling paths check network first.
		/// </summary>
		private static int? GetClassVehicleCount(VHelper.VISSIMNetwork network, int? classId, int vehicleTypeId)
		{
			VehicleType vehicleClass = null;
			int? result;
			if (classId == null)
			{
				result = null;
			}
			else
			{
				bool containsType = network.VehicleClasses != null && network.VehicleClasses.TryGetValue(classId.Value, out vehicleClass) && vehicleClass != null && vehicleClass.AllowedIds() != null && vehicleClass.AllowedIds().Contains(vehicleTypeId);
				if (containsType)
				{
					result = new int?(vehicleClass.AllowedIds().Count);
				}
				else
				{
					result = null;
				}
			}
			return result;
		}
	}
}
