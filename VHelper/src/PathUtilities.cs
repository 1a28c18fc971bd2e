/*
 * Turns semicolon-separated path strings of link and connector IDs from a VISSIMNetwork into
 * validated chains, cumulative offsets and lane counts, and lays out freeway segments and ramp
 * marks for drawing. Path methods parse the string into long IDs and pass them through
 * SearchRangersByIDs, which gives each entry its start and end offset on its own object. Those
 * lengths are then accumulated into position maps, length arrays or totals. Layout methods assign
 * abutting start and end positions to display copies of freeway segments and spread the ramps
 * inside non-basic segments. The remaining helpers measure ramp labels, classify segments by
 * neighbouring lane counts and shift ramp points by direction, and no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

public static class PathUtilities
{
    // ====================================================================
    // 匝道标签排版相关辅助方法
    // ====================================================================

    /// <summary>
    /// 【换道器 - 预先计算匝道名的最大尺寸】
    /// 用于在主布局循环前确定最大文本尺寸，供边界截断计算使用
    /// </summary>
    public static (double maxTextWidth, double maxTextHeight) CalcMaxRampTextSize(
        VHelper.VISSIMNetwork network,
        int numSegments,
        Typeface rampTypeface,
        double rampFontSize,
        Brush rampTextColor,
        double pixelsPerFoot)
    {
        // Both maxima start at 0, so if no ramp name in the scanned segments contains an
        // underscore the result is (0, 0).
        double maxTextWidth = 0;
        double maxTextHeight = 0;
        // Only the first numSegments entries of network.FreewaySegments are read, so numSegments
        // must not exceed that list's count.
        for (int i = 0; i < numSegments; i++)
        {
            var segment = network.FreewaySegments[i];
            foreach (var rampName in segment.RampNames)
            {
                // Names without an underscore are skipped, and the label is the tail from the last
                // underscore onward, underscore included; for example "R_A_12" gives "_12".
                if (string.IsNullOrEmpty(rampName) || rampName.LastIndexOf("_") < 0) continue;
                string rampNumber = rampName.Substring(rampName.LastIndexOf("_"));
                // pixelsPerFoot is passed as the pixels-per-dip argument of FormattedText, so the
                // measured sizes scale with it.
                var formattedText = new FormattedText(
                    rampNumber,
                    System.Globalization.CultureInfo.InvariantCulture,
                    FlowDirection.LeftToRight,
                    rampTypeface, rampFontSize, rampTextColor,
                    pixelsPerFoot);
                // Width and height are maximised independently, so the returned pair may come from
                // two different labels.
                maxTextWidth = Math.Max(maxTextWidth, formattedText.Width);
                maxTextHeight = Math.Max(maxTextHeight, formattedText.Height);
            }
        }
        return (maxTextWidth, maxTextHeight);
    }

    /// <summary>
    /// 判断segment是否为交织段，或与相邻段车道数相同的分流/合流段
    /// </summary>
    public static bool HasMatchingNeighbourLanes(IList<VHelper.FreewaySegment> segments, int idx)
    {
        var curP = segments[idx];
        bool isWeave = curP.SegmentType == VHelper.FreewaySegmentType.Weave;
        if (isWeave) return true;
        // A diverge counts only when a previous segment exists with the same lane count: 3 lanes
        // followed by a 3-lane diverge gives true, while 3 lanes followed by a 4-lane diverge
        // gives false. The idx > 0 test keeps the lookup in range.
        bool isIso = curP.SegmentType == VHelper.FreewaySegmentType.Diverge && idx > 0 && (segments[idx - 1].NumLanes == curP.NumLanes);
        if (isIso) return true;
        // A merge is checked against the following segment instead, so a merge at the last index
        // returns false, as does every segment type other than weave, diverge and merge.
        return curP.SegmentType == VHelper.FreewaySegmentType.Merge && idx < segments.Count - 1 && (segments[idx + 1].NumLanes == curP.NumLanes);
    }

    /// <summary>
    /// 判断segment车道数是否多于相邻段(交织段视为是)
    /// </summary>
    public static bool HasLaneReduction(IList<VHelper.FreewaySegment> segments, int idx)
    {
        // Any exception, such as an idx outside the list or a missing neighbour, ends in false
        // instead of propagating.
        try
        {
            var curP = segments[idx];
            bool isWeave = curP.SegmentType == VHelper.FreewaySegmentType.Weave;
            if (isWeave) { return true; }

            // Multiple-type segments are never treated as reducing lanes, whatever their
            // neighbours hold.
            bool isMultip = curP.SegmentType == VHelper.FreewaySegmentType.Multiple;
            if (isMultip) return false;

            bool isDir = curP.SegmentType == VHelper.FreewaySegmentType.Diverge;
            if (isDir)
            {
                // A diverge is compared with the next segment when one exists and otherwise with
                // the previous one; for example, a 4-lane diverge followed by 3 lanes gives true.
                // A lone diverge makes segments[idx - 1] throw, and the catch then returns false.
                return idx < segments.Count - 1 ? curP.NumLanes > segments[idx + 1].NumLanes : curP.NumLanes > segments[idx - 1].NumLanes;
            }

            bool isMer = curP.SegmentType == VHelper.FreewaySegmentType.Merge;
            if (isMer)
            {
                // A merge mirrors the diverge case: it compares with the previous segment, and
                // with the next one only when it sits at index 0.
                return idx > 0 ? curP.NumLanes > segments[idx - 1].NumLanes : curP.NumLanes > segments[idx + 1].NumLanes;
            }

            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// 从路径字符串(分号分隔的Link/Connector ID)生成定位路径字符串(分号分隔的Connector ID)
    /// </summary>
    public static string ResolvePathString(VHelper.VISSIMNetwork network, string pathText)
    {
        // Null, empty or whitespace-only input yields an empty string without any message.
        if (string.IsNullOrWhiteSpace(pathText))
        {
            return string.Empty;
        }

        // Empty pieces from doubled or trailing semicolons are dropped, so "10;;20;" reads as two
        // entries.
        var parts = pathText.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
        var resultLinks = new List<long>();

        for (int i = 0; i < parts.Length; i++)
        {
            // The first entry that is not a whole number shows an error box naming it and aborts
            // with an empty string, discarding any connectors already gathered.
            if (!long.TryParse(parts[i], out long id))
            {
                MessageBox.Show("发生错误, 中间线号" + parts[i], VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return string.Empty;
            }
            // A link entry is expanded over its whole length, from 0 to link.Length, into those of
            // its start connectors that the path does not already name, in position order.
            if (network.IsLink(id))
            {
                var link = network.Links[id];
                var expanded = GetFiirstMiddleLastConnectors(network, link, parts, 0, link.Length);
                resultLinks.AddRange(expanded.Select(it => it.ID));
                continue;
            }

            // Connector entries only pass an existence check here, so the result holds just the
            // connectors collected from link entries.
            if (!network.IsConnector(id))
            {
                MessageBox.Show("发生错误, 中间线号" + parts[i], VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return string.Empty;
            }
        }

        // IDs are joined with ";" and no trailing separator; a path with nothing to expand returns
        // an empty string.
        return string.Join(";", resultLinks);
    }

    /// <summary>
    /// 收集Link上位于范围内且不在路径中的驶出Connector，按位置排序
    /// </summary>
    private static List<RoadSegment> GetFiirstMiddleLastConnectors(VHelper.VISSIMNetwork network, Link3 link, string[] links, double rangeBegin, double rangeEnd)
    {
        // Only IDs from GetStartConnectorIds that resolve to network connectors are considered.
        List<RoadSegment> list = new List<RoadSegment>();

        foreach (long linkID in link.GetStartConnectorIds())
        {
            if (!network.IsConnector(linkID)) continue;

            RoadSegment connector = network.Connectors[linkID];
            // The range is inclusive at both ends and has no tolerance, unlike the range test in
            // CollectRampConnectors.
            if (connector.GetPosition() < rangeBegin || connector.GetPosition() > rangeEnd) continue;
            // Membership is tested by string equality against the raw path entries, so an entry
            // written as "010" does not match ID 10.
            if (links.Contains(linkID.ToString()) || links.Contains(connector.GetSourceId().ToString())) continue;
            list.Add(connector);
        }

        // Sorting by GetPosition orders the connectors along the link.
        return list.OrderBy((RoadSegment it) => it.GetPosition()).ToList();
    }

    /// <summary>
    /// 收集Link上位于范围内且不在路径中的驶出和驶入Connector，按在Link上的位置排序
    /// </summary>
    public static List<RoadSegment> CollectRampConnectors(
        VHelper.VISSIMNetwork network,
        Link3 link,
        string[] links,
        double rangeBegin,
        double rangeEnd,
        SegmentRole commandType,
        VHelper.VHelperFile helperFileMetadata)
    {
        List<RoadSegment> list = new List<RoadSegment>();
        // Both exclusion distances fall back to 4 when helperFileMetadata is null.
        int freewayStartSkipLength = helperFileMetadata?.FreewayPathEndRampExclusionDistance ?? 4;
        int freewayEndSkipLength = helperFileMetadata?.FreewayPathStartRampExclusionDistance ?? 4;
        foreach (long linkID in link.GetStartConnectorIds())
        {
            if (!network.IsConnector(linkID)) continue;

            RoadSegment connector = network.Connectors[linkID];
            // For a single link, or a path of one entry, start connectors closer than
            // freewayStartSkipLength to the link end are dropped. With a link length of 500 and a
            // skip of 4, a connector at 497.5 leaves 2.5 and is skipped, while one at 496 leaves
            // exactly 4 and is kept.
            if ((commandType == SegmentRole.Link || (commandType == SegmentRole.Path && links.Length == 1)) &&
                (link.Length - connector.GetPosition() < freewayStartSkipLength)) continue;

            // The 0.01 margin keeps connectors that sit on a range boundary despite rounding; for
            // example, rangeEnd 120 still accepts a position of 120.005.
            if (connector.GetPosition() < rangeBegin - 0.01 || connector.GetPosition() > rangeEnd + 0.01) continue;
            // Connectors that are already in the path, or whose GetSourceId is in it, are skipped.
            if (links.Contains(linkID.ToString()) || links.Contains(connector.GetSourceId().ToString())) continue;
            list.Add(connector);
        }

        // In the second pass, over end connectors, GetSpeed supplies the value that is compared
        // with the exclusion distance and the range, and that is later used for sorting.
        foreach (long linkID in link.GetEndConnectorIds())
        {
            if (!network.IsConnector(linkID)) continue;

            var connector = network.Connectors[linkID];
            // End connectors whose value is below freewayEndSkipLength are dropped only in Path
            // mode, and the range test that follows has no 0.01 margin.
            if (commandType == SegmentRole.Path && connector.GetSpeed() < freewayEndSkipLength) continue;

            if (connector.GetSpeed() < rangeBegin || connector.GetSpeed() > rangeEnd) continue;
            // For end connectors the path check uses GetLinkId rather than GetSourceId.
            if (links.Contains(linkID.ToString()) || links.Contains(connector.GetLinkId().ToString())) continue;
            list.Add(connector);
        }

        // Start connectors sort by GetPosition and end connectors by GetSpeed, so both kinds
        // interleave on one scale; GetStartConnectorIds is queried again for each sort key.
        return list
            .OrderBy(it => link.GetStartConnectorIds().Contains(it.ID) ? it.GetPosition() : it.GetSpeed())
            .ToList();
    }

    /// <summary>
    /// 获取路径的最大车道数
    /// </summary>
    public static int GetMaxLaneCount(VHelper.VISSIMNetwork network, string? pathText)
    {
        // Null or empty input gives 0, and so does a path whose IDs are all missing from
        // LinkConnectorsDict.
        if (string.IsNullOrEmpty(pathText))
        {
            return 0;
        }

        var parts = pathText.Trim().Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
        int largestLaneNumber = 0;

        for (int i = 0; i < parts.Length; i++) // connector ID
        {
            // Convert.ToInt64 throws a FormatException on a non-numeric entry instead of skipping
            // it.
            long id = Convert.ToInt64(parts[i]);
            // IDs that are absent from the dictionary, or that map to null, are ignored.
            if (!network.LinkConnectorsDict.TryGetValue(id, out var linkconnector) || linkconnector == null) continue;
            if (linkconnector.NumofLanes > largestLaneNumber) largestLaneNumber = linkconnector.NumofLanes;
        }

        return largestLaneNumber;
    }

    /// <summary>
    /// 验证路径有效性(给ACLayoutEditor初始化用)
    /// 输出多个路径合法性
    /// </summary>
    public static (bool, string) ValidatePathString(VHelper.VISSIMNetwork network, string? pathText)
    {
        // Null or empty input is reported as invalid, with an empty string as the offending entry.
        if (string.IsNullOrEmpty(pathText)) return (false, string.Empty);
        var parts = pathText.Trim().Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
        return ValidatePathLinks(network, parts);
    }

    /// <summary>
    /// 验证路径有效性(给ACLayoutEditor初始化用)
    /// 输出多个路径合法性
    /// </summary>
    public static (bool, string) ValidatePathLinks(VHelper.VISSIMNetwork network, string[] paths)
    {
        // Entries must chain so that each connector continues the link before it and each link is
        // reached from the connector before it. The first failing entry is returned with false,
        // and success returns (true, "").
        for (int i = 0; i < paths.Length; i++)
        {
            // 输出当前路径还有前一个路径作为参数
            if (!long.TryParse(paths[i], out long nowPath)) return (false, paths[i]);
            if (!network.IsLink(nowPath) && !network.IsConnector(nowPath))
            {
                return (false, paths[i]);
            }
            if (i == 0) continue;//需要lastPath，所以起点直接跳过就不判断
            // This parse cannot fail, because the previous entry already passed TryParse on the
            // prior iteration.
            long lastPath = Convert.ToInt64(paths[i - 1]);
            // A two-entry path that names the same ID twice is accepted at once, before any
            // adjacency test.
            if (paths.Length == 2 && nowPath == lastPath) return (true, string.Empty);//就两段而且是一个值
            // A link must be preceded by a connector whose GetSourceId is that link; for example,
            // "10;10001;20" needs connector 10001 to report 20 there.
            if (network.IsLink(nowPath))
            {
                if (!network.IsConnector(lastPath) || network.Connectors[lastPath] == null || network.Connectors[lastPath].GetSourceId() != nowPath)
                    return (false, paths[i]);
            }
            // A connector must report the preceding entry through GetLinkId, so in the same
            // example 10001 must report 10. An ID that is both a link and a connector must pass
            // both tests.
            if (network.IsConnector(nowPath) && network.Connectors[nowPath]?.GetLinkId() != lastPath)
            {
                return (false, paths[i]);
            }
        }

        return (true, string.Empty);
    }

    /// <summary>
    /// 判断Link与Connector是否首尾相连
    /// </summary>
    public static bool AreLinkConnectorAdjacent(VHelper.VISSIMNetwork network, long id1, long id2)
    {
        // Argument order matters: a link followed by a connector uses GetLinkId, and a connector
        // followed by a link uses GetSourceId, the same rules as in ValidatePathLinks. Every other
        // pairing returns false.
        if (network.IsLink(id1) && network.IsConnector(id2) && network.Connectors[id2].GetLinkId() == id1) return true;
        if (network.IsConnector(id1) && network.IsLink(id2) && network.Connectors[id1].GetSourceId() == id2) return true;
        return false;
    }

    /// <summary>
    /// 通过List定位，List的第一个位置(原点) + Rangers
    /// </summary>
    /// <param name="network"></param>
    /// <param name="segmentIDs"></param>
    /// <returns></returns>
    private static List<double> GetPositionsForRanges(VHelper.VISSIMNetwork network, List<long> segmentIDs)
    {
        // The list starts with 0 and gains one value per ID, so it holds Count + 1 values: the
        // cumulative start of each entry followed by the total length.
        double currentPositionResult = 0;
        List<double> positions = new() { 0 };
        foreach (var item in SearchRangersByIDs(network, segmentIDs))
        {
            // Every range flagged IsLink adds its length, connectors included. For example, a link
            // range 0–100, a connector of length 20 and a link range 5–50 give [0, 100, 120, 165].
            if (item.IsLink) currentPositionResult += item.GetLength();
            positions.Add(currentPositionResult);
        }
        return positions;
    }

    /// <summary>
    /// 根据Link/Connector的ID列表，计算每段在其所在对象上的起止范围
    /// Link的范围是前一个Connector的终点位置到后一个Connector的起点位置，Connector的范围是其全长
    /// </summary>
    /// <param name="network"></param>
    /// <param name="segmentIDs"></param>
    /// <returns></returns>
    private static List<PathSegment> SearchRangersByIDs(VHelper.VISSIMNetwork network, IList<long> segmentIDs)
    {
        var rangeSegments = new List<PathSegment>(segmentIDs.Count);
        for (int i = 0; i < segmentIDs.Count; i++)
        {
            var segmentID = segmentIDs[i];
            var currentRangeSegment = new PathSegment()
            {
                LinkId = segmentID
            };
            bool isLink = network.IsLink(segmentID);
            if (isLink)
            {
                currentRangeSegment.IsLink = true;
                // A link that is not first starts at the GetSpeed value of the previous entry,
                // which is looked up as a connector; the first link starts at 0. The neighbours of
                // a link therefore have to be in network.Connectors.
                currentRangeSegment.StartOffset = i > 0 ? network.Connectors[segmentIDs[i - 1]].GetSpeed() : 0;
                // A link that is not last ends at the next connector's GetPosition, and otherwise
                // at the link's full Length.
                currentRangeSegment.EndOffset = i < segmentIDs.Count - 1 ?
                    network.Connectors[segmentIDs[i + 1]].GetPosition() : network.Links[segmentID].Length;
            }
            else
            {
                bool isConnector = network.IsConnector(segmentID);
                if (isConnector)
                {
                    // Connectors are flagged IsLink too and span their whole length, so they count
                    // toward path length.
                    currentRangeSegment.IsLink = true;
                    currentRangeSegment.StartOffset = 0;
                    currentRangeSegment.EndOffset = network.Connectors[segmentID].Length;
                }
            }
            // An ID that is neither a link nor a connector still gets an entry, with IsLink false
            // and zero offsets, so indexes stay aligned with segmentIDs.
            rangeSegments.Add(currentRangeSegment);
        }

        return rangeSegments;
    }

    private static List<long> SearchLinksByIDs(string[] ids)
    {
        // long.Parse throws on any non-numeric or empty entry.
        return ids.Select(it => long.Parse(it)).ToList();
    }

    public static Dictionary<long, double> BuildPositionMapFromIds(VHelper.VISSIMNetwork network, List<long> segmentIDs)
    {
        // Duplicate IDs are rejected up front because the map is keyed by ID.
        if (!(segmentIDs.Count == segmentIDs.Distinct().Count()))
        {
            throw new ArgumentException(StringTable.Lookup(114443203), StringTable.Lookup(114443068));
        }

        //遍历所有 Link 和 Connector，生成定位带
        var positionsForRanges = GetPositionsForRanges(network, segmentIDs);
        var positionLinks = new Dictionary<long, double>();
        for (int i = 0; i < segmentIDs.Count; i++)
        {
            long id = segmentIDs[i];

            // Only the first Count positions are used; the trailing total from
            // GetPositionsForRanges is left out.
            positionLinks.Add(id, positionsForRanges[i]);
        }

        return positionLinks;
    }

    /// <summary>
    /// 得到路径上每段的起点位置
    /// </summary>
    public static Dictionary<long, double> GetRangesForRanges(VHelper.VISSIMNetwork network, List<string> segmentIDs)
    {
        // long.Parse throws on any non-numeric entry before BuildPositionMapFromIds runs.
        var _t = segmentIDs.Select(long.Parse).ToList();
        return BuildPositionMapFromIds(network, _t);
    }

    public static string BuildRouteDescription(VHelper.VISSIMNetwork network, string zlist, string text2, int maxLanes)
    {
        int _itemcout = 0;
        string result = string.Empty;
        if (!string.IsNullOrEmpty(zlist))
        {
            // Routes whose ContainsComponentString matches the trimmed path are counted, null
            // routes are skipped, and an empty path leaves the count at 0.
            foreach (RouteChoice item in network.Routes)
            {
                if (item?.ContainsComponentString(zlist.Trim()) ?? false) _itemcout++;
            }
        }
        // Validation runs even for an empty path, which it then reports as invalid.
        var _brr = ValidatePathString(network, zlist);
        var blargestPathValid = _brr.Item1;
        var command = _brr.Item2;

        // The text is text2, then the path (formatted with lanes when maxLanes > 0), then the
        // validity parts. The failing entry is appended only when the path is invalid, and the
        // route count is placed into the last table string.
        result = text2 + (maxLanes > 0 ? TextFormat.FormatWithLanes(zlist, maxLanes) : zlist) + " ==> " +
            (blargestPathValid ? string.Empty : StringTable.Lookup(114443030)) +
            StringTable.Lookup(114443035) +
            (blargestPathValid ? string.Empty : StringTable.Lookup(114443126) + command) +
            string.Format(StringTable.Lookup(114443079), _itemcout);

        return result;
    }

    public static (Dictionary<long, double>, Dictionary<long, double>, double) BuildPathOffsets(VHelper.VISSIMNetwork network, string[] link)
    {
        double linkLength = 0;
        Dictionary<long, double> t1 = new();//Key是ID，值是该段在路径上的累计起点
        Dictionary<long, double> t2 = new();//Key是ID，值是该段在所在对象上的起点

        // Each entry's cumulative start is recorded before its length is added, so t1 holds start
        // positions and linkLength ends as the total. Dictionary.Add throws on a repeated ID.
        foreach (var item in SearchRangersByIDs(network, SearchLinksByIDs(link)))
        {
            t1.Add(item.LinkId, linkLength);
            // Entries that are neither link nor connector appear in t1 at the current total, but
            // they add no length and get no t2 entry.
            if (item.IsLink)
            {
                linkLength += item.GetLength();
                t2.Add(item.LinkId, item.StartOffset);
            }
        }
        return (t1, t2, linkLength);
    }

    public static (double[], List<double>, List<double>) BuildPathLengths(VHelper.VISSIMNetwork network, string[] link)
    {
        // Only entries flagged IsLink are kept, so all three outputs are indexed by those entries
        // alone.
        var ranges = SearchRangersByIDs(network, SearchLinksByIDs(link)).Where(it => it.IsLink).ToList();
        double[] array = new double[ranges.Count];
        List<double> list = new(ranges.Count);
        List<double> list2 = new(ranges.Count);
        for (int i = 0; i < ranges.Count; i++)
        {
            // array[i] is a running sum that includes entry i, giving each entry's cumulative end;
            // for example, lengths 100, 20 and 45 give 100, 120 and 165.
            array[i] = ((i > 0) ? array[i - 1] : 0.0) + ranges[i].GetLength();
            // list receives each entry's end offset and list2 its start offset, both measured on
            // the entry's own link or connector.
            list.Add(ranges[i].EndOffset);
            list2.Add(ranges[i].StartOffset);
        }
        return (array, list, list2);
    }

    /// <summary>
    /// 得到路径上各段的累计位置
    /// </summary>
    public static List<double> GetCumulativeLengths(VHelper.VISSIMNetwork network, string[] link)
    {
        // No trimming or empty-entry removal happens here, so every element must parse.
        List<long> links = link.Select(long.Parse).ToList();
        return GetPositionsForRanges(network, links);
    }

    /// <summary>
    /// 给出路相连的Link和Connector编号字符串名字，长度
    /// </summary>
    public static double GetTotalLength(VHelper.VISSIMNetwork network, string linkList)
    {
        if (string.IsNullOrWhiteSpace(linkList))
        {
            return 0;
        }

        var parts = linkList.Trim().Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
        var positionsForRanges = GetCumulativeLengths(network, parts);
        // The last cumulative value is the total path length; the list always holds at least the
        // leading 0, so the 0 fallback is never taken.
        return positionsForRanges.Count > 0 ? positionsForRanges[positionsForRanges.Count - 1] : 0;
    }

    /// <summary>
    /// 按方向和车道数偏移匝道点
    /// </summary>
    public static Point OffsetRampPoint(Point point, VHelper.RampType rampType, int laneCount, string direction, double laneWidth)
    {
        // The shift scales with lane count; for example, 3 lanes of width 3.5 move the point by
        // 10.5.
        double offset = laneCount * laneWidth;
        // Each of the three looked-up direction strings, and the fallback for any other value,
        // picks an axis and a sign. Left-side ramp types always move opposite to the others.
        if (direction == StringTable.Lookup(114319184))
        {
            // The first two directions shift through the third OffsetPoint argument, while the
            // last direction and the fallback shift through the second.
            return RampClassifier.IsLeftSide(rampType) ? GeometryHelper.OffsetPoint(point, 0, -offset) : GeometryHelper.OffsetPoint(point, 0, offset);
        }
        if (direction == StringTable.Lookup(114315396))
        {
            return RampClassifier.IsLeftSide(rampType) ? GeometryHelper.OffsetPoint(point, 0, offset) : GeometryHelper.OffsetPoint(point, 0, -offset);
        }
        if (direction == StringTable.Lookup(114315403))
        {
            return RampClassifier.IsLeftSide(rampType) ? GeometryHelper.OffsetPoint(point, offset, 0) : GeometryHelper.OffsetPoint(point, -offset, 0);
        }
        return RampClassifier.IsLeftSide(rampType) ? GeometryHelper.OffsetPoint(point, -offset, 0) : GeometryHelper.OffsetPoint(point, offset, 0);
    }

    /// <summary>
    /// 按方向将匝道点沿道路偏移指定距离
    /// </summary>
    public static Point OffsetPointAlongRamp(Point point, VHelper.RampType rampType, string direction, double distance)
    {
        // For each direction this shifts through the OffsetPoint argument that OffsetRampPoint
        // leaves at 0, and on-ramps move opposite to other ramp types by distance.
        if (direction == StringTable.Lookup(114319184))
        {
            return RampClassifier.IsOnRamp(rampType) ? GeometryHelper.OffsetPoint(point, -distance, 0) : GeometryHelper.OffsetPoint(point, distance, 0);
        }
        if (direction == StringTable.Lookup(114315396))
        {
            return RampClassifier.IsOnRamp(rampType) ? GeometryHelper.OffsetPoint(point, distance, 0) : GeometryHelper.OffsetPoint(point, -distance, 0);
        }
        if (direction == StringTable.Lookup(114315403))
        {
            return RampClassifier.IsOnRamp(rampType) ? GeometryHelper.OffsetPoint(point, 0, -distance) : GeometryHelper.OffsetPoint(point, 0, distance);
        }
        return RampClassifier.IsOnRamp(rampType) ? GeometryHelper.OffsetPoint(point, 0, distance) : GeometryHelper.OffsetPoint(point, 0, -distance);
    }

    /// <summary>
    /// 均匀分配交织与分合流分段的长度
    /// </summary>
    /// <param name="segments">原始分段列表</param>
    /// <param name="maxLaneChangeDistance">所有的分合流分段的最大变道距离</param>
    /// <param name="oneRampScale">多匝道段中每增加一个匝道的附加长度</param>
    /// <param name="multiRampExtra">多匝道段两端的额外长度，也是首末匝道距段端点的距离</param>
    /// <returns>新的分段列表</returns>
    public static List<VHelper.FreewaySegment> LayoutSegmentWrappers(
        IList<VHelper.FreewaySegment> segments,
        double maxLaneChangeDistance,
        double oneRampScale,
        double multiRampExtra)
    {
        // A null list, a non-positive maxLaneChangeDistance or oneRampScale, and a negative
        // multiRampExtra are all rejected before any work is done.
        if (segments == null)
            throw new ArgumentNullException(nameof(segments));
        if (maxLaneChangeDistance <= 0)
            throw new ArgumentOutOfRangeException(nameof(maxLaneChangeDistance));
        if (oneRampScale <= 0)
            throw new ArgumentOutOfRangeException(nameof(oneRampScale));
        if (multiRampExtra < 0)
            throw new ArgumentOutOfRangeException(nameof(multiRampExtra));

        // Positions are written only to the objects returned by CreateDisplayCopy, and the output
        // keeps the input's order and count.
        var newSegments = new List<VHelper.FreewaySegment>(segments.Count);
        foreach (var oldSegment in segments)
        {
            if (oldSegment == null)
                throw new ArgumentException("segments contains null", nameof(segments));
            newSegments.Add(oldSegment.CreateDisplayCopy());
        }

        // currentPos starts at 0 and is carried forward, so the output segments abut with no gaps.
        double currentPos = 0;
        int i = 0;
        while (i < newSegments.Count)
        {
            var curr = newSegments[i];
            // A run of consecutive Basic segments with equal NumLanes and LinkBehaviorTypeID is
            // laid out as one group.
            if (curr.SegmentType == VHelper.FreewaySegmentType.Basic)
            {
                int mergeStart = i;
                int lanes = curr.NumLanes;
                int behavior = curr.LinkBehaviorTypeID;

                i++;
                while (i < newSegments.Count)
                {
                    var nextSeg = newSegments[i];
                    if (nextSeg.SegmentType == VHelper.FreewaySegmentType.Basic
                        && nextSeg.NumLanes == lanes
                        && nextSeg.LinkBehaviorTypeID == behavior)
                    {
                        i++;
                    }
                    else break;
                }

                int groupCount = i - mergeStart;
                // The group shares one maxLaneChangeDistance in equal parts: with 300, three
                // matching basic segments get 100 each and a lone one gets all 300. groupCount is
                // at least 1 because i has moved past mergeStart.
                double eachLength = maxLaneChangeDistance / groupCount;

                for (int k = mergeStart; k < i; k++)
                {
                    var seg2 = newSegments[k];
                    seg2.StartPosition = currentPos;
                    seg2.EndPosition = currentPos + eachLength;
                    currentPos = seg2.EndPosition;
                }
            }
            else
            {
                // Each non-basic segment gets its own length from its ramp count, and its ramps
                // are then respaced.
                int rampCount = curr.RampPositions.Count;
                double desiredLength = CalculateNewLength(rampCount, maxLaneChangeDistance, oneRampScale, multiRampExtra);

                curr.StartPosition = currentPos;
                curr.EndPosition = currentPos + desiredLength;

                // multiRampExtra is passed as the inset, so the first and last ramps sit that far
                // inside the segment ends.
                UpdateRampPositions(curr, multiRampExtra);

                currentPos = curr.EndPosition;
                i++;
            }
        }

        return newSegments;
    }

    /// <summary>
    /// 计算新的段长度
    /// </summary>
    private static double CalculateNewLength(int rampCount, double maxLaneChangeDistance,
        double oneRampScale, double multiRampExtra)
    {
        // With zero or one ramp the base distance is used unchanged.
        if (rampCount <= 1)
        {
            return maxLaneChangeDistance;
        }

        // For example, 3 ramps with multiRampExtra 50 and oneRampScale 100 give 2·50 + 2·100 =
        // 300. The result is then 300 when maxLaneChangeDistance is 250, and 400 when it is 400.
        double localLength = 2 * multiRampExtra + (rampCount - 1) * oneRampScale;
        return Math.Max(maxLaneChangeDistance, localLength);
    }

    /// <summary>
    /// 更新匝道位置
    /// </summary>
    private static void UpdateRampPositions(VHelper.FreewaySegment segment, double oneRampScale)
    {
        int rampCount = segment.RampPositions.Count;
        // Segments without ramps keep the positions they were given.
        if (rampCount == 0) return;

        double segLength = segment.EndPosition - segment.StartPosition;

        if (rampCount == 1)
        {
            double posScale = GetRampPositionScale(segment.SegmentType);
            // A single ramp goes to a fixed fraction of the segment: a quarter of the way in for
            // Merge, three quarters for Diverge and halfway otherwise; a merge spanning 0–200 puts
            // it at 50.
            segment.RampPositions[0] = segment.StartPosition + segLength * posScale;
        }
        else
        {
            // Indices are ordered by current ramp position, with ties broken by index, so the
            // ramps keep their relative order after respacing.
            var sortedIndices = Enumerable.Range(0, rampCount)
                .OrderBy(i => segment.RampPositions[i])
                .ThenBy(i => i)
                .ToList();

            double startPos = segment.StartPosition + oneRampScale;
            double endPos = segment.EndPosition - oneRampScale;
            // Ramps are spaced evenly between the two insets; for example, a segment 0–300 with
            // inset 50 and three ramps gives 50, 150 and 250. When called from
            // LayoutSegmentWrappers, the segment length guarantees a step of at least that
            // method's oneRampScale argument.
            double step = (endPos - startPos) / (rampCount - 1);

            for (int order = 0; order < rampCount; order++)
            {
                int idx = sortedIndices[order];
                segment.RampPositions[idx] = startPos + order * step;
            }
        }
    }

    /// <summary>
    /// 获取匝道位置比例
    /// </summary>
    private static double GetRampPositionScale(VHelper.FreewaySegmentType segmentType)
    {
        return segmentType switch
        {
            VHelper.FreewaySegmentType.Merge => 0.25,
            VHelper.FreewaySegmentType.Diverge => 0.75,
            _ => 0.5
        };
    }

    /// <summary>
    /// 将 LaneSegment2 列表同样均匀分配 VHelper.FreewaySegment 的长度
    /// </summary>
    public static List<LaneSegment2> LayoutSegmentWrappers(
        IList<LaneSegment2> snaps,
        double maxLaneChangeDistance,
        double oneRampScale,
        double multiRampExtra)
    {
        // The list must not be null, and each snap must exist and have a non-null segment.
        if (snaps == null)
            throw new ArgumentNullException(nameof(snaps));

        var segments = new List<VHelper.FreewaySegment>(snaps.Count);
        foreach (var snap in snaps)
        {
            if (snap == null || snap.GetSegment() == null)
                throw new ArgumentException("snaps contains null or snap.segment is null", nameof(snaps));
            segments.Add(snap.GetSegment());
        }

        // Layout runs on the extracted segments, so adjustedSegments lines up with snaps by index.
        var adjustedSegments = LayoutSegmentWrappers(segments, maxLaneChangeDistance, oneRampScale, multiRampExtra);

        var newSnaps = new List<LaneSegment2>(snaps.Count);
        for (int i = 0; i < snaps.Count; i++)
        {
            // Each result wraps an adjusted segment and receives the lanes of the snap at the same
            // index.
            var newSnap = new LaneSegment2(adjustedSegments[i]);
            newSnap.GetLanes().AddRange(snaps[i].GetLanes());
            newSnaps.Add(newSnap);
        }
        return newSnaps;
    }

    /// <summary>
    /// Describes one path entry's span on its own link or connector; SearchRangersByIDs sets IsLink
    /// for connectors as well as links.
    /// </summary>
    private struct PathSegment
    {
        // Link或Connector的ID
        internal long LinkId;

        // 是否为有效的Link或Connector
        internal bool IsLink;

        // 段在所在Link/Connector上的起点位置
        internal double StartOffset;

        // 段在所在Link/Connector上的终点位置
        internal double EndOffset;

        /// <summary>
        /// For example, offsets 5 and 50 give a length of 45.
        /// </summary>
        internal double GetLength()
        {
            return EndOffset - StartOffset;
        }
    }
}
