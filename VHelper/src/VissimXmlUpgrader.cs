/*
 * Converts a network file to an older release's format and lists connectors whose lane mappings do
 * not match. UpgradeFile loads the XML, lowers the root's vissimCompatVers, then applies
 * version-gated passes that rename, rewrite or drop elements and attributes, renumber entries and
 * drop attributes newer than the target. Every change adds to a counter map, and the counts come
 * back as text. The static tables and the Versions array drive those gates. ListChangedConnectors
 * works on a loaded network object instead of XML and is independent of the upgrade.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using VHelper;

internal static partial class VissimXmlUpgrader
{
	/// <summary>
	/// Conversion targets in the order the static constructor fills them (codes 1304, 1205, 1000,
	/// 901). FindVersion and VersionsMatching search this array.
	/// </summary>
	internal static readonly VissimXmlUpgrader.VersionEntry[] Versions;

	/// <summary>
	/// Maps attribute names to the bucket code at which they appear, built by flattening each
	/// Series call. ToDictionary throws during type initialisation if a name appears in two series.
	/// </summary>
	private static readonly Dictionary<string, int> AttrIntroducedAt = new IEnumerable<KeyValuePair<string, int>>[]
	{
		VissimXmlUpgrader.Series(1000, new string[]
		{
			"authorizationForRoutingDecision",
			"EmergencyCapacityReductionBlockStarts",
			"EmergencyCapacityReductionBlockEnds"
		}),
		VissimXmlUpgrader.Series(1200, new string[]
		{
			"axisLateralRule"
		}),
		VissimXmlUpgrader.Series(1300, new string[]
		{
			RuntimeGuard.Lookup(1924177693),
			RuntimeGuard.Lookup(1924465968),
			RuntimeGuard.Lookup(1924466036),
			RuntimeGuard.Lookup(1924177666),
			RuntimeGuard.Lookup(1924177778),
			RuntimeGuard.Lookup(1924177768)
		}),
		VissimXmlUpgrader.Series(1400, new string[]
		{
			"isPerturbation",
			"perturbationMinDist",
			"perturbationEpsilon",
			"perturbationMu"
		})
	}.SelectMany((IEnumerable<KeyValuePair<string, int>> series) => series).ToDictionary((KeyValuePair<string, int> kv) => kv.Key, (KeyValuePair<string, int> kv) => kv.Value);

	/// <summary>
	/// Keys take the form "element.attribute", which is how UpgradeFile's per-element pass builds
	/// its lookup. An attribute is dropped when its code is above the target version. Duplicate
	/// keys across series throw at type initialisation.
	/// </summary>
	private static readonly Dictionary<string, int> ElementAttrIntroducedAt = new IEnumerable<KeyValuePair<string, int>>[]
	{
		VissimXmlUpgrader.Series(1000, new string[]
		{
			RuntimeGuard.Lookup(1924194535),
			RuntimeGuard.Lookup(1924194524),
			RuntimeGuard.Lookup(1924194356),
			RuntimeGuard.Lookup(1924194327),
			RuntimeGuard.Lookup(1924194421),
			RuntimeGuard.Lookup(1924194391),
			RuntimeGuard.Lookup(1924194378),
			RuntimeGuard.Lookup(1924194721),
			RuntimeGuard.Lookup(1924194714),
			RuntimeGuard.Lookup(1924194814),
			RuntimeGuard.Lookup(1924194765)
		}),
		VissimXmlUpgrader.Series(1200, new string[]
		{
			RuntimeGuard.Lookup(1924194606),
			RuntimeGuard.Lookup(1924194573),
			RuntimeGuard.Lookup(1924549845),
			RuntimeGuard.Lookup(1924194664),
			RuntimeGuard.Lookup(1924194638),
			RuntimeGuard.Lookup(1924194978),
			RuntimeGuard.Lookup(1924195068)
		}),
		VissimXmlUpgrader.Series(1300, new string[]
		{
			RuntimeGuard.Lookup(1924195032),
			RuntimeGuard.Lookup(1924194876),
			RuntimeGuard.Lookup(1924194843),
			RuntimeGuard.Lookup(1924194912),
			RuntimeGuard.Lookup(1924194893),
			RuntimeGuard.Lookup(1924195246),
			RuntimeGuard.Lookup(1924195212),
			RuntimeGuard.Lookup(1924195310),
			RuntimeGuard.Lookup(1924195276),
			RuntimeGuard.Lookup(1924195112),
			RuntimeGuard.Lookup(1924195188),
			RuntimeGuard.Lookup(1924195158),
			RuntimeGuard.Lookup(1924195504),
			RuntimeGuard.Lookup(1924195486),
			RuntimeGuard.Lookup(1924195557),
			RuntimeGuard.Lookup(1924195524),
			RuntimeGuard.Lookup(1924195364),
			RuntimeGuard.Lookup(1924195332),
			RuntimeGuard.Lookup(1924195428),
			RuntimeGuard.Lookup(1924195395),
			RuntimeGuard.Lookup(1924195745),
			RuntimeGuard.Lookup(1924195724),
			RuntimeGuard.Lookup(1924195816),
			RuntimeGuard.Lookup(1924195633),
			RuntimeGuard.Lookup(1924195609),
			RuntimeGuard.Lookup(1924195710),
			RuntimeGuard.Lookup(1924195654),
			RuntimeGuard.Lookup(1924196012),
			RuntimeGuard.Lookup(1924195980),
			RuntimeGuard.Lookup(1924196049),
			RuntimeGuard.Lookup(1924195896),
			RuntimeGuard.Lookup(1924195843),
			RuntimeGuard.Lookup(1924195946),
			RuntimeGuard.Lookup(1924196285),
			RuntimeGuard.Lookup(1924196250),
			RuntimeGuard.Lookup(1924196330),
			RuntimeGuard.Lookup(1924196144),
			RuntimeGuard.Lookup(1924196113),
			RuntimeGuard.Lookup(1924196216),
			RuntimeGuard.Lookup(1924196175),
			RuntimeGuard.Lookup(1924196515),
			RuntimeGuard.Lookup(1924196510),
			RuntimeGuard.Lookup(1924196597),
			RuntimeGuard.Lookup(1924196589),
			RuntimeGuard.Lookup(1924196570),
			RuntimeGuard.Lookup(1924550632),
			RuntimeGuard.Lookup(1924196403),
			RuntimeGuard.Lookup(1924196369),
			RuntimeGuard.Lookup(1924196469),
			RuntimeGuard.Lookup(1924196456),
			RuntimeGuard.Lookup(1924196430),
			RuntimeGuard.Lookup(1924196759),
			RuntimeGuard.Lookup(1924196747),
			RuntimeGuard.Lookup(1924196845),
			RuntimeGuard.Lookup(1924196800),
			RuntimeGuard.Lookup(1924196647),
			RuntimeGuard.Lookup(1924196609),
			RuntimeGuard.Lookup(1924196690)
		}),
		VissimXmlUpgrader.Series(1400, new string[]
		{
			RuntimeGuard.Lookup(1924197038),
			RuntimeGuard.Lookup(1924197116),
			RuntimeGuard.Lookup(1924197058),
			RuntimeGuard.Lookup(1924196893),
			RuntimeGuard.Lookup(1924196985),
			RuntimeGuard.Lookup(1924196954),
			RuntimeGuard.Lookup(1924197304),
			RuntimeGuard.Lookup(1924197272),
			RuntimeGuard.Lookup(1924197370),
			RuntimeGuard.Lookup(1924197337),
			RuntimeGuard.Lookup(1924197182),
			RuntimeGuard.Lookup(1924197136),
			RuntimeGuard.Lookup(1924197128)
		})
	}.SelectMany((IEnumerable<KeyValuePair<string, int>> series) => series).ToDictionary((KeyValuePair<string, int> kv) => kv.Key, (KeyValuePair<string, int> kv) => kv.Value);

	/// <summary>
	/// Maps old element names to new ones; RenameKeepingChildren applies the value as the new tag
	/// name.
	/// </summary>
	private static readonly Dictionary<string, string> NetObjectListRenames = new Dictionary<string, string>
	{
		{
			"intergreen_return_pulse",
			"IntergreenReturnPulse"
		},
		{
			"imported_signal_status",
			"ImportedSignalStatus"
		}
	};

	/// <summary>
	/// Old attribute name to new attribute name. UpgradeFile copies the value under the new name
	/// and then removes the old attribute.
	/// </summary>
	private static readonly Dictionary<string, string> VisibilityHealsOnRead = new Dictionary<string, string>
	{
		{
			"Parking_lot",
			"ParkAreaVisibility"
		},
		{
			"Obstruction",
			"ObstructionVisibility"
		},
		{
			"Visibility_reduction",
			"VisibilityReduction_ext"
		},
		{
			"Subscribed_perception_variable",
			"SubscribedPerceptionVariable_u"
		}
	};

	/// <summary>
	/// Each tuple holds the element tag to search for, the value IsAxisChild matches children
	/// against, and the parent attribute that receives the first match's TargetType.
	/// </summary>
	private static readonly ValueTuple<string, string, string>[] FollowAxisElements = new ValueTuple<string, string, string>[]
	{
		new ValueTuple<string, string, string>("isPerturbation", "Follow_axis_0_Behavior", "overrun_allowed_0"),
		new ValueTuple<string, string, string>("perturbationMinDist", "Follow_axis_1_Behavior", "overrun_allowed_1"),
		new ValueTuple<string, string, string>("perturbationEpsilon", "Follow_axis_2_Behavior", "overrun_allowed_2"),
		new ValueTuple<string, string, string>("perturbationMu", "Follow_axis_3_Behavior", "overrun_allowed_3")
	};

	/// <summary>
	/// Runs after the field initializers above, so Versions is the only field left unset until this
	/// body assigns it.
	/// </summary>
	static VissimXmlUpgrader()
	{
		VissimXmlUpgrader.VersionEntry[] versions = new VissimXmlUpgrader.VersionEntry[4];
		VissimXmlUpgrader.VersionEntry first = new VissimXmlUpgrader.VersionEntry
		{
			Name = "v3"
		};
		first.SetVersion(1304);
		first.SetText("5.40");
		versions[0] = first;
		VissimXmlUpgrader.VersionEntry second = new VissimXmlUpgrader.VersionEntry
		{
			Name = "v4"
		};
		second.SetVersion(1205);
		second.SetText("6.0");
		versions[1] = second;
		VissimXmlUpgrader.VersionEntry third = new VissimXmlUpgrader.VersionEntry
		{
			Name = "v5"
		};
		third.SetVersion(1000);
		third.SetText("7.0");
		versions[2] = third;
		VissimXmlUpgrader.VersionEntry fourth = new VissimXmlUpgrader.VersionEntry
		{
			Name = "v6"
		};
		fourth.SetVersion(901);
		fourth.SetText("8.0");
		versions[3] = fourth;
		VissimXmlUpgrader.Versions = versions;
	}

	/// <summary>
	/// Compares buckets, not exact codes: a file at 1350 buckets to 1300 and finds the "v3" entry
	/// (1304 also buckets to 1300). A file at 1450 buckets to 1400, which no entry has, so the
	/// result is null.
	/// </summary>
	internal static VissimXmlUpgrader.VersionEntry FindVersion(int fileVissimCompat)
	{
		return VissimXmlUpgrader.Versions.FirstOrDefault((VissimXmlUpgrader.VersionEntry r) => VissimXmlUpgrader.VissimCode(r) == VissimXmlUpgrader.Bucket(fileVissimCompat));
	}

	/// <summary>
	/// Picks a label from descending thresholds. For example, 1205 gives "v4" and 950 gives "v6".
	/// Values below 300 give an empty string.
	/// </summary>
	internal static string VersionLabel(int n)
	{
		return (n >= 1400) ? RuntimeGuard.Lookup(1924177527)
			: (n >= 1300) ? "v3"
			: (n >= 1200) ? "v4"
			: (n >= 1000) ? "v5"
			: (n >= 900) ? "v6"
			: (n >= 800) ? RuntimeGuard.Lookup(1924177470)
			: (n >= 700) ? RuntimeGuard.Lookup(1924177461)
			: (n >= 600) ? RuntimeGuard.Lookup(1924177602)
			: (n >= 500) ? RuntimeGuard.Lookup(1924177627)
			: (n >= 400) ? RuntimeGuard.Lookup(1924495933)
			: (n >= 300) ? RuntimeGuard.Lookup(1924177619)
			: string.Empty;
	}

	/// <summary>
	/// Builds a first line from the label, or leaves it empty when the label is empty. The lines
	/// for every matching entry follow, as produced by DescribeEntry.
	/// </summary>
	internal static string DescribeVersion(int n)
	{
		string label = VissimXmlUpgrader.VersionLabel(n);
		string condition = (label.Length > 0) ? (label + "+") : "";
		return condition + "\r\n" + string.Concat(from r in VissimXmlUpgrader.VersionsMatching(n)
		select VissimXmlUpgrader.DescribeEntry(r));
	}

	/// <summary>
	/// Lazily filters Versions with IsVersionMatch, so the array is re-evaluated each time the
	/// result is enumerated.
	/// </summary>
	internal static IEnumerable<VissimXmlUpgrader.VersionEntry> VersionsMatching(int n)
	{
		return VissimXmlUpgrader.Versions.Where((VissimXmlUpgrader.VersionEntry r) => VissimXmlUpgrader.IsVersionMatch(r, n));
	}

	/// <summary>
	/// A target matches when its release is older than the network's, so only conversions down
	/// are offered.
	/// </summary>
	private static bool IsVersionMatch(VissimXmlUpgrader.VersionEntry r, int n)
	{
		return VissimXmlUpgrader.VissimCode(r) < VissimXmlUpgrader.Bucket(n);
	}

	/// <summary>
	/// One line per target: its name and the release text.
	/// </summary>
	private static string DescribeEntry(VissimXmlUpgrader.VersionEntry r)
	{
		return r.Name + " " + r.GetText() + "\r\n";
	}

	/// <summary>
	/// Matches the children named by the tuple's second value.
	/// </summary>
	private static bool IsAxisChild(XmlElement n, ValueTuple<string, string, string> axisElement)
	{
		return n.Name == axisElement.Item2;
	}

	/// <summary>
	/// An element is obsolete for the target when AttrIntroducedAt dates its name after it.
	/// </summary>
	private static bool IsObsoleteElement(XmlElement n, int targetVersion)
	{
		int introducedAt;
		return VissimXmlUpgrader.AttrIntroducedAt.TryGetValue(n.Name, out introducedAt) && introducedAt > targetVersion;
	}

	private static int VissimCode(VissimXmlUpgrader.VersionEntry r)
	{
		return VissimXmlUpgrader.Bucket(r.GetVersion());
	}

	/// <summary>
	/// Collapses codes of 900 and above to their release floor, for example 1304 → 1300 and 901 →
	/// 900. Codes below 900 pass through unchanged, so 850 stays 850.
	/// </summary>
	private static int Bucket(int n)
	{
		return (n >= 1400) ? 1400 : ((n >= 1300) ? 1300 : ((n >= 1200) ? 1200 : ((n >= 1000) ? 1000 : ((n >= 900) ? 900 : n))));
	}

	/// <summary>
	/// Pairs every name with the same code so the several series can be flattened into one
	/// dictionary.
	/// </summary>
	private static IEnumerable<KeyValuePair<string, int>> Series(int code, string[] names)
	{
		return from name in names
		select new KeyValuePair<string, int>(name, code);
	}

	/// <summary>
	/// Rewrites netPath in place and returns lines such as "dropped_setting ×2", sorted by counter
	/// name, or an empty string when nothing changed. The passes run in a fixed order, and the
	/// renumbering pass relies on the entry removals done just before it.
	/// </summary>
	internal static string UpgradeFile(string netPath, VissimXmlUpgrader.VersionEntry target)
	{
		int targetVersion = target.GetVersion();
		// PreserveWhitespace keeps the file's layout so RemoveSubtree can also drop indentation
		// nodes. A null XmlResolver stops Load from fetching external resources the file refers
		// to.
		XmlDocument xmlDocument = new XmlDocument
		{
			PreserveWhitespace = true,
			XmlResolver = null
		};
		xmlDocument.Load(netPath);
		Dictionary<string, int> dictionary = new Dictionary<string, int>();
		// Accumulates per-category change counts; a missing key reads as 0 through TryGetValue.
		void Increment(string key, int amount)
		{
			int current;
			dictionary.TryGetValue(key, out current);
			dictionary[key] = current + amount;
		}
		XmlElement documentElement = xmlDocument.DocumentElement;
		int code;
		// Only lowers the stored version. A file already at or below the target, or one whose
		// attribute does not parse, keeps its value. tzOffsetStr is replaced with the target's
		// text only when it already exists.
		if (XmlValueParser.TryParseValue<int>(documentElement.GetAttribute("vissimCompatVers"), out code) && code > targetVersion)
		{
			documentElement.SetAttribute("vissimCompatVers", targetVersion.ToString(CultureInfo.InvariantCulture));
			if (documentElement.HasAttribute("tzOffsetStr"))
			{
				documentElement.SetAttribute("tzOffsetStr", target.GetText());
			}
		}
		if (targetVersion < 1400)
		{
			// ToList snapshots the live node list before elements are replaced, because replacing
			// nodes while iterating the live list would skip or revisit entries.
			foreach (XmlElement xmlElement in (from XmlElement n in xmlDocument.GetElementsByTagName("Continuous_code_area_traffic_signal_control")
			where VissimXmlUpgrader.NetObjectListRenames.ContainsKey(n.Name)
			select n).ToList<XmlElement>())
			{
				VissimXmlUpgrader.RenameKeepingChildren(xmlElement, VissimXmlUpgrader.NetObjectListRenames[xmlElement.Name]);
				Increment("renamed_object", 1);
			}
			// Snapshot first, because RemoveSubtree shrinks the live list during iteration.
			foreach (XmlElement xmlElement2 in xmlDocument.GetElementsByTagName("Visibility_heal_radius").OfType<XmlElement>().ToList<XmlElement>())
			{
				VissimXmlUpgrader.RemoveSubtree(xmlElement2);
				Increment("dropped_setting", 1);
			}
		}
		if (targetVersion < 1000)
		{
			// Only attribute values change here, so the live list can be iterated directly.
			foreach (XmlElement xmlElement3 in xmlDocument.GetElementsByTagName("RespTime_X_Sec_After_Headway").OfType<XmlElement>())
			{
				if (xmlElement3.GetAttribute("active") == "true")
				{
					xmlElement3.SetAttribute("active", "false");
					Increment("value_rewrite", 1);
				}
			}
		}
		// Maps an Operation_mode's No to a per-entry array of new one-based positions, where 0
		// means the entry was dropped.
		Dictionary<long, int[]> renumbering = new Dictionary<long, int[]>();
		foreach (XmlElement node in (targetVersion < 1300) ? xmlDocument.GetElementsByTagName("Operation_mode").OfType<XmlElement>().ToList<XmlElement>() : new List<XmlElement>())
		{
			ValueTuple<string, string>[] pairs = new ValueTuple<string, string>[]
			{
				new ValueTuple<string, string>("Reduced_speed_areas", RuntimeGuard.Lookup(1924465968)),
				new ValueTuple<string, string>("External_nodes", RuntimeGuard.Lookup(1924466036))
			};
			foreach (ValueTuple<string, string> other in pairs)
			{
				// Converts a child table's Operation_mode attribute into Number_of_Elements.
				// Tables without that attribute are left alone.
				XmlElement oldTable = node.ChildNodes.OfType<XmlElement>().FirstOrDefault((XmlElement e) => e.Name == other.Item1);
				if (oldTable == null || !oldTable.HasAttribute("Operation_mode"))
				{
					continue;
				}
				string text = VissimXmlUpgrader.PrimaryLaneID(node, other.Item2);
				if (text == null)
				{
					// Fallback when no entry supplies a reference: the old Operation_mode value
					// with a fixed suffix.
					text = oldTable.GetAttribute("Operation_mode") + "-OfIndexDependingOnVersion";
				}
				// Removing any existing Number_of_Elements first lets the new attribute be
				// inserted without a duplicate. Inserting it before the old attribute keeps it in
				// the same position.
				oldTable.RemoveAttribute("Number_of_Elements");
				XmlAttribute xmlAttribute = xmlDocument.CreateAttribute("Number_of_Elements");
				xmlAttribute.Value = text;
				oldTable.Attributes.InsertBefore(xmlAttribute, oldTable.GetAttributeNode("Operation_mode"));
				oldTable.RemoveAttribute("Operation_mode");
				Increment("renamed_object", 1);
			}
			XmlElement xmlElement4 = node[RuntimeGuard.Lookup(1924532508)];
			List<XmlElement> list;
			if (xmlElement4 == null)
			{
				list = null;
			}
			else
			{
				list = xmlElement4.ChildNodes.OfType<XmlElement>().Where(VissimXmlUpgrader.IsEntryElement).ToList<XmlElement>();
			}
			List<XmlElement> list2 = list;
			// Nodes without the entry container, or without any entry carrying values, are skipped
			// and add nothing to renumbering.
			if (list2 == null || !list2.Any(VissimXmlUpgrader.HasEntryValues))
			{
				continue;
			}
			int[] array = new int[list2.Count];
			int kept = 0;
			// Keeps an entry only when both child paths exist. Kept entries are numbered
			// consecutively, so keep, drop, keep gives [1,0,2].
			for (int j = 0; j < list2.Count; j++)
			{
				XmlElement xmlElement5 = list2[j];
				if (xmlElement5[RuntimeGuard.Lookup(1924465968)]?[RuntimeGuard.Lookup(1924465952)] != null && xmlElement5[RuntimeGuard.Lookup(1924466036)]?[RuntimeGuard.Lookup(1924465952)] != null)
				{
					kept++;
					array[j] = kept;
				}
				else
				{
					VissimXmlUpgrader.RemoveSubtree(xmlElement5);
					Increment("dropped_setting", 1);
				}
			}
			long num3;
			// Records the map only when something was dropped and No parses as a long. Otherwise
			// references need no renumbering.
			if (kept < list2.Count && XmlValueParser.TryParseValue<long>(node.GetAttribute("No"), out num3))
			{
				renumbering[num3] = array;
			}
		}
		if (renumbering.Count > 0)
		{
			// Renumbers with the maps collected above. The two returned counts are added to
			// renamed_object and value_rewrite.
			ValueTuple<int, int> valueTuple = NetworkXmlWriter.RenumberLaneReferences(xmlDocument, renumbering, new HashSet<XmlElement>());
			int item = valueTuple.Item1;
			int item2 = valueTuple.Item2;
			Increment("renamed_object", item);
			Increment("value_rewrite", item2);
		}
		if (targetVersion < 1400)
		{
			// Copies EdgeDetectTimeAttr into TypeOfHeadwayMeasurment only on AND nodes that have a
			// non-empty EdgeDetectTimeAttr.
			foreach (XmlElement xmlElement6 in (from XmlElement n in xmlDocument.GetElementsByTagName("Signal_Status_Intergreen_Activity_return_pulse")
			where n.GetAttribute("StatusSetAttr") == "AND" && n.GetAttribute("EdgeDetectTimeAttr").Length > 0
			select n).ToList<XmlElement>())
			{
				xmlElement6.SetAttribute("TypeOfHeadwayMeasurment", xmlElement6.GetAttribute("EdgeDetectTimeAttr"));
				Increment("value_rewrite", 1);
			}
		}
		if (targetVersion < 1400)
		{
			foreach (ValueTuple<string, string, string> axisElementTuple in VissimXmlUpgrader.FollowAxisElements)
			{
				foreach (XmlElement xmlElement7 in xmlDocument.GetElementsByTagName(axisElementTuple.Item1).OfType<XmlElement>().ToList<XmlElement>())
				{
					List<XmlElement> list3 = xmlElement7.ChildNodes.OfType<XmlElement>().Where((XmlElement n) => VissimXmlUpgrader.IsAxisChild(n, axisElementTuple)).ToList<XmlElement>();
					XmlElement parentNode = xmlElement7.ParentNode as XmlElement;
					// Never overwrites: parents that already carry the attribute, or elements with
					// no matching child, are skipped. Only the first match's TargetType is used,
					// and the counter name depends on whether more than one child matched.
					if (parentNode == null || list3.Count == 0 || parentNode.HasAttribute(axisElementTuple.Item3))
					{
						continue;
					}
					parentNode.SetAttribute(axisElementTuple.Item3, list3[0].GetAttribute("TargetType"));
					Increment((list3.Count > 1) ? RuntimeGuard.Lookup(1924197918) : RuntimeGuard.Lookup(1924197941), 1);
				}
			}
		}
		foreach (XmlElement xmlElement9 in xmlDocument.GetElementsByTagName("Continuous_code_area_traffic_signal_control").OfType<XmlElement>().ToList<XmlElement>())
		{
			if (xmlElement9.Name == "And_operator" && targetVersion < 1200)
			{
				foreach (KeyValuePair<string, string> keyValuePair in VissimXmlUpgrader.VisibilityHealsOnRead)
				{
					if (xmlElement9.HasAttribute(keyValuePair.Key))
					{
						xmlElement9.SetAttribute(keyValuePair.Value, xmlElement9.GetAttribute(keyValuePair.Key));
						xmlElement9.RemoveAttribute(keyValuePair.Key);
						Increment("value_rewrite", 1);
					}
				}
			}
			foreach (XmlAttribute xmlAttribute2 in xmlElement9.Attributes.OfType<XmlAttribute>().ToList<XmlAttribute>())
			{
				int num4;
				// The lookup key is the element name plus "." plus the attribute name, matching
				// the keys of ElementAttrIntroducedAt. The attributes are snapshotted first
				// because removal changes the collection.
				if (VissimXmlUpgrader.ElementAttrIntroducedAt.TryGetValue(xmlElement9.Name + "." + xmlAttribute2.Name, out num4) && num4 > targetVersion)
				{
					xmlElement9.RemoveAttribute(xmlAttribute2.Name);
					Increment("value_rewrite", 1);
				}
			}
		}
		foreach (XmlElement xmlElement10 in xmlDocument.GetElementsByTagName("Continuous_code_area_traffic_signal_control").OfType<XmlElement>().Where((XmlElement n) => VissimXmlUpgrader.IsObsoleteElement(n, targetVersion)).ToList<XmlElement>())
		{
			// An earlier removal in this pass may already have detached an element's ancestor, so
			// detached elements are skipped rather than removed twice.
			if (xmlElement10.ParentNode == null)
			{
				continue;
			}
			VissimXmlUpgrader.RemoveSubtree(xmlElement10);
			Increment("dropped_setting", 1);
		}
		using (IEnumerator<XmlElement> enumerator6 = xmlDocument.GetElementsByTagName("Number_of_Elements").OfType<XmlElement>().GetEnumerator())
		{
			while (enumerator6.MoveNext())
			{
				XmlElement xmlElement11 = enumerator6.Current;
				// Collapses Number_of_Elements elements that contain only whitespace into
				// self-closing tags. Elements with real content are untouched.
				if (xmlElement11.HasChildNodes && xmlElement11.ChildNodes.OfType<XmlNode>().All((XmlNode n) => n.NodeType == XmlNodeType.Whitespace))
				{
					while (xmlElement11.HasChildNodes)
					{
						xmlElement11.RemoveChild(xmlElement11.FirstChild);
					}
					xmlElement11.IsEmpty = true;
				}
			}
		}
		// Saves to a sibling ".migrate" file and only then transfers it over netPath, so a failed
		// save leaves the original in place. The finally block deletes the temporary file if it
		// still exists.
		string text2 = netPath + ".migrate";
		try
		{
			using (XmlWriter xmlWriter = XmlWriter.Create(text2, new XmlWriterSettings
			{
				Encoding = new UTF8Encoding(false)
			}))
			{
				xmlDocument.Save(xmlWriter);
			}
			FileOperations.Transfer(text2, netPath, null, false);
		}
		finally
		{
			if (File.Exists(text2))
			{
				File.Delete(text2);
			}
		}
		return (dictionary.Count > 0) ? string.Join("\n", dictionary.OrderBy((KeyValuePair<string, int> kv) => kv.Key).Select((KeyValuePair<string, int> kv) => kv.Key + " \u00d7" + kv.Value)) : "";
	}

	/// <summary>
	/// The lanes container holds one lane element per lane, as the network writer lays it out.
	/// </summary>
	private static bool IsEntryElement(XmlElement e)
	{
		return e.Name == RuntimeGuard.Lookup(1924531688);
	}

	private static bool IsValueContainer(XmlElement e)
	{
		return e.Name == RuntimeGuard.Lookup(1924532508);
	}

	private static bool IsValueEntry(XmlElement e)
	{
		return e.Name == RuntimeGuard.Lookup(1924531688);
	}

	/// <summary>
	/// A lane carries values when it holds a start or an end transition item, the two children the
	/// network writer gives a connector lane. Lanes of a plain link hold neither, so their node adds
	/// nothing to the renumbering.
	/// </summary>
	private static bool HasEntryValues(XmlElement e)
	{
		return e[RuntimeGuard.Lookup(1924465968)]?[RuntimeGuard.Lookup(1924465952)] != null || e[RuntimeGuard.Lookup(1924466036)]?[RuntimeGuard.Lookup(1924465952)] != null;
	}

	/// <summary>
	/// A lane with both its start and its end transition, the lanes the renumbering keeps; their
	/// reference is the one tried first.
	/// </summary>
	private static bool IsPreferredEntry(XmlElement e)
	{
		return e[RuntimeGuard.Lookup(1924465968)]?[RuntimeGuard.Lookup(1924465952)] != null && e[RuntimeGuard.Lookup(1924466036)]?[RuntimeGuard.Lookup(1924465952)] != null;
	}

	private static string PrimaryLaneID(XmlElement conn, string part)
	{
		// Reads entries from the first container child. Preferred entries are tried first, and the
		// result falls back to the first entry that yields a non-empty reference. If there is no
		// container or nothing matches, the result is null.
		XmlElement child = conn.ChildNodes.OfType<XmlElement>().FirstOrDefault(VissimXmlUpgrader.IsValueContainer);
		List<XmlElement> entries = (child != null) ? child.ChildNodes.OfType<XmlElement>().Where(VissimXmlUpgrader.IsValueEntry).ToList<XmlElement>() : null;
		if (entries == null)
		{
			entries = new List<XmlElement>();
		}
		string result = entries.Where(VissimXmlUpgrader.IsPreferredEntry).Select((XmlElement e) => VissimXmlUpgrader.ReadAttributeValue(e, part)).FirstOrDefault<string>();
		if (result == null)
		{
			result = entries.Select((XmlElement e) => VissimXmlUpgrader.ReadAttributeValue(e, part)).FirstOrDefault((string value) => !string.IsNullOrEmpty(value));
		}
		return result;
	}

	/// <summary>
	/// Builds a new element under the new name and moves the attributes and child nodes into it, so
	/// the child nodes keep their identity. The element must have a parent for ReplaceChild.
	/// </summary>
	private static void RenameKeepingChildren(XmlElement from, string replaced)
	{
		XmlElement xmlElement = from.OwnerDocument.CreateElement(replaced);
		using (List<XmlAttribute>.Enumerator enumerator = from.Attributes.OfType<XmlAttribute>().ToList<XmlAttribute>().GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				XmlAttribute att = enumerator.Current;
				xmlElement.Attributes.Append(from.Attributes.Remove(att));
			}
		}
		while (from.HasChildNodes)
		{
			xmlElement.AppendChild(from.FirstChild);
		}
		// Keeps the self-closing form only when the original had it and no children were moved.
		xmlElement.IsEmpty = (from.IsEmpty && !xmlElement.HasChildNodes);
		from.ParentNode.ReplaceChild(xmlElement, from);
	}

	/// <summary>
	/// Also removes a whitespace node directly before the element so no blank indentation line is
	/// left behind. The element must have a parent.
	/// </summary>
	private static void RemoveSubtree(XmlElement el)
	{
		XmlNode parentNode = el.ParentNode;
		XmlWhitespace xmlWhitespace = el.PreviousSibling as XmlWhitespace;
		if (xmlWhitespace != null)
		{
			parentNode.RemoveChild(xmlWhitespace);
		}
		parentNode.RemoveChild(el);
	}

	/// <summary>
	/// Follows el → first child named part → its first Struct_type child → Ref. A missing step or a
	/// blank Ref returns null.
	/// </summary>
	internal static string ReadAttributeValue(XmlElement el, string part)
	{
		XmlElement xmlElement = el.ChildNodes.OfType<XmlElement>().FirstOrDefault((XmlElement e) => e.Name == part);
		XmlElement xmlElement2 = ((xmlElement != null) ? xmlElement.ChildNodes.OfType<XmlElement>().FirstOrDefault((XmlElement e) => e.Name == "Struct_type") : null);
		string attribute = xmlElement2 != null ? xmlElement2.GetAttribute("Ref") : null;
		return string.IsNullOrWhiteSpace(attribute) ? null : attribute;
	}

	/// <summary>
	/// Holds one conversion target: a display Name, the numeric format version, and the text
	/// UpgradeFile writes to tzOffsetStr.
	/// </summary>
	internal sealed class VersionEntry
	{
		private int version;

		private string text;

		public string Name { get; set; }

		public int GetVersion()
		{
			return this.version;
		}

		public void SetVersion(int value)
		{
			this.version = value;
		}

		public string GetText()
		{
			return this.text;
		}

		public void SetText(string value)
		{
			this.text = value;
		}
	}
}
