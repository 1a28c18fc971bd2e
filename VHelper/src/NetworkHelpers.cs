/*
 * Validates and walks link/connector paths of a VISSIM network, measures them, and lays out
 * freeway segments and their ramps for drawing. Path strings are split and parsed by IdParser.
 * CheckLinkAndConnectorExist then checks that each id exists and that each item joins the previous
 * one, and ValidateRouteIds, FindFirstUnknownId and BuildRouteSummary build on that check.
 * NormalizeLinkPath and CollectPathConnectors gather the connectors on a link that lie in a
 * distance window and are not already on the path. LayoutFreewaySegments copies segments, gives
 * them cumulative start and end positions and spaces their ramps; the SegmentLaneSet overload
 * wraps it. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using VHelper;
using Views;

/// <summary>
/// Provides static methods for freeway segmentation calculations and network-related operations.
/// </summary>
/// <remarks>
/// These methods are designed to be stateless.
/// </remarks>
public static class NetworkHelpers
{
    /// <summary>
    /// Calculates the maximum width and height of ramp distance text across the specified range of freeway segments.
    /// </summary>
    /// <remarks>This method iterates through each freeway segment and its associated ramps to
    /// determine the bounding box required to display all ramp distance labels.</remarks>
    /// <param name="vissimNetwork">The VISSIM network containing the freeway segments to analyze.</param>
    /// <param name="segmentCount">The number of freeway segments to evaluate, starting from the beginning of the collection.</param>
    /// <param name="typeface">The typeface used to measure the dimensions of the ramp distance text.</param>
    /// <param name="fontSize">The font size, in pixels, used when measuring text dimensions.</param>
    /// <param name="textBrush">The brush used to determine text color for measurement. Does not affect the returned dimensions.</param>
    /// <param name="pixelsPerDip">The number of pixels per device-independent unit, used to adjust text measurement for display scaling.</param>
    /// <returns>A tuple containing the maximum width and height, in pixels, required to display the ramp distance text for the
    /// specified segments.</returns>
    public static (double width, double height) GetMaxRampDistanceTextSize(VISSIMNetwork vissimNetwork, int segmentCount, System.Windows.Media.Typeface typeface,
        double fontSize, System.Windows.Media.Brush textBrush, double pixelsPerDip)
    {
        // Both maxima start at 0, so the result is (0, 0) when no ramp distance contains a slash.
        double maxWidth = 0, maxHeight = 0;

        // Only the first segmentCount segments of the network are measured, starting at index 0.
        for (int s = 0; s < segmentCount; ++s)
        {
            FreewaySegment segment = vissimNetwork.FreewaySegments[s];
            var distances = from ramp in segment.Ramps
                            select ramp.Name;
            foreach (string distance in distances)
            {
                // A distance is measured only when it is non-empty and holds at least one '/';
                // LastIndexOf returns -1 when there is none.
                bool hasDistance = !string.IsNullOrEmpty(distance) && !(distance.LastIndexOf(@"/") < 0);
                if (hasDistance)
                {
                    // The substring starts at the last slash and keeps it, so "120/350" is
                    // measured as "/350".
                    string content = distance.Substring(distance.LastIndexOf(@"/"));
                    // The text is measured with invariant culture, left to right; the brush plays
                    // no part in the size.
                    var formattedText = new System.Windows.Media.FormattedText(content,
                        System.Globalization.CultureInfo.InvariantCulture, System.Windows.FlowDirection.LeftToRight,
                        typeface, fontSize, textBrush, pixelsPerDip);
                    // Width and height are maximised separately, so the returned pair may come
                    // from two different labels.
                    maxWidth = Math.Max(maxWidth, formattedText.Width);
                    maxHeight = Math.Max(maxHeight, formattedText.Height);
                }
            }
        }
        return (maxWidth, maxHeight);
    }

    /// <summary>
    /// Determines whether the segment at the specified index is a weaving section, or a diverge or merge section
    /// whose adjacent segment has the same lane count.
    /// </summary>
    /// <param name="segments">The list of freeway segments to evaluate.</param>
    /// <param name="segmentIndex">The index of the segment to check.</param>
    /// <returns>true if the segment is a weaving section, or a diverge or merge section with the same lane count as its
    /// adjacent segment; otherwise, false.</returns>
    public static bool HasMatchingLaneNeighbor(IList<FreewaySegment> segments, int segmentIndex)
    {
        // Diverge looks back to the previous segment and Merge looks ahead to the next; a Diverge
        // at index 0 or a Merge at the last index has no neighbour and yields false. Example:
        // lanes [3, 3] with a Diverge at index 1 gives true.
        var segment = segments[segmentIndex];
        if (segment.SegmentType == FreewaySegmentType.Weave)
            return true;
        if (segment.SegmentType == FreewaySegmentType.Diverge)
            return segmentIndex > 0 && segments[segmentIndex - 1].NumLanes == segment.NumLanes;
        if (segment.SegmentType == FreewaySegmentType.Merge)
            return segmentIndex < segments.Count - 1 && segments[segmentIndex + 1].NumLanes == segment.NumLanes;
        // Basic, Multiple and every other type give false.
        return false;
    }

    /// <summary>
    /// Determines whether the specified freeway segment represents a beneficial lane change scenario, such as a
    /// weave, diverge, or merge with an adjacent lane change.
    /// </summary>
    /// <param name="segments">The list of freeway segments to evaluate.</param>
    /// <param name="segmentIndex">The index of the segment within the list to check for beneficial lane changes.</param>
    /// <returns>true if the segment is a weave, or a diverge or merge segment that has more lanes than
    /// an adjacent segment; otherwise, false.</returns>
    public static bool HasLaneDrop(IList<FreewaySegment> segments, int segmentIndex)
    {
        // An out-of-range segmentIndex throws inside this try and ends as a logged warning and
        // false.
        try
        {
            var segment = segments[segmentIndex];
            if (segment.SegmentType == FreewaySegmentType.Weave)
                return true;
            // Multiple is rejected before the count check, so it is false even in a one-segment
            // list.
            if (segment.SegmentType == FreewaySegmentType.Multiple)
                return false;
            // A single segment has no neighbour, so everything except Weave returns false here.
            if (segments.Count < 2)
                return false;
            // Diverge compares with the next segment when there is one, else with the previous
            // one. Example: lanes [4, 3] with a Diverge at index 0 gives 4 > 3, true.
            if (segment.SegmentType == FreewaySegmentType.Diverge)
                return segmentIndex < segments.Count - 1 ? segment.NumLanes > segments[segmentIndex + 1].NumLanes : segment.NumLanes > segments[segmentIndex - 1].NumLanes;
            // Merge compares with the previous segment when there is one, else with the next.
            // Example: lanes [2, 3] with a Merge at index 0 gives 2 > 3, false.
            if (segment.SegmentType == FreewaySegmentType.Merge)
                return segmentIndex > 0 ? segment.NumLanes > segments[segmentIndex - 1].NumLanes : segment.NumLanes > segments[segmentIndex + 1].NumLanes;
        }
        catch (Exception ex)
        {
            // The warning carries segmentIndex; execution then falls through to false.
            AppUtilities.Log.Warn(ex, string.Format(App.StringResourceManager.VB_ERR_SEGMENT_LANE_COMPARE, segmentIndex));
        }

        return false;
    }

    /// <summary>
    /// Converts a list of link and connector numbers into a string joined by semicolons, validating that all
    /// referenced links and connectors exist in the VISSIM network.
    /// </summary>
    /// <param name="network">The VISSIM network containing the links and connectors to reference.</param>
    /// <param name="numbers">A semicolon-separated string of link and/or connector number.</param>
    /// <param name="command">The command whose logger records any semantic issue.</param>
    /// <returns>A semicolon-separated string of the connector numbers found on the listed links;
    /// returns an empty string if an element does not exist.</returns>
    public static string NormalizeLinkPath(VISSIMNetwork network, string numbers, IAnalysisCommand command)
    {
        string result;
        // Null, empty or whitespace input returns an empty string without logging anything.
        if (string.IsNullOrWhiteSpace(numbers))
        {
            result = string.Empty;
        }
        else
        {
            string[] links = IdParser.SplitIds(numbers);
            var intList = new List<long>();
            for (int i = 0; i < links.Length; i++)
            {
                long number = IdParser.ParseId(links[i]);
                // For each link, the connectors that start anywhere along it (0 to Length) are
                // collected; a token that is a connector adds nothing itself.
                if (network.IsLink(number))
                {
                    var connectors = ConvertConnectors(network, network.Links[number], links, 0, network.Links[number].Length);
                    // Only connector numbers go into the result. The links themselves and
                    // connectors already named in the input never appear, so the output lists only
                    // branches off the listed links, in link order.
                    intList.AddRange(connectors.Select<SegmentProfile, long>((c) => { return c.ID; }));
                }
                else if (!network.IsConnector(number))
                {
                    // The first unknown id logs through the resolved command and discards
                    // everything gathered so far by returning an empty string.
                    ServiceLocator.ResolveOrDefault(command).LogError(App.StringResourceManager.VB_MSG_NONEXISTENT_CONNECTOR + links[i], null);
                    return string.Empty;
                }
            }
            // The result is also empty when no listed link has a branching connector.
            result = IdParser.JoinIds(intList);
        }
        return result;
    }

    /// <summary>
    /// Collects connectors starting on link with StartDistance inside [from, to] inclusive,
    /// skipping any whose own number or end link appears in links, and returns them ordered by
    /// EndDistance.
    /// </summary>
    private static List<SegmentProfile> ConvertConnectors(VISSIMNetwork network, LinkGeometry link, string[] links, double from, double to)
    {
        SegmentProfile cnt;
        var connList = new List<SegmentProfile>();

        // Ids that are not connectors in the network are skipped, not reported.
        foreach (var connNo in link.GetStartConnectorIds())
        {
            if (!network.IsConnector(connNo))
            {
                continue;
            }

            cnt = network.Connectors[connNo];

            // The bounds are inclusive and have no tolerance, unlike the 0.01 margin in
            // CollectPathConnectors.
            if (cnt.StartDistance() < from || cnt.StartDistance() > to) // check position in current link
                continue;

            // Tokens are compared as text with the numbers' ToString form, so a match needs the
            // token to be written exactly as the number prints.
            bool hasConnectorNo = links.Contains(connNo.ToString()) || links.Contains(cnt.EndTick().ToString());
            if (hasConnectorNo)
                continue;

            connList.Add(cnt);
        }

        // OrderBy is stable, so connectors with equal EndDistance keep the order
        // GetStartConnectorIds gave.
        return connList.OrderBy(c => c.EndDistance()).ToList();
    }

    /// <summary>
    /// Returns a list of connectors from the specified link that meet the given position and network criteria.
    /// </summary>
    /// <param name="network">The VISSIM network containing the connectors.</param>
    /// <param name="link">The link whose connectors are collected.</param>
    /// <param name="linkRoute">An array of link identifiers representing the route, used to filter connectors.</param>
    /// <param name="from">The starting position along the link to include connectors.</param>
    /// <param name="to">The ending position along the link to include connectors.</param>
    /// <param name="pathType">The role of the path, which decides which ramp exclusion distances apply.</param>
    /// <param name="file">Contains the options used to filter the connectors.</param>
    /// <returns>A list of connectors belonging to the specified link that fall within the given position range and match
    /// network filtering options. The list is empty if no connectors meet the criteria.</returns>
    public static List<SegmentProfile> CollectPathConnectors(VISSIMNetwork network, LinkGeometry link, string[] linkRoute, double from, double to,
        SegmentRole pathType, VHelperFile? file)
    {
        var connectors = new List<SegmentProfile>();
        // Both exclusion distances fall back to 4 when no file is given.
        int startExclude = file?.FreewayPathStartRampExclusionDistance ?? 4;
        int endExclude = file?.FreewayPathEndRampExclusionDistance ?? 4;
        // First pass: connectors that start on this link, placed by their StartDistance and
        // filtered against the link they lead to.
        foreach (var connNo in link.GetStartConnectorIds())
        {
            if (!network.IsConnector(connNo))
            {
                continue;
            }

            SegmentProfile cnt = network.Connectors[connNo];

            // For a lone link, or a path of one element, connectors starting within endExclude of
            // the link end are dropped. Example: Length 500, endExclude 4 and StartDistance 497
            // give 3 < 4, so the connector is skipped.
            if (pathType == SegmentRole.Link || (pathType == SegmentRole.Path && linkRoute.Length == 1))
            {
                if (link.Length - cnt.StartDistance() < endExclude)
                    continue;
            }

            // Start distances up to 0.01 outside [from, to] are still accepted.
            if (cnt.StartDistance() < from - 0.01 || cnt.StartDistance() > to + 0.01) // check position in current link
                continue;

            // A connector is left out when it, or the link it ends on, is already part of the
            // route.
            if (linkRoute.Contains(connNo.ToString()) || linkRoute.Contains(cnt.EndTick().ToString()))
                continue;

            connectors.Add(cnt);
        }

        // Second pass: connectors that end on this link, placed by EndDistance and filtered
        // against the link they start from.
        foreach (var connNo in link.GetEndConnectorIds())
        {
            if (!network.IsConnector(connNo))
            {
                continue;
            }

            SegmentProfile cnt = network.Connectors[connNo];

            // On a path, connectors ending within startExclude of the link start are dropped, e.g.
            // EndDistance 2 < 4.
            if (pathType == SegmentRole.Path && cnt.EndDistance() < startExclude)
                continue;

            // This window has no 0.01 tolerance, unlike the first pass.
            if (cnt.EndDistance() < from || cnt.EndDistance() > to) // check position in current link
                continue;

            if (linkRoute.Contains(connNo.ToString()) || linkRoute.Contains(cnt.StartTick().ToString()))
                continue;

            connectors.Add(cnt);
        }

        // Both passes are merged and sorted by StartDistance, although the second pass was
        // windowed by EndDistance. OrderBy keeps first-pass entries ahead on ties.
        return connectors.OrderBy(c => c.StartDistance()).ToList();
    }

    /// <summary>
    /// Returns the maximum number of lanes among all links and connectors specified by the given semicolon-delimited
    /// string of link and connector numbers.
    /// </summary>
    /// <param name="vissimNetwork">The VISSIM network containing the links and connectors to query.</param>
    /// <param name="linkIntNos">A semicolon-separated string of link number, such as "1001;1002".</param>
    /// <returns>The highest number of lanes found among the specified links and connectors. Returns 0 if the input string is
    /// empty or contains no valid links or connectors.</returns>
    public static int GetMaxLaneCount(VISSIMNetwork vissimNetwork, string linkIntNos)
    {
        // Null or empty input returns 0.
        if (!string.IsNullOrEmpty(linkIntNos))
        {
            string[] links = IdParser.SplitIds(linkIntNos);
            int result = 0;
            for (int i = 0; i < links.Length; ++i)
            {
                var linkNo = IdParser.ParseId(links[i]);
                // Ids that TryGetRoad does not resolve, or that resolve to null, are skipped, so
                // input with no known ids yields 0.
                if(vissimNetwork.TryGetRoad(linkNo, out LinkModel road) && road != null)
                {
                    if (road.NumofLanes > result)
                        result = road.NumofLanes;
                }
            }
            return result;
        }
        return 0;
    }

    /// <summary>
    /// Determines which element in a semicolon-delimited list is not a valid link or connector number in the
    /// specified VISSIM network.
    /// </summary>
    /// <param name="vissimNetwork">The VISSIM network to validate link and connector numbers against.</param>
    /// <param name="numbers">A semicolon-delimited string of link and/or connector numbers to validate.</param>
    /// <returns>A tuple whose first item is true if all numbers are valid, and whose second item is the first invalid
    /// number, or an empty string. An empty input yields false and an empty string.</returns>
    public static (bool empty, string number) ValidateRouteIds(VISSIMNetwork vissimNetwork, string numbers)
    {
        // The first tuple item, named empty, is true only when every id exists and joins its
        // predecessor; empty input counts as invalid with no offending token.
        if (string.IsNullOrEmpty(numbers))
        {
            return (false, string.Empty);
        }

        var values = IdParser.SplitIds(numbers);
        return FindFirstUnknownId(vissimNetwork, values);
    }

    /// <summary>
    /// Determines whether each number in the provided array corresponds to a valid link or connector in the
    /// specified VISSIM network, and returns the first invalid number if any.
    /// </summary>
    /// <param name="vissimNetwork">The VISSIM network object used to verify the existence of links and connectors.</param>
    /// <param name="numbers">An array of link or connector identifiers to check against the network.</param>
    /// <returns>A tuple containing a Boolean value and a string. The Boolean is <see langword="true"/> if all numbers are
    /// valid; otherwise, <see langword="false"/>. The string contains the first invalid number if any are invalid; otherwise,
    /// it is an empty string.</returns>
    public static (bool empty, string number) FindFirstUnknownId(VISSIMNetwork vissimNetwork, string[] numbers)
    {
        // Tokens that do not parse become null, so CheckLinkAndConnectorExist reports them at
        // their own index.
        var ids = new List<long?>(numbers.Length);
        foreach (var number in numbers)
        {
            ids.Add(IdParser.TryParseId(number, out var n) ? n : null);
        }
        var invalidIndex = CheckLinkAndConnectorExist(vissimNetwork, ids);
        // A negative index means every element exists and joins the one before it.
        if (invalidIndex < 0)
            return (true, string.Empty);
        // The original token text is returned, so ["10", "x", "20"] gives (false, "x").
        return (false, numbers[invalidIndex]);
    }

    /// <summary>
    /// Widens the ids to nullable and reduces the index result to a bool: true only when the scan
    /// returns -1.
    /// </summary>
    internal static bool CheckLinkAndConnectorExist(VISSIMNetwork vissimNetwork, IList<long> numbers)
    {
        return CheckLinkAndConnectorExist(vissimNetwork, numbers.Select(n => (long?)n).ToList()) < 0;
    }

    /// <summary>
    /// Returns the index of the first element that is unknown, unparsed, or not joined to its
    /// predecessor, or -1 when the whole path is consistent.
    /// </summary>
    private static int CheckLinkAndConnectorExist(VISSIMNetwork vissimNetwork, IList<long?> numbers)
    {
        for (int i = 0; i < numbers.Count; ++i)
        {
            var number = numbers[i];
            // A null or unknown id fails at once, before any joining check.
            if (!number.HasValue || (!vissimNetwork.IsLink(number.Value) && !vissimNetwork.IsConnector(number.Value)))
                return i;

            if (i > 0)
            {
                long value = number.Value;
                // The previous value is non-null here, because a null at i - 1 would already have
                // returned.
                long previousNumber = numbers[i - 1].Value;
                // A two-entry path that repeats the same element is accepted.
                if (numbers.Count == 2 && value == previousNumber)
                    return -1;
                
                // A link must directly follow a connector whose EndTick is that link; a link after
                // a link fails. Example: "10;10001;20" passes at "20" only when connector 10001
                // ends on link 20.
                if (vissimNetwork.IsLink(value))
                { // link
                    if (!vissimNetwork.IsConnector(previousNumber) ||
                        vissimNetwork.Connectors[previousNumber] is not SegmentProfile cnt ||
                        cnt.EndTick() != value)
                    {
                        return i;
                    }
                }

                // A connector must start on the previous element. An id that is both a link and a
                // connector has to pass both checks.
                if (vissimNetwork.IsConnector(value))
                { // connector
                    if (vissimNetwork.Connectors[value]?.StartTick() != previousNumber)
                    {
                        return i;
                    }
                }
            }
        }

        return -1; // all exist
    }

    /// <summary>
    /// Determines whether a link and a connector in a VISSIM network are directly attached to each other.
    /// </summary>
    /// <remarks>The method checks for direct connections in both directions between the specified
    /// elements.</remarks>
    /// <param name="vissimNetwork">The VISSIM network in which to search for connectivity. Cannot be null.</param>
    /// <param name="fromLinkId">The identifier of the first element.</param>
    /// <param name="toLinkId">The identifier of the second element.</param>
    /// <returns>true if the specified elements are a link and its connector; otherwise, false.</returns>
    public static bool AreLinkConnectorPair(VISSIMNetwork vissimNetwork, long fromLinkId, long toLinkId)
    {
        // A link followed by a connector counts when the connector starts on that link.
        if (vissimNetwork.IsLink(fromLinkId) && vissimNetwork.IsConnector(toLinkId))
        {
            bool isConnector = vissimNetwork.Connectors[toLinkId].StartTick() == fromLinkId;
            if (isConnector)
                return true;
        }

        // A connector followed by a link counts when the connector ends on that link. Order
        // matters, and two links or two connectors always give false.
        if (vissimNetwork.IsConnector(fromLinkId) && vissimNetwork.IsLink(toLinkId))
        {
            bool isConnector = vissimNetwork.Connectors[fromLinkId].EndTick() == toLinkId;
            if (isConnector)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Generates a formatted string that summarizes a semicolon-delimited list of links and connectors,
    /// including whether they exist and how many routes contain them.
    /// </summary>
    /// <param name="vissimNetwork">The VISSIM network object containing links, connectors, routes, and related network data.</param>
    /// <param name="numbers">A semicolon-delimited string of link and/or connector numbers to evaluate.</param>
    /// <param name="nameTag">A label to prepend to the output string for identification purposes.</param>
    /// <param name="pad">The width applied to the numbers in the output string; if less than or equal to 0, the numbers
    /// are written unchanged.</param>
    /// <returns>A formatted string containing the name tag, the numbers, existence information and
    /// related/nested statistics.</returns>
    public static string BuildRouteSummary(VISSIMNetwork vissimNetwork, string numbers, string nameTag, int pad)
    {
        string s = string.Empty;
        int referenceCount = 0;
        // Counts the routes whose ContainsLinkSequence accepts the trimmed string; null routes
        // count as not containing it.
        if (!string.IsNullOrEmpty(numbers))
        {
            var vissimRoutes = vissimNetwork.CombinedRoutingDecisions;
            foreach (var item in vissimRoutes)
            {
                var contained = item?.ContainsLinkSequence(numbers.Trim()) ?? false;
                if (contained)
                    referenceCount++;
            }
        }

        // The deconstruction renames the tuple: valid is its first item, and exist holds the first
        // invalid token.
        var (valid, exist) = ValidateRouteIds(vissimNetwork, numbers);

        // When the path is invalid, both the nonexistent-link and nonexistent-connector messages
        // are appended, with the bad token after the second. Empty input is invalid with an empty
        // token and a reference count of 0. A positive pad shortens the numbers through
        // TokenMatcher.TruncateSegments.
        s = nameTag + (pad <= 0 ? numbers : TokenMatcher.TruncateSegments(numbers, pad)) + App.StringResourceManager.VB_CAPTION_LINK_PLUS + (valid ? string.Empty : App.StringResourceManager.VB_MSG_NONEXISTENT_LINK)
            + App.StringResourceManager.VB_CAPTION_CONNECTOR_PLUS + (valid ? string.Empty : App.StringResourceManager.VB_MSG_NONEXISTENT_CONNECTOR + exist) + string.Format(App.StringResourceManager.VB_CAPTION_RELATED_NESTED, referenceCount);

        return s;
    }

    /// <summary>
    /// Calculates the total length of the path defined by the specified semicolon-delimited string of link and
    /// connector numbers within the given VISSIM network.
    /// </summary>
    /// <param name="vissimNetwork">The VISSIM network containing the links and connectors to be measured.</param>
    /// <param name="numbers">A semicolon-delimited string of link and/or connector numbers, such as "1001;1002".</param>
    /// <returns>The total length of the path represented by the specified link and connector numbers.</returns>
    public static double GetRouteLength(VISSIMNetwork vissimNetwork, string numbers)
    {
        // Parsing and summing are done by PathProfile; no validation happens here.
        return PathProfile.Create(vissimNetwork, numbers).TotalLength();
    }

    internal static Point OffsetPointLateral(Point coordinate, TurnDirection turnDirection, int laneOffset, TravelDirection direction, double laneWidth)
    {
        // Moves the point sideways by laneOffset * laneWidth: to the travel direction's left when
        // IsRight is true, otherwise to its right. Example: laneOffset 2 and laneWidth 3.5 shift
        // it 7 units.
        return coordinate + (SignalStateChecks.IsRight(turnDirection) ? direction.Left : direction.Right) * (laneOffset * laneWidth);
    }

    internal static Point OffsetPointAlongDirection(Point coordinate, TurnDirection turnDirection, TravelDirection direction, double distance)
    {
        // Moves the point backward along the forward vector when IsOff is true, otherwise forward,
        // by distance.
        return SignalStateChecks.IsOff(turnDirection) ? coordinate - direction.GetForward() * distance : coordinate + direction.GetForward() * distance;
    }

    /// <summary>
    /// Distributes the freeway segments along the freeway for display.
    /// </summary>
    /// <remarks>The method does not modify the original segments in the input list. All returned
    /// segments are independent copies.</remarks>
    /// <param name="freewaySegments">The list of freeway segments to be segmented. Each element in the list must be a valid and non-null FreewaySegment instance.</param>
    /// <param name="length">The length given to each group of basic segments and the minimal length of other segments. Must be greater than 0.</param>
    /// <param name="laneWidth">The width of a single lane. Must be greater than 0.</param>
    /// <param name="shoulderWidth">The width of the shoulder. Must be greater than or equal to 0.</param>
    /// <returns>A list of FreewaySegment objects with arranged positions. The list
    /// has the same number of elements as the input list.</returns>
    public static List<FreewaySegment> LayoutFreewaySegments(IList<FreewaySegment> freewaySegments, double length, double laneWidth, double shoulderWidth)
    {
        // Arguments are checked before any copy is made, so a failure leaves no partial result.
        if (freewaySegments == null) throw new ArgumentNullException(nameof(freewaySegments));
        if (length <= 0) throw new ArgumentOutOfRangeException(nameof(length));
        if (laneWidth <= 0) throw new ArgumentOutOfRangeException(nameof(laneWidth));
        if (shoulderWidth < 0) throw new ArgumentOutOfRangeException(nameof(shoulderWidth));

        // Create a copy of the collection to avoid modifying the original data.
        var freewaySegmentsCopy = new List<FreewaySegment>(freewaySegments.Count);
        // A null element throws; positions are written only to the copies from CreateDisplayCopy.
        foreach (var segment in freewaySegments)
        {
            if (segment == null)
                throw new ArgumentException("FreewaySegment is null.", nameof(freewaySegments));
            freewaySegmentsCopy.Add(segment.CreateDisplayCopy());
        }

        // Positions run end to end from 0 through all segments in input order.
        double cumulativeLength = 0.00;
        int i = 0;
        while (i < freewaySegmentsCopy.Count)
        {
            var current = freewaySegmentsCopy[i];

            // A run of consecutive Basic segments with equal NumLanes and LinkBehaviorTypeID
            // shares one block of length.
            if (current.SegmentType == FreewaySegmentType.Basic)
            {
                int firstBasicIndex = i;

                var basicType = current.NumLanes;
                var linkBehaviorType = current.LinkBehaviorTypeID;
                // The inner loop advances i past the run, leaving it on the first segment that
                // does not match.
                for (i += 1; i < freewaySegmentsCopy.Count; ++i)
                {
                    var next = freewaySegmentsCopy[i];
                    if (next.SegmentType != FreewaySegmentType.Basic || next.NumLanes != basicType || next.LinkBehaviorTypeID != linkBehaviorType)
                        break;
                }

                int count = i - firstBasicIndex;
                // Example: length 100 with a run of 4 gives 25 each, at positions 0, 25, 50, 75
                // and 100. The count is at least 1, so the division is defined.
                double eachLength = length / count;
                for (int bi = firstBasicIndex; bi < i; ++bi)
                {
                    var segment = freewaySegmentsCopy[bi];
                    segment.StartPosition = cumulativeLength;
                    segment.EndPosition = cumulativeLength + eachLength;
                    cumulativeLength = segment.EndPosition;
                }
            }
            else
            {
                // Example: 3 ramps, shoulderWidth 10 and laneWidth 3.5 need 20 + 7 = 27, so length
                // 100 keeps 100; with length 20 the segment becomes 27.
                double totalLength = GetMinimalLength(current.Ramps.Count, length, laneWidth, shoulderWidth);
                current.StartPosition = cumulativeLength;
                current.EndPosition = cumulativeLength + totalLength;
                // Ramps are placed only after the start and end positions are set, because
                // UpdateDistances reads them.
                UpdateDistances(current, shoulderWidth);
                cumulativeLength = current.EndPosition;
                ++i;
            }
        }

        // Helper to calculate the minimal length required for a segment with ramps
        static double GetMinimalLength(int rampCount, double length, double laneWidth, double shoulderWidth)
        {
            double minimalLength;
            // With zero or one ramp the segment simply gets length.
            if (rampCount <= 1)
                minimalLength = length;
            else
            {
                // Both shoulders plus one lane width per gap between ramps.
                minimalLength = (2.0 * shoulderWidth) + ((rampCount - 1) * laneWidth);
                minimalLength = Math.Max(length, minimalLength);
            }

            return (minimalLength);
        }

        // Helper to update ramp positions within a freeway segment
        static void UpdateDistances(FreewaySegment segment, double shoulderWidth)
        {
            int rampCount = segment.Ramps.Count;
            // A segment without ramps keeps its position only.
            if (rampCount == 0)
                return;

            double segmentLength = segment.EndPosition - segment.StartPosition;
            if (rampCount == 1)
            {
                // Place the ramp at a position proportional to its type within the segment.
                double offsetRatio = GetOffsetRatio(segment.SegmentType);
                // Example: a Merge spanning 200 to 300 puts its ramp at 200 + 100 * 0.25 = 225.
                segment.Ramps[0].Position = segment.StartPosition + (segmentLength * offsetRatio);
            }
            else
            {
                // Ramps are ranked by their existing Position, so their relative order is kept
                // while they are re-spaced.
                var ramps = segment.Ramps.OrderBy(r => r.Position).ToList();
                double start = segment.StartPosition + shoulderWidth;
                double end = segment.EndPosition - shoulderWidth;
                // rampCount is at least 2 here, so the divisor is never 0. Example: a segment from
                // 0 to 100 with shoulderWidth 10 and 3 ramps gives 10, 50 and 90.
                double increment = (end - start) / (rampCount - 1);
                for (int r = 0; r < rampCount; r++)
                    ramps[r].Position = start + (r * increment);
            }
        }

        // Helper to return offset ratio based on FreewaySegmentType
        static double GetOffsetRatio(FreewaySegmentType type)
        {
            // Merge ramps sit in the first quarter, Diverge ramps in the last quarter, and every
            // other type in the middle.
            return type switch
            {
                FreewaySegmentType.Merge => 0.25,
                FreewaySegmentType.Diverge => 0.75,
                _ => 0.5,
            };
        }

        // The result has the same count and order as the input, which the SegmentLaneSet overload
        // relies on.
        return freewaySegmentsCopy;
    }

    /// <summary>
    /// Creates a new list of segment lane sets by copying the provided ones and associating each copied segment with a new <see cref="SegmentLaneSet"/> instance.
    /// The new segments are arranged by <see cref="LayoutFreewaySegments(IList{FreewaySegment}, double, double, double)"/> with the specified length, laneWidth and shoulderWidth.
    /// </summary>
    /// <remarks>The returned list contains new items that reference copies of the original
    /// segments; changes to the returned list do not affect the input list. Associated lists within each item
    /// are shallow-copied.</remarks>
    /// <param name="segments">The list of segment lane sets to copy. Cannot be null, and each item must contain a valid segment.</param>
    /// <returns>A list of new segment lane sets, each reflecting a copy of the original with its segment replaced by a copy
    /// of the associated segment data.</returns>
    public static List<SegmentLaneSet> LayoutFreewaySegments(IList<SegmentLaneSet> segments, double length, double laneWidth, double shoulderWidth)
    {
        // A null list throws at once; a null item or a null segment throws ArgumentException while
        // the segments are gathered.
        if (segments == null) 
            throw new ArgumentNullException(nameof(segments));

        var freewaySegments = new List<FreewaySegment>(segments.Count);
        foreach (var analysis in segments)
        {
            if (analysis == null || analysis.GetSegment() == null)
                throw new ArgumentException("FreewaySegmentAnalysis.Segment is null.", App.StringResourceManager.VB_TEXT_FREE_SEGMENT);
            freewaySegments.Add(analysis.GetSegment());
        }

        // Arranged positions and distances for new freeway segments.
        var freewaySegmentsCopy = LayoutFreewaySegments(freewaySegments, length, laneWidth, shoulderWidth);

        // Pairs by index, which works because the layout returns one copy per input, in the same
        // order.
        var analysisCopySegments = new List<SegmentLaneSet>(segments.Count);
        for (int i = 0; i < segments.Count; ++i)
        {
            // copy only segment part.
            var replaced = new SegmentLaneSet(freewaySegmentsCopy[i]);
            // The lanes are appended from the original item, so both sets reference the same lane
            // objects.
            replaced.GetLanes().AddRange(segments[i].GetLanes());

            analysisCopySegments.Add(replaced);
        }
        return analysisCopySegments;
    }
}
