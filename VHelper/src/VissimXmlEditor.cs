/*
 * Validates measurement records and applies their three driving-behaviour values to a network XML
 * file by cloning behaviour definitions with adjusted parameters. FindBehaviorError checks a
 * record's ranges and, given a loaded network, confirms that every referenced link resolves to
 * behaviour types whose car-following type is Wiedemann 99. UpdateNetworkFile loads the XML once and,
 * for each record, re-points its links to cloned link behaviour types through
 * CloneLinkBehaviorType. That method clones the referenced driving behaviours through
 * CloneDrivingBehavior, which reuses or creates speed distributions via
 * GetOrCreateSpeedDistribution. All edits happen in memory and are written only after every record
 * succeeds, and each clone and new distribution adds a line to the returned log.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using VHelper;
using VISSIMNetwork = VHelper.VISSIMNetwork;

internal static partial class VissimXmlEditor
{
    /// <summary>
    /// Returns null when the record is usable and otherwise the message for the first failed check.
    /// The checks run in a fixed order: geometry ids, presence of a value, the three ranges, then
    /// the network lookups. A null network skips the lookups, so a range-valid record passes on the
    /// ranges alone.
    /// </summary>
    internal static string FindBehaviorError(VISSIMNetwork network, MeasurementRecord road)
    {
        if (road == null || road.GetIds() == null || road.GetIds().Count == 0)
        {
            return "路段无几何线段，无法校验 DBR 线路行为类型";
        }

        // A record with no primary, secondary or tertiary value has nothing to apply, so it is
        // rejected before the range checks.
        bool hasDbr = road.GetPrimaryValue() != null || road.GetSecondaryValue() != null || road.GetTertiaryValue() != null;
        if (!hasDbr)
        {
            return RuntimeGuard.Lookup(1924553081);
        }

        // The ranges are inclusive and are checked only for values that are present. For example,
        // a primary of 3.5 fails with bounds 1.2 and 3, while a missing primary is skipped.
        double? primaryValue = road.GetPrimaryValue();
        if (primaryValue.HasValue && !(primaryValue.Value >= 1.2 && primaryValue.Value <= 3))
        {
            return FormatRangeError(RuntimeGuard.Lookup(1924552808), primaryValue.Value, 1.2, 3, RuntimeGuard.Lookup(1924532087));
        }

        double? secondaryValue = road.GetSecondaryValue();
        if (secondaryValue.HasValue && !(secondaryValue.Value >= 0.7 && secondaryValue.Value <= 2))
        {
            return FormatRangeError(RuntimeGuard.Lookup(1924553036), secondaryValue.Value, 0.7, 2, RuntimeGuard.Lookup(1924535211));
        }

        double? tertiaryValue = road.GetTertiaryValue();
        if (tertiaryValue.HasValue && !(tertiaryValue.Value >= 0 && tertiaryValue.Value <= 15))
        {
            return FormatRangeError(RuntimeGuard.Lookup(1924553398), tertiaryValue.Value, 0, 15, RuntimeGuard.Lookup(1924532087));
        }

        if (network == null)
        {
            return null;
        }

        // Every geometry id must resolve to a link before any behaviour type is inspected. The
        // unresolved ids are reported together, duplicates included.
        var subRoadIdsWithoutDbr = road.GetIds()
            .Where(subRoadId => !network.TryGetRoad(subRoadId, out LinkModel _))
            .ToList();
        if (subRoadIdsWithoutDbr.Count > 0)
        {
            return "检测到不带DBR的子路段: " + string.Join(",", subRoadIdsWithoutDbr) + "]";
        }

        // Ids are deduplicated so that a link listed twice is checked once. The return value of
        // TryGetRoad is ignored because the check above has already proved that every id resolves.
        foreach (long roadId in road.GetIds().Distinct())
        {
            LinkModel currentRoad;
            network.TryGetRoad(roadId, out currentRoad);

            VehicleTypeMix linkBehaviorType;
            if (!network.LinkBehaviorTypes.TryGetValue(currentRoad.LinkBehaviorTypeID, out linkBehaviorType))
            {
                return RuntimeGuard.Lookup(1924553356) + currentRoad.LinkBehaviorTypeID.ToString() + RuntimeGuard.Lookup(1924530603) + DescribeLink(currentRoad) + RuntimeGuard.Lookup(1924553446);
            }

            // Every driving behaviour the link type uses must exist and use the Wiedemann 99
            // car-following type (as DrivingBehaviorComparer names it), compared
            // case-insensitively. The first mismatch ends validation.
            foreach (int drivingBehaviorTypeId in getRoadBehaviorTypesDrivingBehaviorTypeIds(linkBehaviorType))
            {
                VISSIMDrivingBehavior drivingBehavior;
                if (!network.DrivingBehaviorTypes.TryGetValue(drivingBehaviorTypeId, out drivingBehavior))
                {
                    return RuntimeGuard.Lookup(1924553413) + drivingBehaviorTypeId.ToString() + RuntimeGuard.Lookup(1924553277) + linkBehaviorType.ID.ToString() + RuntimeGuard.Lookup(1924553446);
                }

                if (!string.Equals(drivingBehavior.carFollowModType, RuntimeGuard.Lookup(1924562609), StringComparison.OrdinalIgnoreCase))
                {
                    return DescribeLink(currentRoad)
                        + RuntimeGuard.Lookup(1924553235)
                        + drivingBehavior.ID.ToString()
                        + RuntimeGuard.Lookup(1924536494)
                        + drivingBehavior.Name
                        + RuntimeGuard.Lookup(1924553329)
                        + drivingBehavior.carFollowModType
                        + RuntimeGuard.Lookup(1924553339);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Gathers the driving behaviour ids a link behaviour type refers to: the value from
    /// GetPosition first, then the share values, with duplicates removed. Distinct keeps the first
    /// occurrence, so the GetPosition id is always checked first.
    /// </summary>
    private static IEnumerable<int> getRoadBehaviorTypesDrivingBehaviorTypeIds(VehicleTypeMix linkBehaviorType)
    {
        return new[] { linkBehaviorType.GetPosition() }
            .Concat(linkBehaviorType.GetShares().Values)
            .Distinct();
    }

    /// <summary>
    /// Returns one log line per clone, per new speed distribution and per record. A null or empty
    /// candidate list returns an empty log without opening or writing the file.
    /// </summary>
    internal static List<string> UpdateNetworkFile(string networkPath, IList<MeasurementRecord> candidates)
    {
        var results = new List<string>();
        if (candidates == null || candidates.Count == 0)
        {
            return results;
        }

        // Whitespace is preserved so that the saved file keeps its original layout, and
        // AppendWithIndent relies on these whitespace nodes to indent new elements.
        var document = new XmlDocument { PreserveWhitespace = true };
        document.Load(networkPath);

        var root = document.DocumentElement;
        // Every required section is looked up before any edit, so a missing section throws while
        // the document is still unchanged.
        var linkBehaviorTypesElement = RequireChild(root, "linkBehaviorTypes");
        var drivingBehaviorTypesElement = RequireChild(root, "drivingBehaviorTypes");
        var roadsElement = RequireChild(root, "roads");
        XmlElement linkElementsRoot = root[RuntimeGuard.Lookup(1924532520)];
        // Link elements are indexed by their "no" text. When numbers are duplicated, only the
        // first element is used, and a missing container gives an empty index, so every id below
        // then throws.
        var linkBehaviorTypesByNumericId = (linkElementsRoot?.ChildNodes.OfType<XmlElement>() ?? Enumerable.Empty<XmlElement>())
            .Where(element => element.LocalName == RuntimeGuard.Lookup(1924545839))
            .GroupBy(element => element.GetAttribute("no"))
            .ToDictionary(group => group.Key, group => group.First());

        foreach (var candidate in candidates)
        {
            string vis = DescribeVolumes(candidate);
            // The record label, trimmed, or "DXF" when the label is blank, is joined with the
            // value summary to form the prefix of every cloned name.
            string note = (string.IsNullOrWhiteSpace(candidate.GetLabel()) ? "DXF" : candidate.GetLabel().Trim()) + "," + vis;
            // Both maps are fresh for each candidate. Links that share a base type within one
            // record get one clone, but separate records never share clones.
            var linkMap = new Dictionary<string, string>(StringComparer.Ordinal);
            var roadNoMap = new Dictionary<string, string>(StringComparer.Ordinal);
            var processedRoads = new List<string>();

            // Ids are deduplicated and processed in ascending order, so clone numbers are assigned
            // in a repeatable sequence. An exception here leaves the file on disk untouched
            // because saving happens only after the loop.
            foreach (long roadId in candidate.GetIds().Distinct().OrderBy(id => id))
            {
                string roadIdText = roadId.ToString(CultureInfo.InvariantCulture);
                if (!linkBehaviorTypesByNumericId.TryGetValue(roadIdText, out XmlElement linkBehaviorType))
                {
                    throw new InvalidOperationException("OSM ref 对应的路段不存在: " + roadIdText + "]");
                }

                string baseLinkBehaviorTypeNo = linkBehaviorType.GetAttribute(RuntimeGuard.Lookup(1924549365));
                if (!linkMap.TryGetValue(baseLinkBehaviorTypeNo, out var newLinkBehaviorTypeNo))
                {
                    var baseDrivingBehaviorType = FindChild(linkBehaviorTypesElement, RuntimeGuard.Lookup(1924553520), baseLinkBehaviorTypeNo)
                        ?? throw new InvalidOperationException("驾驶行为类型不存在: " + baseLinkBehaviorTypeNo + "]");
                    newLinkBehaviorTypeNo = CloneLinkBehaviorType(baseDrivingBehaviorType, linkBehaviorTypesElement, drivingBehaviorTypesElement, roadsElement, candidate, note, roadNoMap, results);
                    linkMap.Add(baseLinkBehaviorTypeNo, newLinkBehaviorTypeNo);
                }

                // The link is re-pointed to the clone. An earlier link with the same base number
                // reuses the clone recorded in linkMap.
                linkBehaviorType.SetAttribute(RuntimeGuard.Lookup(1924549365), newLinkBehaviorTypeNo);
                processedRoads.Add(roadIdText);
            }

            results.Add(RuntimeGuard.Lookup(1924553594) + string.Join(",", linkMap.Values) + RuntimeGuard.Lookup(1924536494) + note + RuntimeGuard.Lookup(1924553563) + processedRoads.Count.ToString() + RuntimeGuard.Lookup(1924553551) + string.Join(",", processedRoads) + "]");
        }

        // The document is written to a sibling temporary path first. The original file is
        // overwritten only after that save returns, and the temporary file is then removed.
        string tempNetworkPath = networkPath + ".dbr.tmp";
        NetworkXmlWriter.SaveXmlPreservingHeader(document, networkPath, tempNetworkPath);
        File.Copy(tempNetworkPath, networkPath, true);
        File.Delete(tempNetworkPath);

        return results;
    }

    /// <summary>
    /// Deep-copies a behaviour type, gives it the next free number and a name prefixed with the
    /// note, and returns the new number. The offsets are computed once here and shared by every
    /// driving behaviour clone made from this type.
    /// </summary>
    private static string CloneLinkBehaviorType(
        XmlElement sourceBehaviorType,
        XmlElement linkBehaviorTypesElement,
        XmlElement drivingBehaviorTypesElement,
        XmlElement roadsElement,
        MeasurementRecord candidate,
        string note,
        Dictionary<string, string> roadNoMap,
        List<string> results)
    {
        var newBehaviorType = (XmlElement)sourceBehaviorType.CloneNode(true);
        string newNo = NextNumber(linkBehaviorTypesElement, RuntimeGuard.Lookup(1924553520));
        newBehaviorType.SetAttribute("no", newNo);
        newBehaviorType.SetAttribute("name", note + "@" + sourceBehaviorType.GetAttribute("name").Trim() + "_DBR参数应用");

        var sourceDrivingBehaviorType = FindMesoDrivingBehavior(drivingBehaviorTypesElement, newBehaviorType.GetAttribute("idDrivingBehavior"));
        var dbrValues = new OffsetSet();
        // Each offset is the candidate value minus the source's base value. Lifted nullable
        // arithmetic gives null when the candidate lacks that value. For example, a primary of 2.0
        // against a source dbrStart of 1.5 gives an offset of 0.5, and a missing dbrStart uses the
        // default of 1.5.
        dbrValues.FirstOffset = candidate.GetPrimaryValue() - ReadDouble(sourceDrivingBehaviorType, "dbrStart", 1.5);
        dbrValues.SecondOffset = candidate.GetSecondaryValue() - ReadDesiredSpeed(sourceDrivingBehaviorType, roadsElement, 0.9);
        dbrValues.ThirdOffset = candidate.GetTertiaryValue() - ReadDouble(sourceDrivingBehaviorType, "dbrEnd", 4);

        newBehaviorType.SetAttribute("idDrivingBehavior", CloneDrivingBehavior(newBehaviorType.GetAttribute("idDrivingBehavior"), drivingBehaviorTypesElement, roadsElement, dbrValues, note, roadNoMap, results));
        // Besides the main idDrivingBehavior reference, every effect of type DAVIS_DRIVINGBEHAVIOR
        // is re-pointed to an adjusted clone. Identical references resolve to the same clone
        // through roadNoMap.
        foreach (var effect in newBehaviorType.GetElementsByTagName("effects").OfType<XmlElement>().Where(effect => effect.GetAttribute("type") == "DAVIS_DRIVINGBEHAVIOR").ToList())
        {
            effect.SetAttribute("strDrivingBehaviorType", CloneDrivingBehavior(effect.GetAttribute("strDrivingBehaviorType"), drivingBehaviorTypesElement, roadsElement, dbrValues, note, roadNoMap, results));
        }

        AppendWithIndent(linkBehaviorTypesElement, newBehaviorType);
        results.Add("驾驶行为类型[" + newNo + RuntimeGuard.Lookup(1924553951) + newBehaviorType.GetAttribute("name") + RuntimeGuard.Lookup(1924553926) + sourceBehaviorType.GetAttribute("no") + "]");
        return newNo;
    }

    /// <summary>
    /// Finds the driving behaviour with the given number and requires its car-following attribute
    /// to name Wiedemann 99, ignoring case. A missing or other behaviour throws rather than
    /// returning null.
    /// </summary>
    private static XmlElement FindMesoDrivingBehavior(XmlElement parent, string no)
    {
        XmlElement drivingBehavior = FindChild(parent, "drivingBehaviorType", no)
            ?? throw new InvalidOperationException(RuntimeGuard.Lookup(1924553778) + no + "]");
        if (!string.Equals(drivingBehavior.GetAttribute(RuntimeGuard.Lookup(1924562169)), RuntimeGuard.Lookup(1924562609), StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException(RuntimeGuard.Lookup(1924553413) + no + RuntimeGuard.Lookup(1924553741) + drivingBehavior.GetAttribute(RuntimeGuard.Lookup(1924562169)) + RuntimeGuard.Lookup(1924553339));
        }

        return drivingBehavior;
    }

    /// <summary>
    /// Clones a Wiedemann 99 driving behaviour with the offsets applied and returns the clone's number.
    /// The cache key combines the source number with the offset key, so a repeated pair within one
    /// candidate returns the earlier clone instead of creating a duplicate.
    /// </summary>
    private static string CloneDrivingBehavior(string oldValue, XmlElement drivingBehaviorTypesElement, XmlElement roadsElement, OffsetSet dbrValues, string noteHead, Dictionary<string, string> roadNoMap, List<string> results)
    {
        string mapKey = oldValue + "\t" + dbrValues.GetKey();
        if (roadNoMap.TryGetValue(mapKey, out var mappedNewNo))
        {
            return mappedNewNo;
        }

        var sourceDbr = FindMesoDrivingBehavior(drivingBehaviorTypesElement, oldValue);
        var root = (XmlElement)sourceDbr.CloneNode(true);
        string newNo = NextNumber(drivingBehaviorTypesElement, "drivingBehaviorType");
        root.SetAttribute("no", newNo);
        root.SetAttribute("name", noteHead + "@" + sourceDbr.GetAttribute("name").Trim() + "_DBR参数应用");

        // The source's own values are read once. They serve as fallbacks for nested elements that
        // lack the attribute and as the "before" values in the log.
        double sourceDbrStart = ReadDouble(sourceDbr, "dbrStart", 1.5);
        double sourceDbrEnd = ReadDouble(sourceDbr, "dbrEnd", 4);
        double sourceDbrDv = ReadDesiredSpeed(sourceDbr, roadsElement, 0.9);

        // The clone root and each nested "car" element are shifted by the same offset, each
        // starting from its own value. For example, a car dbrStart of 1.8 with an offset of -0.5
        // becomes 1.3, while 0.3 would clamp to 0. The headway time never drops below 0.1.
        foreach (var node in new[] { root }.Concat(root.GetElementsByTagName("car").OfType<XmlElement>()))
        {
            if (dbrValues.FirstOffset != null)
            {
                node.SetAttribute("dbrStart", FormatNumber(Math.Max(0, ReadDouble(node, "dbrStart", sourceDbrStart) + dbrValues.FirstOffset.Value)));
            }

            if (dbrValues.ThirdOffset != null)
            {
                node.SetAttribute("dbrEnd", FormatNumber(Math.Max(0, ReadDouble(node, "dbrEnd", sourceDbrEnd) + dbrValues.ThirdOffset.Value)));
            }

            if (dbrValues.SecondOffset != null)
            {
                node.SetAttribute(StringTable.Lookup(114314296), GetOrCreateSpeedDistribution(roadsElement, Math.Max(0.1, ReadDesiredSpeed(node, roadsElement, sourceDbrDv) + dbrValues.SecondOffset.Value), results));
            }
        }

        // The cache entry is added only after the clone is appended, so a failure earlier in this
        // method leaves no mapping to a missing element.
        AppendWithIndent(drivingBehaviorTypesElement, root);
        roadNoMap.Add(mapKey, newNo);
        var changeParts = new List<string>();
        if (dbrValues.FirstOffset != null)
        {
            // The "after" values are read back from the clone root only, so nested car elements
            // that end with different values are not shown in the log.
            changeParts.Add(RuntimeGuard.Lookup(1924553814) + FormatNumber(sourceDbrStart) + RuntimeGuard.Lookup(1924552924) + FormatNumber(ReadDouble(root, "dbrStart", sourceDbrStart)) + RuntimeGuard.Lookup(1924553819));
        }
        if (dbrValues.SecondOffset != null)
        {
            changeParts.Add(RuntimeGuard.Lookup(1924553794) + FormatNumber(sourceDbrDv) + RuntimeGuard.Lookup(1924552924) + FormatNumber(ReadDesiredSpeed(root, roadsElement, sourceDbrDv)) + RuntimeGuard.Lookup(1924544811));
        }
        if (dbrValues.ThirdOffset != null)
        {
            changeParts.Add(RuntimeGuard.Lookup(1924554167) + FormatNumber(sourceDbrEnd) + RuntimeGuard.Lookup(1924552924) + FormatNumber(ReadDouble(root, "dbrEnd", sourceDbrEnd)) + RuntimeGuard.Lookup(1924553819));
        }
        results.Add("行为类型[" + newNo + RuntimeGuard.Lookup(1924553951) + root.GetAttribute("name") + RuntimeGuard.Lookup(1924553926) + oldValue + "，变更值=[" + string.Join(",", changeParts) + "]");

        return newNo;
    }

    /// <summary>
    /// Resolves the headway time (cc1) in order: first the dbrTemplate of the distribution named by
    /// the cc1 distribution attribute (the one NetworkLoader.ReadDrivingBehavior reads into
    /// w99cc1Distr), then a direct attribute on the element, then the fallback. An unknown
    /// distribution number falls through to the direct attribute.
    /// </summary>
    private static double ReadDesiredSpeed(XmlElement element, XmlElement speedDistributions, double fallback)
    {
        XmlElement distribution = element.HasAttribute(StringTable.Lookup(114314296))
            ? FindChild(speedDistributions, "dbrMvAcc", element.GetAttribute(StringTable.Lookup(114314296)))
            : null;
        if (distribution == null)
        {
            return element.HasAttribute(RuntimeGuard.Lookup(1924562011)) ? ReadDouble(element, RuntimeGuard.Lookup(1924562011), fallback) : fallback;
        }

        return ReadDouble(distribution, "dbrTemplate", fallback);
    }

    private static string GetOrCreateSpeedDistribution(XmlElement parent, double value, List<string> results)
    {
        var spec = new { dbrTemplate = value };
        // The value is rounded to two decimals so that nearly equal speeds share one distribution.
        // For example, 0.876 becomes 0.88.
        spec = new { dbrTemplate = Math.Round(spec.dbrTemplate, 2) };

        // An existing distribution is reused when its template matches within 1e-6. Elements with
        // no parseable template read as NaN and never match.
        var existingDbr = parent.ChildNodes.OfType<XmlElement>().FirstOrDefault(need => need.LocalName == "dbrMvAcc" && Math.Abs(ReadDouble(need, "dbrTemplate", double.NaN) - spec.dbrTemplate) < 0.000001);
        if (existingDbr != null)
        {
            return existingDbr.GetAttribute("no");
        }

        // The taken numbers include every child element, not only distributions, so a preferred
        // number held by any sibling is avoided.
        var mvAccNos = new HashSet<string>(parent.ChildNodes.OfType<XmlElement>().Select(need => need.GetAttribute("no")));
        // The preferred number is 100 plus ten times the value, so 0.8 gives 108 before
        // formatting. A value that is not a multiple of 0.1, such as 0.85, or a number already
        // taken falls back to NextNumber.
        string mvAccId = (100 + Math.Round(spec.dbrTemplate * 10)).ToString(RuntimeGuard.Lookup(1924554142), CultureInfo.InvariantCulture);
        if (Math.Abs(spec.dbrTemplate * 10 - Math.Round(spec.dbrTemplate * 10)) > 0.000001 || mvAccNos.Contains(mvAccId))
        {
            mvAccId = NextNumber(parent, "dbrMvAcc");
        }

        var newDbr = parent.OwnerDocument.CreateElement("dbrMvAcc");
        newDbr.SetAttribute("dbrTemplate", FormatNumber(spec.dbrTemplate));
        newDbr.SetAttribute("name", FormatNumber(spec.dbrTemplate) + RuntimeGuard.Lookup(1924544811));
        newDbr.SetAttribute("no", mvAccId);
        newDbr.SetAttribute("decelFactor", RuntimeGuard.Lookup(1924554142));
        newDbr.SetAttribute("nonDecel", "N/A");

        AppendWithIndent(parent, newDbr);
        results.Add("新增dbrMvAcc no=" + mvAccId + RuntimeGuard.Lookup(1924553951) + FormatNumber(spec.dbrTemplate) + " decelFactor=0.9900");
        return mvAccId;
    }

    private static XmlElement RequireChild(XmlElement parent, string name)
    {
        // Looks up only a direct child with that name and throws instead of returning null.
        return parent[name] ?? throw new InvalidOperationException("缺少元素: " + name + "]");
    }

    private static XmlElement FindChild(XmlElement parent, string name, string no)
    {
        // Matches direct children by local name and exact "no" text. A null parent returns null
        // instead of throwing.
        return parent == null
            ? null
            : parent.ChildNodes.OfType<XmlElement>().FirstOrDefault(need => need.LocalName == name && need.GetAttribute("no") == no);
    }

    private static string NextNumber(XmlElement parent, string name)
    {
        // Takes the highest integer "no" among same-named children, counting unparseable numbers
        // as 0, and adds one. Numbers 3, 7 and a non-numeric one give 8, an empty parent gives 1,
        // and gaps are never reused.
        int d = parent.ChildNodes.OfType<XmlElement>().Where(need => need.LocalName == name).Select(need => int.TryParse(need.GetAttribute("no"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : 0).DefaultIfEmpty(0).Max();
        return (d + 1).ToString(CultureInfo.InvariantCulture);
    }

    private static void AppendWithIndent(XmlElement parent, XmlElement element)
    {
        // The new element goes after the last element child. The whitespace node before that child
        // is copied so that the new element gets the same indentation, or a newline and a tab when
        // no such node exists.
        XmlElement d = parent.ChildNodes.OfType<XmlElement>().LastOrDefault();
        if (d == null)
        {
            parent.AppendChild(element);
            return;
        }

        var indent = d.PreviousSibling as XmlWhitespace;
        string e = indent != null ? indent.Value : Environment.NewLine + "\t";
        // Both inserts target the position after d, so the whitespace inserted second lands
        // between d and the new element.
        parent.InsertAfter(element, d);
        parent.InsertAfter(parent.OwnerDocument.CreateWhitespace(e), d);
    }

    private static double ReadDouble(XmlElement element, string name, double fallback)
    {
        double e;
        // Parses with the invariant culture so that decimal points read the same on any machine. A
        // missing or unparseable attribute returns the fallback.
        return double.TryParse(element.GetAttribute(name), NumberStyles.Float, CultureInfo.InvariantCulture, out e) ? e : fallback;
    }

    private static string FormatNumber(double a)
    {
        // Rounds to four decimals and drops trailing zeros. For example, 1.23456 becomes "1.2346"
        // and 2.0 becomes "2".
        return Math.Round(a, 4).ToString("0.####", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Joins a labelled entry for each value that is present, in primary, secondary, tertiary
    /// order. A record with no values gives an empty string.
    /// </summary>
    internal static string DescribeVolumes(MeasurementRecord candidate)
    {
        var parts = new List<string>();
        if (candidate.GetPrimaryValue() != null)
        {
            parts.Add(RuntimeGuard.Lookup(1924553814) + FormatNumber(candidate.GetPrimaryValue().Value) + RuntimeGuard.Lookup(1924553819));
        }
        if (candidate.GetSecondaryValue() != null)
        {
            parts.Add(RuntimeGuard.Lookup(1924553794) + FormatNumber(candidate.GetSecondaryValue().Value) + RuntimeGuard.Lookup(1924544811));
        }
        if (candidate.GetTertiaryValue() != null)
        {
            parts.Add(RuntimeGuard.Lookup(1924554167) + FormatNumber(candidate.GetTertiaryValue().Value) + RuntimeGuard.Lookup(1924553819));
        }
        return string.Join(",", parts);
    }

    /// <summary>
    /// Builds the range message from the name, the offending value, its unit and both bounds, each
    /// formatted by FormatNumber.
    /// </summary>
    private static string FormatRangeError(string name, double value, double min, double max, string unit)
    {
        return name + RuntimeGuard.Lookup(1924540373) + FormatNumber(value) + RuntimeGuard.Lookup(1924540373) + unit
            + RuntimeGuard.Lookup(1924554023) + FormatNumber(min) + RuntimeGuard.Lookup(1924554000) + FormatNumber(max)
            + RuntimeGuard.Lookup(1924540373) + unit + "]";
    }

    private static string DescribeLink(LinkModel link)
    {
        // The message prefix depends on whether the link is a SegmentProfile, followed by the
        // link's ID.
        return (link is SegmentProfile ? RuntimeGuard.Lookup(1924553993) : RuntimeGuard.Lookup(1924553989)) + link.ID.ToString();
    }

    private sealed partial class OffsetSet
    {
        /// <summary>
        /// Each offset is added to the matching parameter of the cloned behaviours. A null offset
        /// means the candidate lacked that value, and the matching attribute is left unchanged.
        /// </summary>
        internal double? FirstOffset;
        internal double? SecondOffset;
        internal double? ThirdOffset;

        /// <summary>
        /// The three offsets as invariant text, an absent one as empty, so equal offsets give
        /// equal keys.
        /// </summary>
        internal string GetKey()
        {
            return string.Join("|", new[] { FirstOffset, SecondOffset, ThirdOffset }.Select(offset => offset?.ToString("R", CultureInfo.InvariantCulture) ?? string.Empty));
        }
    }
}
