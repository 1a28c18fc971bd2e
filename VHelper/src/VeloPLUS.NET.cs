/*
 * For each ring-barrier controller, taken in ID order, the code builds a timing plan from the
 * controller and looks up the signal node with the same ID. It then runs a fixed series of
 * comparisons against that node. Every difference goes through AddIssue into the thread-static
 * currentIssues list, which SynchronizeNetwork sets for the length of the run. After each
 * controller, LocateIssues places that controller's new issues at the average position of its
 * signal heads. Finally a summary issue is added, and every issue from the run is tagged with the
 * signal-timing category.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using VHelper;

static partial class SynchroSignalImporter
{
    /// <summary>
    /// Target list for AddIssue and LocateIssues. SynchronizeNetwork sets it only for the length of
    /// a run and restores the previous value afterwards. Outside a run it holds whatever value was
    /// restored, so AddIssue passes that value on.
    /// </summary>
    [ThreadStatic]
    static VISSIMDiagnosticIssues currentIssues;
    /// <summary>
    /// LocateIssues compares capture group 1 of this pattern, as text, with signal group IDs to
    /// find which heads an issue belongs to.
    /// </summary>
    static readonly Regex ItemPattern = new Regex(ResourceStrings.Lookup(1924395315), RegexOptions.Compiled);
    static readonly Regex ItemWithBrpPattern = new Regex(ResourceStrings.Lookup(1924395311), RegexOptions.Compiled);
    /// <summary>
    /// ParseSignalCode reads group 1 as the approach and uses only the first character of group 2
    /// to pick the segment.
    /// </summary>
    static readonly Regex SignalCodePattern = new Regex(ResourceStrings.Lookup(1924395381), RegexOptions.Compiled);

    /// <summary>
    /// If errorMessages is null, the network's own issue list is used and its earlier signal-review
    /// issues are removed first. A list that is passed in is only appended to.
    /// </summary>
    internal static void SynchronizeNetwork(VISSIMNetwork n, SynchroNetwork s, string mode, int evaluationHorizon, VISSIMDiagnosticIssues errorMessages, string lyr)
    {
        var issues = errorMessages ?? n.ErrorMessages;
        // Saving the outer list lets a nested call put it back in the finally block, so the outer
        // run keeps writing to its own list.
        var oldIssues = currentIssues; // support reentrancy
        currentIssues = issues;
        try
        {
            if (errorMessages == null)
                n.ErrorMessages.RemoveAll(IsSignalReviewIssue);
            // Index of the first issue of this run; the category loop at the end starts here, so
            // the summary issue is tagged as well.
            int cnt0 = issues.Count;
            int nControllers = 0;
            int nFlaws = 0;
            foreach (var c in n.SignalControllers.Values.OrderBy(x => x.ID))
            {
                if (!IsRbcController(c))
                    continue;
                ++nControllers;
                // Lets LocateIssues position only the issues this controller added.
                int cnt1 = issues.Count;
                // This count goes up whenever EvaluateController returns true, which happens only
                // when the full comparison ran, not according to how many differences it found.
                if (EvaluateController(n, s, mode, c, evaluationHorizon))
                    ++nFlaws;
                LocateIssues(n, c, cnt1);
            }
            // The summary is written only when at least one ring-barrier controller exists. The
            // layer text is added only when it is non-empty, and the horizon text only when the
            // horizon is non-zero.
            if (nControllers > 0)
                AddIssue(n, ResourceStrings.Lookup(1924395356), string.Format(ResourceStrings.Lookup(1924395336), nFlaws, nControllers) +
                    (string.IsNullOrEmpty(lyr) ? string.Empty : ResourceStrings.Lookup(1924576896) + lyr) +
                    (evaluationHorizon == 0 ? string.Empty : string.Format(ResourceStrings.Lookup(1924395759), evaluationHorizon)) + ResourceStrings.Lookup(1924545334), string.Empty);
            for (int i = cnt0; i < issues.Count; ++i)
                issues[i].SetCategory(IssueSeverity.SignalTiming);
        }
        finally
        {
            currentIssues = oldIssues;
        }
    }
    /// <summary>
    /// Returns false, after recording one issue, in three cases: the plan cannot be built, no node
    /// has the controller's ID, or the node is not a signal. True means CompareController ran.
    /// </summary>
    static bool EvaluateController(VISSIMNetwork n, SynchroNetwork s, string mode, VISSIMSignalController signalController, int evaluationHorizon)
    {
        var issueOwner = string.Format(ResourceStrings.Lookup(1924395520), signalController.ID);
        SignalTimingPlan timing;
        try
        {
            RbcControllerMapper.ClearLoadedTiming(signalController);
            // The start time falls back to 0 when the network has no simulation setting. Any
            // exception from these two calls becomes a single issue that carries its message.
            timing = SignalTimingPlan.FromSignalController(signalController, mode, evaluationHorizon, n.VISSIMSimuSetting?.StartTm ?? 0);
        }
        catch (Exception exc)
        {
            AddIssue(n, issueOwner, ResourceStrings.Lookup(1924395623) + exc.Message, ResourceStrings.Lookup(1924395960));
            return false;
        }
        SynchroNode snode;
        // Controllers and nodes are paired only by having the same numeric ID.
        if (!s.Nodes.TryGetValue(signalController.ID, out snode))
        {
            AddIssue(n, issueOwner, string.Format(ResourceStrings.Lookup(1924395906), signalController.ID), ResourceStrings.Lookup(1924395999));
            return false;
        }
        if (snode.NodeType != SynchroNode.NodeTypes.Signal)
        {
            AddIssue(n, issueOwner, string.Format(ResourceStrings.Lookup(1924395896), signalController.ID, snode.NodeTypeDescription.ToLowerInvariant()), ResourceStrings.Lookup(1924396204));
            return false;
        }
        CompareController(n, signalController, timing, snode);
        return true;
    }
    /// <summary>
    /// Each signal head on a known link contributes one entry: its signal group, its link, and the
    /// point at its distance along the link. An issue whose Item names a signal group with heads
    /// goes to the average of that group's heads and gets the link they use most often, with ties
    /// going to the lowest link ID. For example, heads on links 10, 10 and 12 give link 10. Any
    /// other issue goes to the average of all heads.
    /// </summary>
    static void LocateIssues(VISSIMNetwork n, VISSIMSignalController c, int firstIssue)
    {
        var issues = currentIssues ?? n.ErrorMessages;
        if (firstIssue >= issues.Count)
            return;
        var linkDistances = new List<(long sgID, long linkID, Point p)>();
        foreach (var sg in c.SignalGroups.Values)
        {
            foreach (var sh in sg.SignalHeads)
            {
                if (n.TryGetRoad(sh.LinkConnectorID, out LinkModel link))
                    linkDistances.Add((sg.ID, link.ID, link.GetPointAtDistance(sh.Distance)));
            }
        }
        // With no heads on known links the issues stay unplaced; this also keeps AveragePoint from
        // averaging an empty list.
        if (linkDistances.Count == 0)
            return;
        var pLink = AveragePoint(linkDistances);
        for (int i = firstIssue; i < issues.Count; ++i)
        {
            var issue = issues[i];
            // A default point (0,0) counts as "not placed yet", so issues that already have a
            // location keep it.
            if (issue.GetLocation() != default(Point))
                continue;
            var mMsg = ItemPattern.Match(issue.Item ?? string.Empty);
            var linkDistances2 = mMsg.Success ? linkDistances.Where(x => x.sgID.ToString() == mMsg.Groups[1].Value).ToList() : new List<(long sgID, long linkID, Point p)>();
            if (linkDistances2.Count > 0)
            {
                issue.SetLocation(AveragePoint(linkDistances2));
                issue.SetLinkIds(new List<long>() { linkDistances2.GroupBy(x => x.linkID).OrderByDescending((IGrouping<long, (long sgID, long linkID, Point p)> x) => x.Count()).ThenBy(x => x.Key).First().Key });
            }
            else
            {
                issue.SetLocation(pLink);
            }
        }
    }
    /// <summary>
    /// Every issue of a run is tagged with the signal-timing category, so that category marks the
    /// issues of an earlier review.
    /// </summary>
    static bool IsSignalReviewIssue(ReviewIssue issue)
    {
        return issue.GetCategory() == IssueSeverity.SignalTiming;
    }
    static bool IsControllerDetector(VISSIMSignalController c, Detector d)
    {
        return d.SCID == c.ID;
    }
    static bool IsRbcController(VISSIMSignalController c)
    {
        return c.SignalType == VISSIMSignalControllerType.RBC ||
            c.SignalType == VISSIMSignalControllerType.LEGACYRINGBARRIERCONTROLLER ||
            c.SignalType == VISSIMSignalControllerType.RINGBARRIERCONTROLLER;
    }
    /// <summary>
    /// The location is left at its default so that LocateIssues can fill it in. An empty hint is
    /// replaced by a fixed default text.
    /// </summary>
    static void AddIssue(VISSIMNetwork n, string elem, string msg, string hint)
    {
        AppUtilities.AddIssueRecord(n, elem, msg, string.IsNullOrEmpty(hint) ? ResourceStrings.Lookup(1924540373) : hint, default(Point), null,
            default(long?), default(long?), default(long?), null, false, currentIssues, IssueSeverity.Default, null);
    }
    /// <summary>
    /// The checks run in this order: coordination mode, then offset reference, cycle and offset,
    /// then the offset reference phases, then phases missing on either side, then ring structure,
    /// then per-phase timings and detector calls, then movement groups, and last the export of
    /// movement phases.
    /// </summary>
    static void CompareController(VISSIMNetwork n, VISSIMSignalController signalController, SignalTimingPlan timing, SynchroNode snode)
    {
        var issueOwner = string.Format(ResourceStrings.Lookup(1924395520), signalController.ID);
        bool vissimDynamic = timing.IsActiveWithMinGreen();
        bool synchroCoordinated = IsCoordinatedMode(snode.ControlType);
        double cycleLength = snode.CycleLength;
        double synchroOffset = snode.Offset;
        // The cycle and offset checks below run only when the plan has a non-zero active phase and
        // a positive GetMinGreen value.
        bool hasOffset = timing.GetActivePhase() != 0 && timing.GetMinGreen() > 0;
        string activeText = timing.IsPhaseActive() ? string.Format(ResourceStrings.Lookup(1924396266), timing.GetActivePhase()) : string.Format(ResourceStrings.Lookup(1924396171), timing.GetActivePhase());
        if (vissimDynamic != synchroCoordinated)
        {
            var vissimText = vissimDynamic ? string.Format(ResourceStrings.Lookup(1924396157), timing.GetActivePhase(), FormatSeconds(timing.GetMinGreen())) :
                             hasOffset ? string.Format(ResourceStrings.Lookup(1924396084), timing.GetActivePhase(), FormatSeconds(timing.GetMinGreen())) :
                                         ResourceStrings.Lookup(1924396228);
            var synchroText = GetControlTypeName(snode.ControlType) +
                (synchroCoordinated ? ResourceStrings.Lookup(1924396102) + FormatSeconds(cycleLength) + ResourceStrings.Lookup(1924396471) + FormatSeconds(synchroOffset) + ResourceStrings.Lookup(1924536465) : string.Empty);
            AddIssue(n, issueOwner, ResourceStrings.Lookup(1924396455) + vissimText + ResourceStrings.Lookup(1924396443) + synchroText + ResourceStrings.Lookup(1924545334),
                vissimDynamic ? ResourceStrings.Lookup(1924396335) : ResourceStrings.Lookup(1924396426));
        }
        bool offsetReferenceMatches = true;
        if (hasOffset && cycleLength > 0)
        {
            // The result also chooses how the offset message ends further down.
            offsetReferenceMatches = MatchesRecallMode(timing.GetCoordinationType(), snode.OffsetReferenceTo);
            if (!offsetReferenceMatches)
                AddIssue(n, issueOwner,
                    string.Format(ResourceStrings.Lookup(1924396374), SignalTimingPlan.GetCoordinationTypeName(timing.GetCoordinationType(), timing.GetOffsetReference()), GetOffsetReferenceName(snode.OffsetReferenceTo), snode.OffsetReferenceTo),
                    ResourceStrings.Lookup(1924396740));
            var offVis = !vissimDynamic && !synchroCoordinated ? ResourceStrings.Lookup(1924396669) : ResourceStrings.Lookup(1924396550);
            // GetMinGreen is compared with the node's cycle length, using the 0.05 s tolerance of
            // IsDifferentTiming.
            if (IsDifferentTiming(timing.GetMinGreen(), cycleLength))
                AddIssue(n, issueOwner, offVis + ResourceStrings.Lookup(1924588443) + FormatSeconds(timing.GetMinGreen()) + ResourceStrings.Lookup(1924536494) + activeText + ResourceStrings.Lookup(1924396976) + FormatSeconds(cycleLength) + ResourceStrings.Lookup(1924545334),
                    ResourceStrings.Lookup(1924396962));
            // Both values are reduced modulo the cycle, so offsets that only differ by wrapping
            // count as equal. With cycle 100, -10 becomes ((-10 % 100) + 100) % 100 = 90, which
            // matches an offset of 90.
            if (IsDifferentTiming(Modulo(timing.GetVehExtension(), cycleLength), Modulo(synchroOffset, cycleLength)))
                AddIssue(n, issueOwner, (!vissimDynamic && !synchroCoordinated ? ResourceStrings.Lookup(1924397019) : ResourceStrings.Lookup(1924397034)) + ResourceStrings.Lookup(1924588443) +
                    FormatSeconds(timing.GetVehExtension()) + ResourceStrings.Lookup(1924536494) + activeText + ResourceStrings.Lookup(1924396976) + FormatSeconds(synchroOffset) +
                    (offsetReferenceMatches ? ResourceStrings.Lookup(1924545334) : ResourceStrings.Lookup(1924396816)), ResourceStrings.Lookup(1924396901));
        }
        // Only active node phases are compared. Model phases with the same number collapse to the
        // first one.
        var synchroPhases = snode.Phases.Values.Where(IsActivePhase).ToDictionary(x => x.Number);
        var rbcPhases = timing.GetPhases().GroupBy(x => x.Number).ToDictionary(x => x.Key, x => x.First());
        var movementsByPhase = GetProtectedMovements(snode);
        if (vissimDynamic && synchroCoordinated)
        {
            // The node packs up to two phase numbers into one value, for example 206 becomes [2,
            // 6]. They are compared, after sorting, with the numbers of the constrained model
            // phases. An empty reference skips this check.
            var offsetReferencePhases = SplitPhasePair(snode.OffsetReferencePhase);
            var vPhases = rbcPhases.Values.Where(IsConstrainedPhase).Select(x => x.Number).OrderBy(x => x).ToList();
            if (offsetReferencePhases.Count > 0 && !offsetReferencePhases.OrderBy(x => x).SequenceEqual(vPhases))
                AddIssue(n, issueOwner, ResourceStrings.Lookup(1924397223) + JoinNumbers(vPhases) + ResourceStrings.Lookup(1924396443) + JoinNumbers(offsetReferencePhases) + ResourceStrings.Lookup(1924545334),
                    ResourceStrings.Lookup(1924397185));
        }
        foreach (int phid in synchroPhases.Keys.Except(rbcPhases.Keys).OrderBy(x => x))
        {
            AddIssue(n, issueOwner, string.Format(ResourceStrings.Lookup(1924397089), phid, FormatMovements(movementsByPhase, phid)), ResourceStrings.Lookup(1924397155));
        }
        foreach (int phid in rbcPhases.Keys.Except(synchroPhases.Keys).OrderBy(x => x))
        {
            AddIssue(n, GetPhaseOwner(signalController, rbcPhases[phid]), string.Format(ResourceStrings.Lookup(1924397474), phid), ResourceStrings.Lookup(1924397538));
        }
        CompareRings(n, issueOwner, timing, synchroPhases);
        // Only detectors that belong to this controller can satisfy the detector-call check below.
        var detectorIds = new HashSet<long>(n.Detectors.Values.Where(d => IsControllerDetector(signalController, d)).Select(d => d.ID));
        foreach (var phase in rbcPhases.Values.OrderBy(x => x.Number))
        {
            if (!synchroPhases.TryGetValue(phase.Number, out var synchroPhase))
                continue;
            // The last argument marks the node's offset reference phases; CompareRecall uses it to
            // tolerate a missing vehicle recall on those phases.
            ComparePhase(n, signalController, timing, phase, synchroPhase, movementsByPhase, vissimDynamic,
                vissimDynamic && synchroCoordinated && SplitPhasePair(snode.OffsetReferencePhase).Contains(phase.Number));
            var movements = GetMovementsOfPhase(snode, phase.Number);
            // A phase that protects movements must be called by at least one of this controller's
            // detectors; otherwise one issue lists those movements.
            if (movements.Count > 0 && !timing.GetDetectorCalls().Any(kv => IsPhaseCalledBy(kv, phase.Number, detectorIds)))
                AddIssue(n, GetPhaseOwner(signalController, phase), ResourceStrings.Lookup(1924397352) + string.Join(ResourceStrings.Lookup(1924542309), movements) + ResourceStrings.Lookup(1924545334), ResourceStrings.Lookup(1924397381));
        }
        CompareMovementGroups(n, signalController, snode, rbcPhases);
        // Runs after all comparisons and receives the same detector filter that was used above.
        SignalPhaseExporter.ExportMovementPhases(n, signalController, snode, d => IsControllerDetector(signalController, d));
    }
    static void ComparePhase(VISSIMNetwork n, VISSIMSignalController signalController, SignalTimingPlan timing, RBCPhase p, SignalPhase synchroPhase, Dictionary<int, List<string>> movementsByPhase, bool vissimDynamic, bool isOffsetReference)
    {
        var phIssueOwner = GetPhaseOwner(signalController, p);
        var signalCode = ParseSignalCode(p.SGName);
        // The name check runs only when SGName parses as a signal code and the phase protects at
        // least one movement. An issue is raised when none of those movements matches the code.
        if (signalCode.HasValue && movementsByPhase.TryGetValue(p.Number, out var protectedBy) && protectedBy.Count > 0 && !protectedBy.Any(m => MatchesSignalCode(m, signalCode.Value)))
            AddIssue(n, phIssueOwner, string.Format(ResourceStrings.Lookup(1924397813),
                p.SGName.Trim(), string.Join(ResourceStrings.Lookup(1924542309), protectedBy),
                p.Number), ResourceStrings.Lookup(1924397663));
        // When the phase has no override, TryGetValue leaves patternValues at the default tuple.
        // Item1 is then used with min green and Item2 with extension.
        timing.Overrides.TryGetValue(p.Number, out var patternValues);
        CheckTiming(n, phIssueOwner, timing, ResourceStrings.Lookup(1924397983), p.MinGreen, patternValues.Item1, synchroPhase.MinGreen, ResourceStrings.Lookup(1924397967));
        CheckTiming(n, phIssueOwner, timing, ResourceStrings.Lookup(1924352821), p.Yellow, synchroPhase.Yellow, ResourceStrings.Lookup(1924398025));
        CheckTiming(n, phIssueOwner, timing, ResourceStrings.Lookup(1924397838), p.RedClearance, synchroPhase.RedClearance, ResourceStrings.Lookup(1924397946));
        CheckTiming(n, phIssueOwner, timing, ResourceStrings.Lookup(1924398240), p.VehExtension, patternValues.Item2, synchroPhase.VehExtension, ResourceStrings.Lookup(1924398232));
        // In dynamic mode the model's split is compared with the node's max green plus yellow plus
        // red clearance, for example 30 + 4 + 2 = 36. Otherwise Max1 is compared with max green
        // alone.
        if (vissimDynamic)
        {
            CheckTiming(n, phIssueOwner, timing, string.Format(ResourceStrings.Lookup(1924398274), timing.GetActivePhase()),
                p.PatternTime0Splits, synchroPhase.MaxGreen + synchroPhase.Yellow + synchroPhase.RedClearance, ResourceStrings.Lookup(1924398116));
        }
        else
        {
            CheckTiming(n, phIssueOwner, timing, ResourceStrings.Lookup(1924398183), p.Max1, synchroPhase.MaxGreen, ResourceStrings.Lookup(1924398167));
        }
        bool isPed;
        isPed = p.PedSGNumber > 0;
        // If only one side has a pedestrian phase, the issue shows that side's walk and FDW. Walk
        // and FDW are compared only when both sides have one.
        if (isPed != synchroPhase.HasPedPhase)
            AddIssue(n, phIssueOwner, isPed ?
                ResourceStrings.Lookup(1924398541) + FormatSeconds(p.Walk) + ResourceStrings.Lookup(1924398355) + FormatSeconds(p.FDW) + ResourceStrings.Lookup(1924398454) :
                ResourceStrings.Lookup(1924398481) + FormatSeconds(synchroPhase.Walk) + ResourceStrings.Lookup(1924398545) + FormatSeconds(synchroPhase.FDW) + ResourceStrings.Lookup(1924556868),
                ResourceStrings.Lookup(1924398443));
        else if (isPed)
        {
            CheckTiming(n, phIssueOwner, timing, ResourceStrings.Lookup(1924352768), p.Walk, synchroPhase.Walk, ResourceStrings.Lookup(1924398755));
            CheckTiming(n, phIssueOwner, timing, ResourceStrings.Lookup(1924398822), p.FDW, synchroPhase.FDW, ResourceStrings.Lookup(1924398808));
        }
        CompareRecall(n, phIssueOwner, p, synchroPhase, isOffsetReference);
        // Dual entry is compared only when the node supplies a value for it.
        if (synchroPhase.DualEntry.HasValue && synchroPhase.DualEntry.Value != p.IsDualEntry)
            AddIssue(n, phIssueOwner, ResourceStrings.Lookup(1924398604) + FormatBool(p.IsDualEntry) +
                ResourceStrings.Lookup(1924395488) + FormatBool(synchroPhase.DualEntry.Value) + ResourceStrings.Lookup(1924545334),
                ResourceStrings.Lookup(1924398694));
    }
    static void CompareRecall(VISSIMNetwork n, string phIssueOwner, RBCPhase p, SignalPhase synchroPhase, bool offsetReferenceState)
    {
        // Max recall takes precedence over min recall. Either one can come from the phase flags or
        // from the pattern-time-0 flags.
        string recallV = p.IsMaxRecalls || p.PatternTime0MaxRecall ? ResourceStrings.Lookup(1924399017) : p.IsMinRecalls || p.PatternTime0MinRecall ? ResourceStrings.Lookup(1924399015) : ResourceStrings.Lookup(1924544722);
        bool pedRecall = p.IsPedRecalls || p.PatternTime0PedRecall;
        string recallP;
        // Node recall code 4 raises an issue only when the model has neither a vehicle recall nor
        // a pedestrian recall.
        if (synchroPhase.Recall == 4)
        {
            bool recallSYN = (recallV == ResourceStrings.Lookup(1924544722)) && !pedRecall;
            if (recallSYN)
                AddIssue(n, phIssueOwner, ResourceStrings.Lookup(1924398995), ResourceStrings.Lookup(1924399065));
        }
        else
        {
            // Codes 3 and 1 map to the same two texts used for the model side. Every other code,
            // including 2, maps to the "none" text.
            recallP = synchroPhase.Recall == 3 ? ResourceStrings.Lookup(1924399017) :
                      synchroPhase.Recall == 1 ? ResourceStrings.Lookup(1924399015) : ResourceStrings.Lookup(1924544722);
            bool dirIsNone = recallV == ResourceStrings.Lookup(1924544722);
            // On an offset reference phase, a model recall of "none" is not reported. For example,
            // model none against node code 3 raises no issue there.
            if (recallP != recallV && (!offsetReferenceState || (!dirIsNone)))
                AddIssue(n, phIssueOwner, ResourceStrings.Lookup(1924398878) + recallV + ResourceStrings.Lookup(1924395488) +
                    recallP + ResourceStrings.Lookup(1924545334), ResourceStrings.Lookup(1924399065));
            // Pedestrian recall on the node side means exactly code 2.
            if (pedRecall != (synchroPhase.Recall == 2))
                AddIssue(n, phIssueOwner, ResourceStrings.Lookup(1924398972) + FormatBool(pedRecall) + ResourceStrings.Lookup(1924395488) +
                      FormatBool(synchroPhase.Recall == 2) + ResourceStrings.Lookup(1924545334), ResourceStrings.Lookup(1924398943));
        }
    }
    /// <summary>
    /// Each node phase's BRP is split into three digits: row, ring and position. For example "213"
    /// means row 2, ring 1, position 3. The sorted dictionaries give rows, then rings, then phases
    /// in position order. If any phase's BRP is not exactly three digits, the whole check is
    /// skipped. Two phases with the same row, ring and position keep the one added last.
    /// </summary>
    static void CompareRings(VISSIMNetwork n, string phIssueOwner, SignalTimingPlan timing, Dictionary<int, SignalPhase> synchroPhases)
    {
        var rowsBry2Numbers = new SortedDictionary<int, SortedDictionary<int, SortedDictionary<int, int>>>();
        foreach (var p in synchroPhases.Values)
        {
            string brp = (p.BRP ?? string.Empty).Trim();
            if (brp.Length != 3 || !brp.All(char.IsDigit))
                return;
            int row = brp[0] - '0';
            int ring = brp[1] - '0';
            int pos = brp[2] - '0';
            if (!rowsBry2Numbers.TryGetValue(row, out var firstLevel))
                rowsBry2Numbers[row] = firstLevel = new SortedDictionary<int, SortedDictionary<int, int>>();
            if (!firstLevel.TryGetValue(ring, out var ringPos2Number))
                firstLevel[ring] = ringPos2Number = new SortedDictionary<int, int>();
            ringPos2Number[pos] = p.Number;
        }
        var cand = rowsBry2Numbers.Values.Select(x => x.Values.Select(y => y.Values.ToList()).ToList()).ToList();
        if (cand.Count == 0 || timing.GetBarrierRings().Count == 0)
            return;
        var front = FormatRings(timing.GetBarrierRings());
        var rear = FormatRings(cand);
        // The sorted forms decide whether the rings differ, while the message shows the unsorted
        // forms of both sides.
        if (FormatRingsSorted(timing.GetBarrierRings()) != FormatRingsSorted(cand))
            AddIssue(n, phIssueOwner, ResourceStrings.Lookup(1924382849) + front + ResourceStrings.Lookup(1924395488) + rear + ResourceStrings.Lookup(1924545334), ResourceStrings.Lookup(1924382956));
    }
    /// <summary>
    /// Both formatters filter the same way and differ only in the group formatter, so their strings
    /// stay aligned group for group.
    /// </summary>
    static string FormatRings(List<List<List<int>>> rows)
    {
        return string.Join(ResourceStrings.Lookup(1924635478), rows.Where(HasRingEntries).Select(FormatRingGroup));
    }
    static string FormatRingsSorted(List<List<List<int>>> rows)
    {
        return string.Join(ResourceStrings.Lookup(1924635478), rows.Where(HasRingEntries).Select(FormatRingGroupSorted));
    }
    /// <summary>
    /// Reported movements are grouped by their (phase, target phase) key. The signal group is
    /// looked up by the phase number itself, and only heads that serve the target phase are
    /// counted. A key is skipped if its phase, its signal group, any heads, or any matching heads
    /// are missing.
    /// </summary>
    static void CompareMovementGroups(VISSIMNetwork n, VISSIMSignalController signalController, SynchroNode snode, Dictionary<int, RBCPhase> allPhases)
    {
        var phasesGroups = snode.MovementPhases.Values.Where(IsReportedMovement).GroupBy(x => GetMovementPhaseKey(x));
        VISSIMSignalGroup vSG = default;
        foreach (var tuple in phasesGroups.OrderBy(x => x.Key.Item1))
        {
            int phid = tuple.Key.Item1;
            int targetPhase = tuple.Key.Item2;
            if (!allPhases.TryGetValue(phid, out var vPh) || !signalController.SignalGroups.TryGetValue(phid, out vSG) ||
                vSG.SignalHeads.Count == 0)
                continue;
            var shGroup = vSG.SignalHeads;
            var shGroup2 = shGroup.Where(x => ServesPhase(x, targetPhase)).ToList();
            if (shGroup2.Count == 0)
                continue;
            var testSH = shGroup2[0];
            // The head type and the secondary-group suffix come only from the first matching head.
            // The suffix can include the last number of OrSignalGroup.
            string mTxt = GetHeadTypeAbbreviation(testSH.Type) + (string.IsNullOrEmpty(testSH.OrSignalGroup) ? ResourceStrings.Lookup(1924383149) : testSH.SecondaryGroupType == ResourceStrings.Lookup(1924272939) ? string.Format(ResourceStrings.Lookup(1924382805), ParseTrailingNumber(testSH.OrSignalGroup)) : ResourceStrings.Lookup(1924382722));
            var shIDlist = string.Join(ResourceStrings.Lookup(1924542309), shGroup2.Select(x => GetSignalHeadNumber(x)));
            // There are three wordings: every head matches and there is just one head, every head
            // matches and there are several, or only some of the heads match, in which case the
            // text shows both counts.
            var msgInclTotal = shGroup2.Count == shGroup.Count ? shGroup.Count == 1 ? ResourceStrings.Lookup(1924383012) + shIDlist + ResourceStrings.Lookup(1924567705) :
                               string.Format(ResourceStrings.Lookup(1924383193), shGroup.Count, shIDlist) :
                               string.Format(ResourceStrings.Lookup(1924383221), shGroup2.Count, shGroup.Count, shIDlist, shGroup2.Count == 1 ? ResourceStrings.Lookup(1924282791) : ResourceStrings.Lookup(1924282813));
            AddIssue(n, GetPhaseOwner(signalController, vPh), string.Format(ResourceStrings.Lookup(1924383005),
                string.Join(ResourceStrings.Lookup(1924542309), tuple.Select(x => x.Movement)), targetPhase,
                msgInclTotal, mTxt), string.Format(ResourceStrings.Lookup(1924383382), targetPhase));
        }
    }
    /// <summary>
    /// The input is trimmed and upper-cased, and null counts as empty. The segment is 'L' when
    /// group 2 starts with L or U and 'T' otherwise. The result is null when the pattern does not
    /// match.
    /// </summary>
    internal static (string approach, char segment)? ParseSignalCode(string sgName)
    {
        var m = SignalCodePattern.Match((sgName ?? string.Empty).Trim().ToUpperInvariant());
        return !m.Success ? (ValueTuple<string, char>?)null : (m.Groups[1].Value, ((m.Groups[2].Value[0] == 'L' || m.Groups[2].Value[0] == 'U') ? 'L' : 'T'));
    }
    /// <summary>
    /// Turns the movement-to-protected-phases data into phase-to-movements. Distinct makes sure a
    /// movement that lists the same phase twice is added only once.
    /// </summary>
    static Dictionary<int, List<string>> GetProtectedMovements(SynchroNode snode)
    {
        var dictRgh = new Dictionary<int, List<string>>();
        foreach (var mvmPhs in snode.MovementPhases.Values)
        {
            foreach (int phid in mvmPhs.Protected.Distinct())
            {
                if (!dictRgh.TryGetValue(phid, out var protectedBy))
                    dictRgh[phid] = protectedBy = new List<string>();
                protectedBy.Add(mvmPhs.Movement);
            }
        }
        return dictRgh;
    }
    static List<string> GetMovementsOfPhase(SynchroNode snode, int phaseNo)
    {
        return snode.MovementPhases.Values.Where(x => x.Protected.Contains(phaseNo)).Select(x => x.Movement).ToList();
    }
    static string FormatMovements(Dictionary<int, List<string>> movementsByPhase, int key)
    {
        string v = movementsByPhase.TryGetValue(key, out var protectedBy) && protectedBy.Count > 0 ? ResourceStrings.Lookup(1924536494) + string.Join(ResourceStrings.Lookup(1924542309), protectedBy) + ResourceStrings.Lookup(1924536465) : string.Empty;
        return v;
    }
    static string GetPhaseOwner(VISSIMSignalController sc, RBCPhase p)
    {
        var name = (p.SGName ?? string.Empty).Trim();
        return string.Format(ResourceStrings.Lookup(1924383274), sc.ID, p.Number) + (name.Length > 0 ? ResourceStrings.Lookup(1924536494) + name + ResourceStrings.Lookup(1924536465) : string.Empty);
    }
    /// <summary>
    /// Returns the last space-separated token as a number, for example "SG 12" gives 12. It returns
    /// 0 when the text is empty or that token is not numeric.
    /// </summary>
    static long ParseTrailingNumber(string item)
    {
        var items = (item ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        var result = items.Length != 0 && long.TryParse(items[items.Length - 1], out var r) ? r : 0L;
        return result;
    }
    static string GetHeadTypeAbbreviation(string type)
    {
        var upper = (type ?? string.Empty).ToUpperInvariant();
        if (upper == ResourceStrings.Lookup(1924395392))
            return ResourceStrings.Lookup(1924383341);
        if (upper == ResourceStrings.Lookup(1924383346))
            return ResourceStrings.Lookup(1924383327);
        return ResourceStrings.Lookup(1924383304);
    }
    /// <summary>
    /// Control types 0 and 3 count as coordinated. GetControlTypeName names 0 to 3 and formats any
    /// other value with its number.
    /// </summary>
    internal static bool IsCoordinatedMode(int a)
    {
        return a == 0 || a == 3;
    }
    static string GetControlTypeName(int typ)
    {
        switch (typ)
        {
            case 0: return ResourceStrings.Lookup(1924383673);
            case 1: return ResourceStrings.Lookup(1924383662);
            case 2: return ResourceStrings.Lookup(1924383629);
            case 3: return ResourceStrings.Lookup(1924383727);
            default: return string.Format(ResourceStrings.Lookup(1924383680), typ);
        }
    }
    /// <summary>
    /// Maps a coordination type to the node offset-reference code it must equal: absolut to 3,
    /// daily to 1, vlschw to 0. Any other type never matches.
    /// </summary>
    internal static bool MatchesRecallMode(CoordinationType type, int offsetReference)
    {
        switch (type)
        {
            case CoordinationType.absolut: return offsetReference == 3;
            case CoordinationType.daily: return offsetReference == 1;
            case CoordinationType.vlschw: return offsetReference == 0;
            default: return false;
        }
    }
    static string GetOffsetReferenceName(int narg)
    {
        switch (narg)
        {
            case 0: return ResourceStrings.Lookup(1924383545);
            case 1: return ResourceStrings.Lookup(1924383513);
            case 2: return ResourceStrings.Lookup(1924383607);
            case 3: return ResourceStrings.Lookup(1924383584);
            case 4: return ResourceStrings.Lookup(1924383555);
            default: return string.Format(ResourceStrings.Lookup(1924383912), narg);
        }
    }
    /// <summary>
    /// For a positive z2 the result lies in [0, z2), for example Modulo(-10, 100) = 90. If z2 is
    /// zero or negative, z1 is returned unchanged.
    /// </summary>
    static double Modulo(double z1, double z2)
    {
        return z2 > 0 ? ((z1 % z2) + z2) % z2 : z1;
    }
    /// <summary>
    /// Formatted with the current culture, so the decimal separator follows the user's settings.
    /// </summary>
    static string FormatSeconds(double v)
    {
        return v.ToString(ResourceStrings.Lookup(1924589779), CultureInfo.CurrentCulture) + ResourceStrings.Lookup(1924544811);
    }
    static string FormatBool(bool a)
    {
        return a ? ResourceStrings.Lookup(1924407026) : ResourceStrings.Lookup(1924648238);
    }
    /// <summary>
    /// An empty sequence gives the "none" text instead of an empty string.
    /// </summary>
    static string JoinNumbers(IEnumerable<int> xi)
    {
        string ident = string.Join(ResourceStrings.Lookup(1924542309), xi);
        return ident.Length > 0 ? ident : ResourceStrings.Lookup(1924544722);
    }
    /// <summary>
    /// Values differ only when they are at least 0.05 s apart. For example, 4.0 against 4.04 counts
    /// as equal, while 4.0 against 4.1 differs.
    /// </summary>
    internal static bool IsDifferentTiming(double actual, double reference)
    {
        return Math.Abs(reference - actual) >= .05;
    }
    /// <summary>
    /// The hundreds part and the remainder are read as separate phases. For example, 206 gives [2,
    /// 6], 600 gives [6], 4 gives [4], and 0 gives an empty list.
    /// </summary>
    internal static List<int> SplitPhasePair(int pNos)
    {
        var mods = new List<int>();
        if (pNos >= 100)
            mods.Add(pNos / 100);
        if (pNos % 100 > 0)
            mods.Add(pNos % 100);
        return mods;
    }
    /// <summary>
    /// Average throws on an empty sequence, so callers must pass at least one entry.
    /// </summary>
    internal static Point AveragePoint(IEnumerable<(long sgID, long linkID, Point p)> objectIDs)
    {
        var tuples = objectIDs.ToList();
        return new Point(tuples.Average(x => x.p.X), tuples.Average(x => x.p.Y));
    }
}
