/*
 * Groups counted turning movements at one junction into approaches and matches them to direction
 * labels from count data, producing a base page plus alternative pages. BuildLinkPages resolves
 * each record's directions, marks primary movements and calls BuildApproaches to merge approaches
 * that point the same way and share downstream links. FindBestAssignment then picks the cheapest
 * label per approach by angle. BuildPage turns one assignment into entries: first movement labels,
 * then counted names, then reserved names, with each step skipping codes already used. Pages whose
 * label sequence repeats an earlier page are dropped, and ApplyCodeOverrides is applied afterwards
 * to a finished page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using VHelper;
using VHelper.Calibration;

internal static partial class LabelPageBuilder
{
    /// <summary>
    /// Used by GetLabels only when the count keys yield no usable token after normalization.
    /// </summary>
    private static readonly string[] DefaultLabels = new[]
    {
        RuntimeGuard.Lookup(1924536657),
        RuntimeGuard.Lookup(1924536643),
        RuntimeGuard.Lookup(1924536664),
        RuntimeGuard.Lookup(1924536650),
    };

    /// <summary>
    /// Finds, for each override, the first entry with the same from and to link and sets its code
    /// trimmed and upper-cased, with null treated as empty so that an empty code clears the entry.
    /// The text differs for a set code and a cleared one. When two overrides share a link pair, the
    /// later one wins. Overrides that hit no entry are returned in input order.
    /// </summary>
    internal static List<CalibrationCodeOverride> ApplyCodeOverrides(
        LabelPage page,
        IEnumerable<CalibrationCodeOverride> overrides)
    {
        var unmatched = new List<CalibrationCodeOverride>();
        foreach (var manualOverride in overrides)
        {
            // Only the first matching entry is changed; any further entries for the same pair keep
            // their codes.
            var target = page.Entries.FirstOrDefault(entry =>
                entry.FromLinkId == manualOverride.FromLink && entry.ToLinkId == manualOverride.ToLink);
            if (target == null)
            {
                unmatched.Add(manualOverride);
                continue;
            }

            target.Code = (manualOverride.Code ?? string.Empty)
                .Trim().ToUpperInvariant();
            target.IsOverridden = true;
            target.Text = target.Code.Length > 0 ? "手动校正" : "手动清除";
        }

        return unmatched;
    }

    /// <summary>
    /// Always returns at least the base page, built with rotation 0 and a null label; BuildPage
    /// adds weak or ambiguous notes only on that page. Rotated pages and pages with one forced
    /// label follow, each added only if its label sequence is new.
    /// </summary>
    internal static List<LabelPage> BuildLinkPages(
        VISSIMNetwork network,
        long nodeId,
        IEnumerable<QueueCounterRecord> records,
        IReadOnlyDictionary<string, int> labelCounts,
        ICollection<string> reservedNames)
    {
        var labels = GetLabels(labelCounts);
        var recordList = records.ToList();
        var movements = new List<Tuple<Movement, bool>>();
        // Records whose directions cannot be resolved are skipped here. They stay in recordList,
        // though, so they still count in the uniqueness test below.
        foreach (var record in recordList)
        {
            Vector startDirection;
            Vector endDirection;
            if (!TryGetRecordDirections(network, record, out startDirection, out endDirection))
                continue;

            // A movement is primary when it starts and ends on the same link, turns at most 45°
            // and is the only same-link record for that link. For example, two records both
            // running from link 7 to link 7 are each non-primary.
            var isPrimary = record.FromLink == record.ToLink
                && Math.Abs(Vector.AngleBetween(startDirection, endDirection)) <= 45d
                && !recordList.Any(other => !ReferenceEquals(other, record)
                    && other.FromLink == other.ToLink
                    && other.FromLink == record.FromLink);
            // Angle is the heading of the start direction in signed degrees from +X. Direction is
            // the end direction, which later decides the turn suffix.
            var movement = new Movement
            {
                FromLinkId = record.FromLink,
                ToLinkId = record.ToLink,
                Direction = endDirection,
                Angle = Vector.AngleBetween(new Vector(1, 0), startDirection),
            };
            Vector nodeStart;
            Vector nodeEnd;
            // Node directions are kept only for primaries; TryMatchLabel uses them as a second
            // matching attempt.
            if (isPrimary && TryGetNodeDirections(
                network,
                nodeId,
                record.FromLink,
                out nodeStart,
                out nodeEnd))
            {
                movement.StartDirection = nodeStart;
                movement.EndDirection = nodeEnd;
            }

            movements.Add(Tuple.Create(movement, isPrimary));
        }

        var approaches = BuildApproaches(network, movements);
        var assignments = FindBestAssignment(approaches, labels, 0d, null);
        var pages = new List<LabelPage>
        {
            BuildPage(nodeId, approaches, assignments, labels, labelCounts, reservedNames, 0d, null),
        };
        // Holds the signature of every page added so far, so a candidate that repeats an earlier
        // labelling is discarded.
        var signatures = new HashSet<string> { GetSignature(assignments) };

        void AddPage(Dictionary<Approach, string> candidate, double rotation, string label)
        {
            if (!signatures.Add(GetSignature(candidate)))
                return;
            pages.Add(BuildPage(nodeId, approaches, candidate, labels, labelCounts, reservedNames, rotation, label));
        }

        // Each rotation is added to every approach heading before costing. A rotation that
        // reproduces an earlier labelling adds no page.
        foreach (var angle in new[] { 90, 180, 270 })
        {
            AddPage(
                FindBestAssignment(approaches, labels, angle, null),
                angle,
                RuntimeGuard.Lookup(1924615715) + angle.ToString() + RuntimeGuard.Lookup(1924615807));
        }

        // For each approach that the base assignment left unlabeled, forces its nearest label by
        // unrotated heading and re-solves the other approaches around it. The page text depends on
        // whether the approach is all-primary.
        foreach (var approach in approaches.Where(item => !assignments.ContainsKey(item)))
        {
            var closest = labels
                .OrderBy(name => GetAngleCost(approach.GetHeadingAngle(), name))
                .First();
            var forced = FindBestAssignment(
                approaches,
                labels,
                0d,
                new Dictionary<Approach, string> { [approach] = closest });
            AddPage(
                forced,
                0d,
                approach.AllPrimary
                    ? RuntimeGuard.Lookup(1924553989) + approach.LinkId.ToString()
                        + RuntimeGuard.Lookup(1924616098) + closest + RuntimeGuard.Lookup(1924616114)
                    : RuntimeGuard.Lookup(1924615783) + approach.LinkId.ToString()
                        + RuntimeGuard.Lookup(1924615770) + closest + RuntimeGuard.Lookup(1924616114));
        }

        return pages;
    }

    /// <summary>
    /// Joins each assigned approach's link id with its label, ordered by link id. Unassigned
    /// approaches add nothing to the signature.
    /// </summary>
    private static string GetSignature(Dictionary<Approach, string> assignments)
    {
        return string.Join(
            RuntimeGuard.Lookup(1924536965),
            assignments.OrderBy(pair => pair.Key.LinkId)
                .Select(pair => pair.Key.LinkId.ToString(CultureInfo.InvariantCulture) + "=" + pair.Value));
    }

    /// <summary>
    /// Assigned approaches produce one RoadLink per movement, named label plus turn suffix.
    /// Unassigned approaches produce pending entries that the counted-name and reserved-name steps
    /// may fill later.
    /// </summary>
    private static LabelPage BuildPage(
        long nodeId,
        List<Approach> approaches,
        Dictionary<Approach, string> assignments,
        List<string> labels,
        IReadOnlyDictionary<string, int> labelCounts,
        ICollection<string> reservedNames,
        double rotation,
        string label)
    {
        var page = new LabelPage { Label = label };
        var links = new List<RoadLink>();
        var pending = new List<Tuple<LabelEntry, Movement>>();
        foreach (var approach in approaches)
        {
            string name;
            if (!assignments.TryGetValue(approach, out name))
            {
                // The fallback uses the rotated heading, unlike the notes below. Primary entries
                // never get a fallback code.
                var fallback = labels
                    .OrderBy(item => GetAngleCost(approach.GetHeadingAngle() + rotation, item))
                    .First();
                foreach (var movement in approach.Candidates)
                {
                    var entry = new LabelEntry
                    {
                        FromLinkId = movement.FromLinkId,
                        ToLinkId = movement.ToLinkId,
                        IsPrimary = approach.AllPrimary,
                        FallbackCode = approach.AllPrimary ? null : fallback,
                    };
                    page.Entries.Add(entry);
                    pending.Add(Tuple.Create(entry, movement));
                }

                continue;
            }

            string note = null;
            // Notes appear only on the base page. A cost above 55° is reported as weak. Otherwise
            // the match is marked ambiguous when the runner-up is under 20° worse; for example,
            // costs of 10° and 25° differ by 15, so a note is added.
            if (label == null)
            {
                var cost = GetAngleCost(approach.GetHeadingAngle(), name);
                if (cost > 55d)
                {
                    note = string.Format(
                        CultureInfo.InvariantCulture,
                        RuntimeGuard.Lookup(1924616163),
                        cost,
                        name);
                }
                else
                {
                    var alternative = labels
                        .Where(item => item != name)
                        .OrderBy(item => GetAngleCost(approach.GetHeadingAngle(), item))
                        .FirstOrDefault();
                    if (alternative != null
                        && GetAngleCost(approach.GetHeadingAngle(), alternative) - cost < 20d)
                        note = RuntimeGuard.Lookup(1924560261) + name
                            + RuntimeGuard.Lookup(1924559995) + alternative;
                }
            }

            foreach (var movement in approach.Candidates)
            {
                // Signed degrees from the approach's mean direction to this movement's end
                // direction.
                var turn = Vector.AngleBetween(approach.Direction, movement.Direction);
                // When a flip is needed, scale becomes 180 and the flip suffix replaces the turn
                // classification.
                var flip = DiagramDrawing.NeedsFlip(null, turn);
                var link = new RoadLink
                {
                    baseId = nodeId,
                    nodeIds = new List<long> { movement.FromLinkId, movement.ToLinkId },
                    minValue = movement.Angle,
                    maxValue = movement.Angle,
                    scale = flip ? 180d : turn,
                    firstPart = note,
                };
                // Uses the same 45° split as TryMatchDirection. Within ±45° takes one suffix;
                // beyond that, positive and negative turns take different suffixes.
                var suffix = flip
                    ? RuntimeGuard.Lookup(1924556248)
                    : Math.Abs(turn) <= 45d
                        ? RuntimeGuard.Lookup(1924560125)
                        : turn > 0d ? RuntimeGuard.Lookup(1924560101) : RuntimeGuard.Lookup(1924537021);
                // Records the turn when its magnitude is within 10° of 45 or 150. For example, −52
                // gives |52 − 45| = 7, so it is annotated.
                if (Math.Abs(Math.Abs(turn) - 45d) < 10d || Math.Abs(Math.Abs(turn) - 150d) < 10d)
                    link.secondPart = string.Format(
                        CultureInfo.InvariantCulture,
                        RuntimeGuard.Lookup(1924560109),
                        turn);
                link.originalText = name + suffix;
                links.Add(link);
            }
        }

        // The label-count function ignores its id and returns the same counts for every link.
        // Movement labels must be set before these links are turned into entries so that their
        // codes reserve names for the later steps.
        ArterialMovementBuilder.AssignMovementLabels(links, id => labelCounts);
        page.Entries.AddRange(links.Select(ToLabelEntry));
        // Counted names go only to primary pending entries and run before reserved names. Reserved
        // names therefore see these codes and skip both the codes and the entries already filled.
        AssignCountedNames(
            page,
            pending.Where(item => item.Item1.IsPrimary).ToList(),
            labelCounts,
            rotation);
        AssignReservedNames(page, pending, reservedNames, rotation);
        return page;
    }

    /// <summary>
    /// Handles each distinct trimmed reserved name in ordinal order, building its code with a fixed
    /// suffix. A code that already appears on the page, compared case-insensitively, is skipped.
    /// Otherwise the code goes to the uncoded pending entry with the lowest match cost; ties keep
    /// the earlier entry, and an entry once coded is no longer eligible.
    /// </summary>
    private static void AssignReservedNames(
        LabelPage page,
        List<Tuple<LabelEntry, Movement>> pending,
        ICollection<string> reservedNames,
        double rotation)
    {
        if (reservedNames == null || reservedNames.Count == 0 || pending.Count == 0)
            return;

        foreach (var reserved in reservedNames
            .Select(name => name.Trim())
            .Distinct()
            .OrderBy(name => name, StringComparer.Ordinal))
        {
            var code = reserved + RuntimeGuard.Lookup(1924601459);
            if (page.Entries.Any(entry => string.Equals(entry.Code, code, StringComparison.OrdinalIgnoreCase)))
                continue;

            Tuple<LabelEntry, Movement> best = null;
            var bestCost = double.MaxValue;
            foreach (var item in pending.Where(item => string.IsNullOrEmpty(item.Item1.Code)))
            {
                double cost;
                if (TryMatchLabel(item.Item2, reserved, rotation, out cost) && cost < bestCost)
                {
                    best = item;
                    bestCost = cost;
                }
            }

            if (best == null)
                continue;

            best.Item1.Code = code;
            best.Item1.Text = best.Item1.IsPrimary
                ? RuntimeGuard.Lookup(1924553989) + best.Item1.FromLinkId.ToString()
                    + RuntimeGuard.Lookup(1924615949) + code + RuntimeGuard.Lookup(1924545334)
                : RuntimeGuard.Lookup(1924616138) + best.Item1.FromLinkId.ToString()
                    + RuntimeGuard.Lookup(1924615953) + code + RuntimeGuard.Lookup(1924545334);
        }
    }

    /// <summary>
    /// Splits the name into a direction prefix and a turn suffix, and rejects the name if either
    /// part is empty or the suffix is the flip suffix. Tries the movement's own heading and end
    /// direction and then, if present, its node directions. Succeeds if either attempt matches,
    /// with cost set to the lower matching cost.
    /// </summary>
    private static bool TryMatchLabel(Movement movement, string name, double rotation, out double cost)
    {
        cost = double.MaxValue;
        var prefix = DiagramDrawing.MatchPrefix(name).ToUpperInvariant();
        var turn = DiagramDrawing.ExtractSuffix(name);
        if (prefix.Length == 0 || turn.Length == 0 || turn == RuntimeGuard.Lookup(1924556248))
            return false;

        // Cost starts at MaxValue and is only lowered by an attempt that matches.
        var matched = TryMatchDirection(movement.Angle, movement.Direction, prefix, turn, rotation, ref cost);
        if (movement.StartDirection.HasValue && movement.EndDirection.HasValue)
            matched |= TryMatchDirection(
                Vector.AngleBetween(new Vector(1, 0), movement.StartDirection.Value),
                movement.EndDirection.Value,
                prefix,
                turn,
                rotation,
                ref cost);
        return matched;
    }

    /// <summary>
    /// Fails when the rotated heading is more than 60° from the prefix direction, or when the turn
    /// from the prefix direction to the rotated end direction falls in a different 45° class than
    /// the suffix. For example, an end direction 80° from the prefix direction gives the positive
    /// suffix.
    /// </summary>
    private static bool TryMatchDirection(
        double heading,
        Vector direction,
        string prefix,
        string turn,
        double rotation,
        ref double bestCost)
    {
        var cost = GetAngleCost(heading + rotation, prefix);
        if (cost > 60d)
            return false;

        // The direction is rotated by the same angle that is added to the heading, so both
        // comparisons use one frame.
        var angle = Vector.AngleBetween(DiagramDrawing.ParseDirection(prefix), Rotate(direction, rotation));
        var actualTurn = Math.Abs(angle) <= 45d
            ? RuntimeGuard.Lookup(1924560125)
            : angle > 0d ? RuntimeGuard.Lookup(1924560101) : RuntimeGuard.Lookup(1924537021);
        if (actualTurn != turn)
            return false;

        bestCost = Math.Min(bestCost, cost);
        return true;
    }

    /// <summary>
    /// Walks up to eight connected elements, subtracting each one's length until the remaining
    /// distance falls inside one, then samples the direction there. For example, a distance of 30
    /// across lengths 20 and 25, walking downstream, samples the second element at 25 − 10 = 15.
    /// The walk stops at a branch, a missing element or a degenerate polyline and then samples the
    /// last element reached.
    /// </summary>
    private static Vector GetDirectionAlongChain(
        VISSIMNetwork network,
        LinkModel link,
        double distance,
        bool downstream)
    {
        var current = link;
        for (var step = 0; step < 8 && distance > 0d; step++)
        {
            long nextId;
            var profile = current as SegmentProfile;
            if (profile != null)
            {
                nextId = downstream ? profile.StartTick() : profile.EndTick();
            }
            else
            {
                var geometry = current as LinkGeometry;
                var ids = geometry == null
                    ? null
                    : downstream ? geometry.GetEndConnectorIds() : geometry.GetStartConnectorIds();
                if (ids == null || ids.Count != 1)
                    break;
                nextId = ids[0];
            }

            LinkModel next;
            if (!network.LinkConnectorsDict.TryGetValue(nextId, out next)
                || next.GetPolyline() == null
                || next.GetPolyline().Count < 2
                || next.Length <= 0d)
                break;

            if (next.Length >= distance)
                return GetDirectionAt(next, downstream ? next.Length - distance : distance);

            distance -= next.Length;
            current = next;
        }

        return GetDirectionAt(current, downstream ? 0d : current.Length);
    }

    private static Vector GetDirectionAt(LinkModel link, double distance)
    {
        // Central difference over ±2 length units, clamped to the link ends.
        var direction = link.GetPointAtDistance(Math.Min(link.Length, distance + 2d))
            - link.GetPointAtDistance(Math.Max(0d, distance - 2d));
        // A degenerate direction is returned as is, because normalizing a zero vector would give
        // NaN.
        if (direction.Length < 1e-9)
            return direction;

        direction.Normalize();
        return RoadGeometry.FlipY(direction);
    }

    /// <summary>
    /// Fills pending entries greedily in list order, so earlier entries get first choice. Each
    /// entry takes the unused counted name with a positive count that TryMatchLabel accepts at the
    /// lowest cost. The used set starts with codes already on the page and ignores case.
    /// </summary>
    private static void AssignCountedNames(
        LabelPage page,
        List<Tuple<LabelEntry, Movement>> pending,
        IReadOnlyDictionary<string, int> labelCounts,
        double rotation)
    {
        if (pending.Count == 0 || labelCounts == null)
            return;

        var used = new HashSet<string>(
            page.Entries
                .Where(entry => !string.IsNullOrEmpty(entry.Code))
                .Select(entry => entry.Code),
            StringComparer.OrdinalIgnoreCase);
        foreach (var item in pending)
        {
            string best = null;
            var bestCost = double.MaxValue;
            foreach (var pair in labelCounts)
            {
                // Names are trimmed before matching and upper-cased only when stored.
                var name = pair.Key.Trim();
                double cost;
                if (pair.Value <= 0
                    || used.Contains(name)
                    || !TryMatchLabel(item.Item2, name, rotation, out cost)
                    || cost >= bestCost)
                    continue;
                best = name;
                bestCost = cost;
            }

            if (best == null)
                continue;

            item.Item1.Code = best.ToUpperInvariant();
            item.Item1.Text = RuntimeGuard.Lookup(1924553989) + item.Item1.FromLinkId.ToString()
                + RuntimeGuard.Lookup(1924615949) + item.Item1.Code + RuntimeGuard.Lookup(1924616006);
            used.Add(best);
        }
    }

    /// <summary>
    /// Standard rotation matrix by the given degrees.
    /// </summary>
    private static Vector Rotate(Vector vector, double degrees)
    {
        var radians = degrees * Math.PI / 180d;
        return new Vector(
            vector.X * Math.Cos(radians) - vector.Y * Math.Sin(radians),
            vector.X * Math.Sin(radians) + vector.Y * Math.Cos(radians));
    }

    /// <summary>
    /// Prefers names with positive counts, then all count keys, then DefaultLabels, each normalized
    /// through NormalizeTokens.
    /// </summary>
    private static List<string> GetLabels(IReadOnlyDictionary<string, int> labelCounts)
    {
        var labels = NormalizeTokens(labelCounts
            .Where(pair => pair.Value > 0)
            .Select(pair => pair.Key));
        if (labels.Count > 0)
            return labels;

        var allLabels = NormalizeTokens(labelCounts.Keys);
        return allLabels.Count > 0 ? allLabels : DefaultLabels.ToList();
    }

    private static List<Approach> BuildApproaches(
        VISSIMNetwork network,
        List<Tuple<Movement, bool>> movements)
    {
        var approaches = new List<Approach>();
        // One approach per from-link; its direction is the circular mean of the movements' start
        // headings.
        foreach (var group in movements.GroupBy(item => item.Item1.FromLinkId))
        {
            var approach = new Approach
            {
                LinkId = group.Key,
                AllPrimary = group.All(item => item.Item2),
            };
            approach.Candidates.AddRange(group.Select(item => item.Item1));
            approach.Direction = GetMeanDirection(approach.Candidates);
            approaches.Add(approach);
        }

        // Each approach's downstream reach is computed once and then grown by union as approaches
        // merge.
        var reachable = approaches.ToDictionary(
            approach => approach.LinkId,
            approach => GetReachableLinks(network, approach.LinkId));
        var merged = true;
        // After each merge the scan restarts, because the list has changed. Pairs merge only when
        // they point within 60° of each other and their reach sets overlap.
        while (merged)
        {
            merged = false;
            for (var first = 0; first < approaches.Count && !merged; first++)
            {
                for (var second = first + 1; second < approaches.Count && !merged; second++)
                {
                    var left = approaches[first];
                    var right = approaches[second];
                    if (Math.Abs(Vector.AngleBetween(left.Direction, right.Direction)) > 60d
                        || !reachable[left.LinkId].Overlaps(reachable[right.LinkId]))
                        continue;

                    // Keeps the approach whose link lies inside the other's reach. Failing that, a
                    // non-primary approach wins over a primary one; between two primaries the
                    // higher alignment score wins; between two non-primaries the one with more
                    // candidates wins, and ties go to left.
                    bool keepLeft;
                    if (reachable[right.LinkId].Contains(left.LinkId))
                        keepLeft = true;
                    else if (reachable[left.LinkId].Contains(right.LinkId))
                        keepLeft = false;
                    else if (right.AllPrimary && !left.AllPrimary)
                        keepLeft = true;
                    else if (left.AllPrimary && right.AllPrimary
                        && GetAlignmentScore(left) >= GetAlignmentScore(right))
                        keepLeft = true;
                    else
                        keepLeft = !left.AllPrimary && !right.AllPrimary
                            && left.Candidates.Count >= right.Candidates.Count;

                    var winner = keepLeft ? left : right;
                    var loser = keepLeft ? right : left;
                    // A primary loser whose movements all lie within 45° of the winner's direction
                    // is left unmerged, and the scan moves on to the next pair.
                    if (loser.AllPrimary && loser.Candidates.All(movement =>
                        Math.Abs(Vector.AngleBetween(winner.Direction, movement.Direction)) <= 45d))
                        continue;

                    // The merged approach is no longer all-primary. Its Direction stays as
                    // computed from its own original movements.
                    winner.Candidates.AddRange(loser.Candidates);
                    winner.AllPrimary = false;
                    reachable[winner.LinkId].UnionWith(reachable[loser.LinkId]);
                    approaches.Remove(loser);
                    merged = true;
                }
            }
        }

        return approaches;
    }

    /// <summary>
    /// The negative of the worst deviation, so a higher score means tighter movements; deviations
    /// of 10° and 30° give −30.
    /// </summary>
    private static double GetAlignmentScore(Approach approach)
    {
        return -approach.Candidates.Max(movement =>
            Math.Abs(Vector.AngleBetween(approach.Direction, movement.Direction)));
    }

    /// <summary>
    /// Breadth-first walk downstream from the link, adding the length of each next element. An id
    /// is added to the set before the distance check, so the set also holds the first element past
    /// 150 and ids not found in the dictionary. The start link's own length is not counted.
    /// </summary>
    private static HashSet<long> GetReachableLinks(VISSIMNetwork network, long linkId)
    {
        var reached = new HashSet<long> { linkId };
        var queue = new Queue<Tuple<long, double>>();
        queue.Enqueue(Tuple.Create(linkId, 0d));
        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            LinkModel link;
            if (!network.LinkConnectorsDict.TryGetValue(current.Item1, out link))
                continue;

            IEnumerable<long> nextIds;
            var profile = link as SegmentProfile;
            if (profile != null)
            {
                nextIds = new[] { profile.StartTick() };
            }
            else
            {
                var geometry = link as LinkGeometry;
                if (geometry == null)
                    continue;
                nextIds = geometry.GetEndConnectorIds();
            }

            foreach (var nextId in nextIds)
            {
                if (!reached.Add(nextId))
                    continue;

                LinkModel next;
                var distance = current.Item2
                    + (network.LinkConnectorsDict.TryGetValue(nextId, out next) ? next.Length : 0d);
                if (distance <= 150d)
                    queue.Enqueue(Tuple.Create(nextId, distance));
            }
        }

        return reached;
    }

    /// <summary>
    /// Averages unit vectors rather than raw angles so that wraparound works: 170° and −170°
    /// average to 180°, not 0°. A zero sum falls back to +X.
    /// </summary>
    private static Vector GetMeanDirection(IEnumerable<Movement> movements)
    {
        var sum = default(Vector);
        foreach (var movement in movements)
            sum += new Vector(
                Math.Cos(movement.Angle * Math.PI / 180d),
                Math.Sin(movement.Angle * Math.PI / 180d));

        if (sum.Length < 1e-9)
            return new Vector(1, 0);

        sum.Normalize();
        return sum;
    }

    /// <summary>
    /// With more than eight approaches, gives each one its preferred label or its nearest label,
    /// and labels may repeat. Otherwise a branch-and-bound search tries every unused label for each
    /// approach and allows leaving an approach unlabeled. A primary approach costs 30 to skip; a
    /// non-primary approach costs 90, allowed only as many times as non-primary approaches
    /// outnumber labels. For example, five non-primary approaches and four labels allow one skip.
    /// </summary>
    private static Dictionary<Approach, string> FindBestAssignment(
        List<Approach> approaches,
        List<string> labels,
        double rotation,
        Dictionary<Approach, string> preferred)
    {
        var result = new Dictionary<Approach, string>();
        if (approaches.Count == 0)
            return result;

        if (approaches.Count > 8)
        {
            foreach (var approach in approaches)
            {
                string fixedName;
                result[approach] = preferred != null && preferred.TryGetValue(approach, out fixedName)
                    ? fixedName
                    : labels
                        .OrderBy(name => GetAngleCost(approach.GetHeadingAngle() + rotation, name))
                        .First();
            }

            return result;
        }

        var bestCost = double.MaxValue;
        var openCount = approaches.Count(approach => !approach.AllPrimary);
        var unmatchedCount = openCount - Math.Min(openCount, labels.Count);
        var current = new string[approaches.Count];
        var used = new bool[labels.Count];
        var costs = new double[approaches.Count, labels.Count];
        for (var approachIndex = 0; approachIndex < approaches.Count; approachIndex++)
        {
            for (var labelIndex = 0; labelIndex < labels.Count; labelIndex++)
                costs[approachIndex, labelIndex] = GetAngleCost(
                    approaches[approachIndex].GetHeadingAngle() + rotation,
                    labels[labelIndex]);
        }

        void Search(int index, double cost, int skipped)
        {
            // Prunes any branch that already costs at least the best found, so among equal costs
            // the first assignment found is kept.
            if (cost >= bestCost)
                return;

            if (index == approaches.Count)
            {
                bestCost = cost;
                // Unlabeled approaches are left out of the result, so callers test for them with
                // ContainsKey.
                result = new Dictionary<Approach, string>();
                for (var position = 0; position < approaches.Count; position++)
                {
                    if (current[position] != null)
                        result[approaches[position]] = current[position];
                }

                return;
            }

            string fixedName = null;
            if (preferred != null)
                preferred.TryGetValue(approaches[index], out fixedName);

            for (var labelIndex = 0; labelIndex < labels.Count; labelIndex++)
            {
                if (used[labelIndex] || fixedName != null && labels[labelIndex] != fixedName)
                    continue;

                used[labelIndex] = true;
                current[index] = labels[labelIndex];
                Search(index + 1, cost + costs[index, labelIndex], skipped);
                used[labelIndex] = false;
                current[index] = null;
            }

            // An approach with a preferred label may not be skipped.
            if (fixedName != null)
                return;

            if (approaches[index].AllPrimary)
                Search(index + 1, cost + 30d, skipped);
            else if (skipped < unmatchedCount)
                Search(index + 1, cost + 90d, skipped + 1);
        }

        Search(0, 0d, 0);
        return result;
    }

    /// <summary>
    /// Unsigned angle, from 0 to 180 degrees, between the name's parsed direction and the heading's
    /// unit vector.
    /// </summary>
    private static double GetAngleCost(double heading, string name)
    {
        return Math.Abs(Vector.AngleBetween(
            DiagramDrawing.ParseDirection(name),
            new Vector(Math.Cos(heading * Math.PI / 180d), Math.Sin(heading * Math.PI / 180d))));
    }

    /// <summary>
    /// Maps each token through MatchPrefix, drops blanks, trims, and removes case-sensitive
    /// duplicates while keeping first-seen order.
    /// </summary>
    internal static List<string> NormalizeTokens(IEnumerable<string> tokens)
    {
        return tokens
            .Select(DiagramDrawing.MatchPrefix)
            .Where(token => !string.IsNullOrWhiteSpace(token))
            .Select(token => token.Trim())
            .Distinct(StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// Label is null only on the base page.
    /// </summary>
    internal sealed class LabelPage
    {
        internal string Label;
        internal List<LabelEntry> Entries = new List<LabelEntry>();
    }

    /// <summary>
    /// Code starts empty, and the later naming steps fill only entries whose code is still empty.
    /// FallbackCode is set only for non-primary entries of unassigned approaches.
    /// </summary>
    internal sealed class LabelEntry
    {
        internal long FromLinkId;
        internal long ToLinkId;
        internal string Text;
        internal bool IsPrimary;
        internal string FallbackCode;
        internal bool IsOverridden;
        internal string Code = string.Empty;
    }

    /// <summary>
    /// Candidates can grow through merging, after which AllPrimary is false.
    /// </summary>
    private sealed class Approach
    {
        internal long LinkId;
        internal Vector Direction;
        internal bool AllPrimary;
        internal readonly List<Movement> Candidates = new List<Movement>();

        /// <summary>
        /// Signed degrees from +X, in the same frame as Movement.Angle.
        /// </summary>
        internal double GetHeadingAngle()
        {
            return Vector.AngleBetween(new Vector(1, 0), Direction);
        }
    }

    /// <summary>
    /// StartDirection and EndDirection are set only for primary movements whose node directions
    /// resolved.
    /// </summary>
    private sealed class Movement
    {
        internal long FromLinkId;
        internal long ToLinkId;
        internal Vector Direction;
        internal double Angle;
        internal Vector? StartDirection;
        internal Vector? EndDirection;
    }
}
