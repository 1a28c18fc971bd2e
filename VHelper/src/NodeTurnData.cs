/*
 * Holds one node's turn records and polygon, and derives display data from them. Every record
 * query filters the shared evalResults dictionary by NodeId and a StartTime interval, so one
 * dictionary can carry records for many nodes and intervals. RebuildLabels turns those records
 * into label indexes (labelLinks, directionLabels, vectors, labelList). The NormalizeLabels
 * methods rename labels on the records and rebuild the indexes after each rename, so each later
 * check sees the new state. ComputeTurnTotals sums volumes into the movement, group and max
 * fields; ApplyNodeFilters and ResetTurnDisplay set and clear IsDisabled, labels and vectors on
 * the records in place; CacheMinDistances fills LinkCosts, which FindNearestLink then reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CorridorEditor;
using RBush;
using VHelper;
using VHelper.Properties;

/// <summary>
/// Most state is exposed through Get/Set method pairs that hand out or replace the live collection
/// references, not copies, so a caller that changes a returned list or dictionary changes this
/// node's state directly.
/// </summary>
public sealed class NodeTurnData
{
    /// <summary>
    /// Maps each non-empty FromDirectionLabel of this node's records to the ToDirectionLabel values
    /// seen with it, as built by RebuildLabels. A to label is added once per record, so duplicates
    /// are kept, and a from label whose records all have empty to labels maps to an empty list. The
    /// normalizers test its keys to learn which from labels are in use.
    /// </summary>
    private Dictionary<string, List<string>> labelLinks = new Dictionary<string, List<string>>();

    private bool isReady;

    /// <summary>
    /// Distinct keys of labelLinks, set at the end of RebuildLabels; its order follows the
    /// dictionary's enumeration order.
    /// </summary>
    private List<string> labelList = new List<string>();

    private long nodeId;

    private bool isActive;

    private string name;

    private bool isEnabled = false;

    /// <summary>
    /// The reference is readonly, so the list can be changed through GetLinkPairs but never
    /// replaced.
    /// </summary>
    private readonly List<KeyValuePair<string, string>> linkPairs = new List<KeyValuePair<string, string>>();

    /// <summary>
    /// Shared record store; the methods here read only its Values and pick their records by NodeID
    /// and StartTime, never by key.
    /// </summary>
    private Dictionary<string, QueueCounterRecord> evalResults = new Dictionary<string, QueueCounterRecord>();

    private double baseDelay;

    private double cycleLength;

    /// <summary>
    /// Node polygon vertices in order: used whole by the in-polygon tests, as consecutive edges by
    /// FindIntersectionDistance, and for the centroid in FindNearestLink.
    /// </summary>
    private List<Point> points = new List<Point>();

    /// <summary>
    /// RBush envelope rebuilt only by UpdateBounds; it is not refreshed by SetPoints, so
    /// UpdateBounds has to run again after the polygon changes.
    /// </summary>
    private Envelope envelope;

    private Dictionary<long, List<Point>> pointsByLink = new Dictionary<long, List<Point>>();

    /// <summary>
    /// The ToDirectionLabel of every record that RebuildLabels indexes, in record order and with
    /// duplicates; index i matches index i of vectors. The normalizers test it to learn which to
    /// labels are in use.
    /// </summary>
    private List<string> directionLabels = new List<string>();

    /// <summary>
    /// To-offset vectors appended in the same step as directionLabels, so both lists have equal
    /// length after RebuildLabels.
    /// </summary>
    private List<Vector> vectors = new List<Vector>();

    private Dictionary<int, NodeTiming> nodesById = new Dictionary<int, NodeTiming>();

    /// <summary>
    /// The twelve movement volumes from here through approachVolumeThree are zeroed and refilled by
    /// ComputeTurnTotals, one per pairing of a from-arm direction with a looked-up to label.
    /// </summary>
    private long sideVolumeOne;

    private long throughVolume;

    private long lateVolume;

    private long rightVolumeOne;

    private long rightVolumeTwo;

    private long leftVolumeOne;

    private long leftVolumeTwo;

    private long uturnVolumeOne;

    private long uturnVolumeTwo;

    private long approachVolumeOne;

    private long approachVolumeTwo;

    private long approachVolumeThree;

    /// <summary>
    /// groupTotalOne to Four each sum the three movements of one from arm; Five to Eight each sum
    /// the three movements ending at one looked-up to label. ComputeTurnTotals overwrites all eight
    /// on every call.
    /// </summary>
    private long groupTotalOne;

    private long groupTotalTwo;

    private long groupTotalThree;

    private long groupTotalFour;

    private long groupTotalFive;

    private long groupTotalSix;

    private long groupTotalSeven;

    private long groupTotalEight;

    /// <summary>
    /// The eight mean delay values are read and written only through their accessors;
    /// ComputeTurnTotals does not set them.
    /// </summary>
    private double meanDelayOne;

    private double meanDelayTwo;

    private double meanDelayThree;

    private double meanDelayFour;

    private double meanDelayFive;

    private double meanDelaySix;

    private double meanDelaySeven;

    private double meanDelayEight;

    /// <summary>
    /// Maxima over subsets of the volumes and totals, written at the end of ComputeTurnTotals.
    /// </summary>
    private long maxVolumeOne;

    private long maxVolumeTwo;

    private long maxVolumeThree;

    /// <summary>
    /// Returns the live dictionary; RebuildLabels replaces it with a new one, so a reference
    /// obtained earlier goes stale after a rebuild.
    /// </summary>
    public Dictionary<string, List<string>> GetLabelLinks()
    {
        return labelLinks;
    }

    public void SetLabelLinks(Dictionary<string, List<string>> value)
    {
        labelLinks = value;
    }

    public bool GetIsReady()
    {
        return isReady;
    }

    public void SetIsReady(bool value)
    {
        isReady = value;
    }

    /// <summary>
    /// Projects each record's ToDirectionLabel, so the count is of distinct to labels for this node
    /// and interval. Null and empty labels each add one more distinct value if present, and no
    /// records gives 0. OrientTurnVectors uses this count to decide whether it runs.
    /// </summary>
    public int CountDistinctFromLabels(int timeInterval)
    {
        return GetTurnsForNode(timeInterval).Select((QueueCounterRecord c) =>
        {
            string result = c.ToDirectionLabel;
            return result;
        }).Distinct().Count();
    }

    /// <summary>
    /// Scans this node's records for the interval and returns the Delay of the first one whose
    /// FromLink is 0, the kind of record GetTurnsTo leaves out. A null Delay gives 0 through
    /// GetValueOrDefault, and no such record also gives 0.
    /// </summary>
    public double FindNodeDelay(int timeInterval)
    {
        var results = GetEvalResults().Values
            .Where(x => x.NodeID == NodeId && x.StartTime == timeInterval);

        foreach (var result in results)
        {
            // If several records have FromLink 0, the dictionary's enumeration order decides which
            // one is read.
            if (result.FromLink == 0)
                return result.Delay.GetValueOrDefault();
        }

        return 0d;
    }

    /// <summary>
    /// Every record query compares NodeID against this value, so changing it switches which records
    /// in evalResults all the methods see.
    /// </summary>
    public long NodeId
    {
        get
        {
            return nodeId;
        }

        set
        {
            nodeId = value;
        }
    }

    public bool GetIsActive()
    {
        return isActive;
    }

    public void SetIsActive(bool value)
    {
        isActive = value;
    }

    public string Name
    {
        get
        {
            return name;
        }

        set
        {
            name = value;
        }
    }

    public List<string> GetLabelList()
    {
        return labelList;
    }

    public void SetLabelList(List<string> value)
    {
        labelList = value;
    }

    public bool GetIsEnabled()
    {
        return isEnabled;
    }

    public void SetIsEnabled(bool value)
    {
        isEnabled = value;
    }

    public double GetBaseDelay()
    {
        return baseDelay;
    }

    public void SetBaseDelay(double value)
    {
        baseDelay = value;
    }

    public double GetCycleLength()
    {
        return cycleLength;
    }

    public void SetCycleLength(double value)
    {
        cycleLength = value;
    }

    internal List<KeyValuePair<string, string>> GetLinkPairs()
    {
        return linkPairs;
    }

    /// <summary>
    /// Returns the shared dictionary itself; after SetEvalResults swaps it, all queries, including
    /// lazy ones not yet enumerated, read the new dictionary.
    /// </summary>
    public Dictionary<string, QueueCounterRecord> GetEvalResults()
    {
        return evalResults;
    }

    public void SetEvalResults(Dictionary<string, QueueCounterRecord> value)
    {
        evalResults = value;
    }

    public List<Point> GetPoints()
    {
        return points;
    }

    public void SetPoints(List<Point> value)
    {
        points = value;
    }


    /// <summary>
    /// Runs RoadGeometry.ComputeBounds over the polygon points and copies the four values of the
    /// returned FitMetrics into a Bounds in the order MinX, MinY, MaxX, MaxY, taking them from
    /// GetBias, GetMeanAbsoluteError, GetRootMeanSquaredError and GetCorrelation as they stand.
    /// </summary>
    public Bounds ComputeBounds()
    {
        FitMetrics extent = RoadGeometry.ComputeBounds(GetPoints());
        return new Bounds { MinX = extent.GetBias(), MinY = extent.GetMeanAbsoluteError(), MaxX = extent.GetRootMeanSquaredError(), MaxY = extent.GetCorrelation() };
    }

    public void UpdateBounds()
    {
        // Each of the four ComputeBounds calls reruns RoadGeometry.ComputeBounds over the current
        // points. The RBush Envelope constructor takes minX, minY, maxX, maxY in that order,
        // matching the Bounds fields passed.
        envelope = new Envelope(ComputeBounds().MinX, ComputeBounds().MinY, ComputeBounds().MaxX, ComputeBounds().MaxY);
    }

    /// <summary>
    /// Hands the node polygon, the link polyline and a true flag to
    /// RoadGeometry.ComputeMiteredOffsetPoints; the result is returned, not stored, so pointsByLink
    /// is left as it was.
    /// </summary>
    public List<Point> GetLinkPoints(LinkModel link)
    {
        return RoadGeometry.ComputeMiteredOffsetPoints(GetPoints(), link.GetPolyline(), true);
    }

    public Dictionary<long, List<Point>> GetPointsByLink()
    {
        return pointsByLink;
    }

    public void SetPointsByLink(Dictionary<long, List<Point>> value)
    {
        pointsByLink = value;
    }

    /// <summary>
    /// Tests only the last vertex of the link polyline against the node polygon; an empty polyline
    /// makes Last throw InvalidOperationException. The if and the two returns just pass on the test
    /// result.
    /// </summary>
    public bool EndsAtNode(LinkModel link)
    {
        var point = link.GetPolyline().Last();
        var endsIn = RoadGeometry.IsPointInPolygon(point, GetPoints());

        if (endsIn)
            return true;

        return false;
    }

    /// <summary>
    /// Same test on the first vertex; an empty polyline makes the list indexer throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    public bool StartsAtNode(LinkModel link)
    {
        var point = link.GetPolyline()[0];
        var endsIn = RoadGeometry.IsPointInPolygon(point, GetPoints());

        if (endsIn)
            return true;

        return false;
    }

    public List<string> GetDirectionLabels()
    {
        return directionLabels;
    }

    public void SetDirectionLabels(List<string> value)
    {
        directionLabels = value;
    }

    public List<Vector> GetVectors()
    {
        return vectors;
    }

    public void SetVectors(List<Vector> value)
    {
        vectors = value;
    }

    /// <summary>
    /// Rebuilds labelLinks, directionLabels and vectors from scratch for one interval, replacing
    /// the old objects instead of clearing them, so references handed out earlier keep their old
    /// contents. Example: records A→B, A→B, A→C and D→"" give labelLinks {A:[B,B,C], D:[]},
    /// directionLabels [B,B,C], three vectors and labelList [A,D].
    /// </summary>
    public void RebuildLabels(int timeInterval)
    {
        var nodeEvalResults = GetTurnsForNode(timeInterval);

        SetLabelLinks(new Dictionary<string, List<string>>());
        SetVectors(new List<Vector>());

        SetDirectionLabels(new List<string>());

        foreach (var r in nodeEvalResults)
        {
            string direction;

            direction = r.FromDirectionLabel;

            // Records with an empty or null from label are skipped entirely, including their to
            // label and vector.
            if (!string.IsNullOrEmpty(direction))
            {
                if (!GetLabelLinks().ContainsKey(direction))
                {
                    GetLabelLinks()[direction] = new List<string>();
                }

                string toDirection;

                toDirection = r.ToDirectionLabel;

                // A record with a from label but no to label registers the key only, which is how
                // an entry with an empty list arises.
                if (!string.IsNullOrEmpty(toDirection))
                {
                    GetLabelLinks()[direction].Add(toDirection);

                    GetDirectionLabels().Add(toDirection);

                    GetVectors().Add(r.GetToOffset());
                }
            }
        }

        // The empty list set here is replaced on the next line; labelList ends as the dictionary
        // keys, already unique, in the dictionary's enumeration order.
        SetLabelList(new List<string>());

        SetLabelList(GetLabelLinks().Select(x => x.Key).Distinct().ToList());
    }

    /// <summary>
    /// Lazy LINQ query that is re-run on every enumeration. Edits made to records during one loop
    /// are seen by the next loop over the same variable, and records added to evalResults in
    /// between are included. Because records are changed in place, the rename and filter methods
    /// need no write-back.
    /// </summary>
    public IEnumerable<QueueCounterRecord> GetTurnsForNode(int timeInterval)
    {
        return GetEvalResults().Values
            .Where(x => x.NodeID == NodeId && x.StartTime == timeInterval);
    }

    /// <summary>
    /// Like GetTurnsForNode but drops records whose FromLink is 0, the ones FindNodeDelay reads, so
    /// filters and resets touch only records with a non-zero FromLink.
    /// </summary>
    public IEnumerable<QueueCounterRecord> GetTurnsTo(int timeInterval)
    {
        return GetEvalResults().Values
            .Where(x => x.NodeID == NodeId && x.FromLink != 0 && x.StartTime == timeInterval);
    }

    /// <summary>
    /// Returns the to offset of the first record for this node and interval whose ToDirectionLabel
    /// equals label, compared with ordinal string equality. If none matches, the fallback is the
    /// vector (1, 1), not a zero vector.
    /// </summary>
    public Vector FindVectorForLabel(string label, int timeInterval)
    {
        var result = GetTurnsForNode(timeInterval).Where(x => x.ToDirectionLabel == label).FirstOrDefault();

        if (result == null)
        {
            return new Vector(1, 1);
        }

        return result.GetToOffset();
    }

    public Dictionary<int, NodeTiming> GetNodesById()
    {
        return nodesById;
    }

    public void SetNodesById(Dictionary<int, NodeTiming> value)
    {
        nodesById = value;
    }


    public long GetSideVolumeOne()
    {
        return sideVolumeOne;
    }

    public void SetSideVolumeOne(long value)
    {
        sideVolumeOne = value;
    }

    public long GetThroughVolume()
    {
        return throughVolume;
    }

    public void SetThroughVolume(long value)
    {
        throughVolume = value;
    }

    public long GetLateVolume()
    {
        return lateVolume;
    }

    public void SetLateVolume(long value)
    {
        lateVolume = value;
    }

    public long GetRightVolumeOne()
    {
        return rightVolumeOne;
    }

    public void SetRightVolumeOne(long value)
    {
        rightVolumeOne = value;
    }

    public long GetRightVolumeTwo()
    {
        return rightVolumeTwo;
    }

    public void SetRightVolumeTwo(long value)
    {
        rightVolumeTwo = value;
    }

    public long GetLeftVolumeOne()
    {
        return leftVolumeOne;
    }

    public void SetLeftVolumeOne(long value)
    {
        leftVolumeOne = value;
    }

    public long GetLeftVolumeTwo()
    {
        return leftVolumeTwo;
    }

    public void SetLeftVolumeTwo(long value)
    {
        leftVolumeTwo = value;
    }

    public long GetUturnVolumeOne()
    {
        return uturnVolumeOne;
    }

    public void SetUturnVolumeOne(long value)
    {
        uturnVolumeOne = value;
    }

    public long GetUturnVolumeTwo()
    {
        return uturnVolumeTwo;
    }

    public void SetUturnVolumeTwo(long value)
    {
        uturnVolumeTwo = value;
    }

    public long GetApproachVolumeOne()
    {
        return approachVolumeOne;
    }

    public void SetApproachVolumeOne(long value)
    {
        approachVolumeOne = value;
    }

    public long GetApproachVolumeTwo()
    {
        return approachVolumeTwo;
    }

    public void SetApproachVolumeTwo(long value)
    {
        approachVolumeTwo = value;
    }

    public long GetApproachVolumeThree()
    {
        return approachVolumeThree;
    }

    public void SetApproachVolumeThree(long value)
    {
        approachVolumeThree = value;
    }

    public long GetGroupTotalOne()
    {
        return groupTotalOne;
    }

    public void SetGroupTotalOne(long value)
    {
        groupTotalOne = value;
    }

    public long GetGroupTotalTwo()
    {
        return groupTotalTwo;
    }

    public void SetGroupTotalTwo(long value)
    {
        groupTotalTwo = value;
    }

    public long GetGroupTotalThree()
    {
        return groupTotalThree;
    }

    public void SetGroupTotalThree(long value)
    {
        groupTotalThree = value;
    }

    public long GetGroupTotalFour()
    {
        return groupTotalFour;
    }

    public void SetGroupTotalFour(long value)
    {
        groupTotalFour = value;
    }

    public long GetGroupTotalFive()
    {
        return groupTotalFive;
    }

    public void SetGroupTotalFive(long value)
    {
        groupTotalFive = value;
    }

    public long GetGroupTotalSix()
    {
        return groupTotalSix;
    }

    public void SetGroupTotalSix(long value)
    {
        groupTotalSix = value;
    }

    public long GetGroupTotalSeven()
    {
        return groupTotalSeven;
    }

    public void SetGroupTotalSeven(long value)
    {
        groupTotalSeven = value;
    }

    public long GetGroupTotalEight()
    {
        return groupTotalEight;
    }

    public void SetGroupTotalEight(long value)
    {
        groupTotalEight = value;
    }

    public double GetMeanDelayOne()
    {
        return meanDelayOne;
    }

    public void SetMeanDelayOne(double value)
    {
        meanDelayOne = value;
    }

    public double GetMeanDelayTwo()
    {
        return meanDelayTwo;
    }

    public void SetMeanDelayTwo(double value)
    {
        meanDelayTwo = value;
    }

    public double GetMeanDelayThree()
    {
        return meanDelayThree;
    }

    public void SetMeanDelayThree(double value)
    {
        meanDelayThree = value;
    }

    public double GetMeanDelayFour()
    {
        return meanDelayFour;
    }

    public void SetMeanDelayFour(double value)
    {
        meanDelayFour = value;
    }

    public double GetMeanDelayFive()
    {
        return meanDelayFive;
    }

    public void SetMeanDelayFive(double value)
    {
        meanDelayFive = value;
    }

    public double GetMeanDelaySix()
    {
        return meanDelaySix;
    }

    public void SetMeanDelaySix(double value)
    {
        meanDelaySix = value;
    }

    public double GetMeanDelaySeven()
    {
        return meanDelaySeven;
    }

    public void SetMeanDelaySeven(double value)
    {
        meanDelaySeven = value;
    }

    public double GetMeanDelayEight()
    {
        return meanDelayEight;
    }

    public void SetMeanDelayEight(double value)
    {
        meanDelayEight = value;
    }

    public long GetMaxVolumeOne()
    {
        return maxVolumeOne;
    }

    public void SetMaxVolumeOne(long value)
    {
        maxVolumeOne = value;
    }

    public long GetMaxVolumeTwo()
    {
        return maxVolumeTwo;
    }

    public void SetMaxVolumeTwo(long value)
    {
        maxVolumeTwo = value;
    }

    public long GetMaxVolumeThree()
    {
        return maxVolumeThree;
    }

    public void SetMaxVolumeThree(long value)
    {
        maxVolumeThree = value;
    }

    /// <summary>
    /// Rebuilds the movement volumes for one interval. Records are grouped on FromDirectionLabel
    /// against the string values of Direction.Add, Through, Left and Right, then on
    /// ToDirectionLabel against the looked-up labels; records matching none of these pairings are
    /// not counted. Example with only Add→114315410 at 10 and Add→114315396 at 5: throughVolume 10,
    /// sideVolumeOne 5, groupTotalOne 15, groupTotalFive 10, groupTotalSeven 5, maxVolumeOne 15,
    /// maxVolumeThree 5 and maxVolumeTwo 0.
    /// </summary>
    public void ComputeTurnTotals(int timeInterval)
    {
        var results = GetTurnsForNode(timeInterval);

        // The descending Volume order does not change the sums below; each interpolated string
        // yields just the result of GetStringValue.
        var arms_added = results.Where(x => x.FromDirectionLabel == $"{Direction.Add.GetStringValue()}").OrderByDescending(x => x.Volume);
        var arms_through = results.Where(x => x.FromDirectionLabel == $"{Direction.Through.GetStringValue()}").OrderByDescending(x => x.Volume);
        var arms_left = results.Where(x => x.FromDirectionLabel == $"{Direction.Left.GetStringValue()}").OrderByDescending(x => x.Volume);
        var arms_right = results.Where(x => x.FromDirectionLabel == $"{Direction.Right.GetStringValue()}").OrderByDescending(x => x.Volume);

        // Only the twelve movement volumes are zeroed here; the totals and maxima below are
        // overwritten, so no value from an earlier interval survives a call.
        SetSideVolumeOne(0);


        SetThroughVolume(0);

        SetLateVolume(0);

        SetRightVolumeOne(0);

        SetRightVolumeTwo(0);

        SetLeftVolumeOne(0);

        SetLeftVolumeTwo(0);

        SetUturnVolumeOne(0);

        SetUturnVolumeTwo(0);

        SetApproachVolumeOne(0);

        SetApproachVolumeTwo(0);

        SetApproachVolumeThree(0);

        // The to-label tests form an else-if chain, so each record adds to at most one field, and
        // several records with the same pairing add up.
        foreach (var e1 in arms_added)
        {
            if (e1.ToDirectionLabel == StringTable.Lookup(114315410))
            {
                SetThroughVolume(GetThroughVolume() + e1.Volume);
            }
            else
            if (e1.ToDirectionLabel == StringTable.Lookup(114315396))
            {
                SetSideVolumeOne(GetSideVolumeOne() + e1.Volume);
            }
            else
            if (e1.ToDirectionLabel == StringTable.Lookup(114319184))
            {
                SetLateVolume(GetLateVolume() + e1.Volume);
            }
        }

        foreach (var e1 in arms_through)
        {
            if (e1.ToDirectionLabel == StringTable.Lookup(114315403))
            {
                SetRightVolumeTwo(GetRightVolumeTwo() + e1.Volume);
            }
            else
            if (e1.ToDirectionLabel == StringTable.Lookup(114319184))
            {
                SetRightVolumeOne(GetRightVolumeOne() + e1.Volume);
            }
            else
            if (e1.ToDirectionLabel == StringTable.Lookup(114315396))
            {
                SetLeftVolumeOne(GetLeftVolumeOne() + e1.Volume);
            }
        }

        foreach (var e1 in arms_left)
        {
            if (e1.ToDirectionLabel == StringTable.Lookup(114315396))
            {
                SetUturnVolumeOne(GetUturnVolumeOne() + e1.Volume);
            }
            else
            if (e1.ToDirectionLabel == StringTable.Lookup(114315403))
            {
                SetLeftVolumeTwo(GetLeftVolumeTwo() + e1.Volume);
            }
            else
            if (e1.ToDirectionLabel == StringTable.Lookup(114315410))
            {
                SetUturnVolumeTwo(GetUturnVolumeTwo() + e1.Volume);
            }
        }

        foreach (var e1 in arms_right)
        {
            if (e1.ToDirectionLabel == StringTable.Lookup(114319184))
            {
                SetApproachVolumeTwo(GetApproachVolumeTwo() + e1.Volume);
            }
            else
            if (e1.ToDirectionLabel == StringTable.Lookup(114315410))
            {
                SetApproachVolumeOne(GetApproachVolumeOne() + e1.Volume);
            }
            else
            if (e1.ToDirectionLabel == StringTable.Lookup(114315403))
            {
                SetApproachVolumeThree(GetApproachVolumeThree() + e1.Volume);
            }
        }

        // Totals One to Four group the movements by from arm: Add, Through, Left and Right, in
        // that order.
        SetGroupTotalOne(GetSideVolumeOne() + GetThroughVolume() + GetLateVolume());

        SetGroupTotalTwo(GetRightVolumeOne() + GetRightVolumeTwo() + GetLeftVolumeOne());

        SetGroupTotalThree(GetLeftVolumeTwo() + GetUturnVolumeOne() + GetUturnVolumeTwo());

        SetGroupTotalFour(GetApproachVolumeOne() + GetApproachVolumeTwo() + GetApproachVolumeThree());

        // Totals Five to Eight regroup the same twelve volumes by to label: Five gathers those
        // ending at 114315410, Six at 114315403, Seven at 114315396 and Eight at 114319184. Each
        // movement therefore counts once in the first four totals and once in these four.
        SetGroupTotalFive(GetThroughVolume() + GetUturnVolumeTwo() + GetApproachVolumeOne());

        SetGroupTotalSix(GetRightVolumeTwo() + GetApproachVolumeThree() + GetLeftVolumeTwo());

        SetGroupTotalSeven(GetUturnVolumeOne() + GetLeftVolumeOne() + GetSideVolumeOne());

        SetGroupTotalEight(GetApproachVolumeTwo() + GetLateVolume() + GetRightVolumeOne());

        // Both groups of four totals partition the same twelve movements, so their sums are equal;
        // the maximum is taken over all eight.
        SetMaxVolumeOne(System.Linq.Enumerable.Max(new long[] { GetGroupTotalOne(), GetGroupTotalTwo(), GetGroupTotalThree(), GetGroupTotalFour(), GetGroupTotalFive(), GetGroupTotalSix(), GetGroupTotalSeven(), GetGroupTotalEight() }));

        // maxVolumeTwo and maxVolumeThree each take one movement from every from arm. Two uses
        // Add→114319184, Left→114315410, Right→114315403 and Through→114315396; Three uses
        // Add→114315396, Left→114315403, Right→114315410 and Through→114319184.
        SetMaxVolumeTwo(System.Linq.Enumerable.Max(new long[] { GetLateVolume(), GetUturnVolumeTwo(), GetApproachVolumeThree(), GetLeftVolumeOne() }));

        SetMaxVolumeThree(System.Linq.Enumerable.Max(new long[] { GetSideVolumeOne(), GetLeftVolumeTwo(), GetApproachVolumeOne(), GetRightVolumeOne() }));
    }




    /// <summary>
    /// Resolves the label 114315915, first among from labels (labelLinks keys) and then among to
    /// labels (directionLabels), by renaming it to whichever of 114319184 and 114315410 is free.
    /// The checks read the indexes as they stand when the method starts, so these should already
    /// reflect the same interval. Every rename is followed by RebuildLabels so that the next check
    /// sees its effect.
    /// </summary>
    public void NormalizeLabelsA(int timeInterval)
    {
        // 114315410 is in use and 114319184 is free, so the label takes 114319184.
        if (GetLabelLinks().Keys.Contains(StringTable.Lookup(114315915)) && GetLabelLinks().Keys.Contains(StringTable.Lookup(114315410)) && !GetLabelLinks().Keys.Contains(StringTable.Lookup(114319184)))
        {
            RenameFromLabel(timeInterval, StringTable.Lookup(114315915), StringTable.Lookup(114319184));
            RebuildLabels(timeInterval);
        }

        if (GetDirectionLabels().Contains(StringTable.Lookup(114315915)) && GetDirectionLabels().Contains(StringTable.Lookup(114315410)) && !GetDirectionLabels().Contains(StringTable.Lookup(114319184)))
        {
            RenameToLabel(timeInterval, StringTable.Lookup(114315915), StringTable.Lookup(114319184));
            RebuildLabels(timeInterval);
        }



        // The mirror case: 114319184 is in use and 114315410 is free, so the label takes
        // 114315410.
        if (GetLabelLinks().Keys.Contains(StringTable.Lookup(114315915)) && GetLabelLinks().Keys.Contains(StringTable.Lookup(114319184)) && !GetLabelLinks().Keys.Contains(StringTable.Lookup(114315410)))
        {
            RenameFromLabel(timeInterval, StringTable.Lookup(114315915), StringTable.Lookup(114315410));
            RebuildLabels(timeInterval);
        }

        if (GetDirectionLabels().Contains(StringTable.Lookup(114315915)) && GetDirectionLabels().Contains(StringTable.Lookup(114319184)) && !GetDirectionLabels().Contains(StringTable.Lookup(114315410)))
        {
            RenameToLabel(timeInterval, StringTable.Lookup(114315915), StringTable.Lookup(114315410));
            RebuildLabels(timeInterval);
        }

        // With 114315921, 114315396 and 114315403 also in use: if both targets are free, 114315915
        // takes 114319184 and 114315921 takes 114315410 before a single rebuild; if only 114319184
        // is free, 114315915 takes that.
        if (GetLabelLinks().Keys.Contains(StringTable.Lookup(114315915)) && GetLabelLinks().Keys.Contains(StringTable.Lookup(114315921)) && GetLabelLinks().Keys.Contains(StringTable.Lookup(114315396)) && GetLabelLinks().Keys.Contains(StringTable.Lookup(114315403)))
        {
            if (!GetLabelLinks().Keys.Contains(StringTable.Lookup(114319184)) && !GetLabelLinks().Keys.Contains(StringTable.Lookup(114315410)))
            {
                RenameFromLabel(timeInterval, StringTable.Lookup(114315915), StringTable.Lookup(114319184));
                RenameFromLabel(timeInterval, StringTable.Lookup(114315921), StringTable.Lookup(114315410));
                RebuildLabels(timeInterval);
            }

            // This is a separate if, so it is tested after the first branch's rebuild; by then
            // 114319184 is in use, and it does not fire again on the same data.
            if (!GetLabelLinks().Keys.Contains(StringTable.Lookup(114319184)) && GetLabelLinks().Keys.Contains(StringTable.Lookup(114315410)))
            {
                RenameFromLabel(timeInterval, StringTable.Lookup(114315915), StringTable.Lookup(114319184));
                RebuildLabels(timeInterval);
            }
        }

        if (GetDirectionLabels().Contains(StringTable.Lookup(114315915)) && GetDirectionLabels().Contains(StringTable.Lookup(114315921)) && GetDirectionLabels().Contains(StringTable.Lookup(114315396)) && GetDirectionLabels().Contains(StringTable.Lookup(114315403)))
        {
            if (!GetDirectionLabels().Contains(StringTable.Lookup(114319184)) && !GetDirectionLabels().Contains(StringTable.Lookup(114315410)))
            {
                RenameToLabel(timeInterval, StringTable.Lookup(114315915), StringTable.Lookup(114319184));
                RenameToLabel(timeInterval, StringTable.Lookup(114315921), StringTable.Lookup(114315410));
                RebuildLabels(timeInterval);
            }

            if (!GetDirectionLabels().Contains(StringTable.Lookup(114319184)) && GetDirectionLabels().Contains(StringTable.Lookup(114315410)))
            {
                RenameToLabel(timeInterval, StringTable.Lookup(114315915), StringTable.Lookup(114319184));
                RebuildLabels(timeInterval);
            }
        }

        // Fallback when neither target is in use: renaming to an empty label makes RenameFromLabel
        // derive a label from each record's own offset vector.
        if (GetLabelLinks().Keys.Contains(StringTable.Lookup(114315915)) && !GetLabelLinks().Keys.Contains(StringTable.Lookup(114319184)) && !GetLabelLinks().Keys.Contains(StringTable.Lookup(114315410)))
        {
            RenameFromLabel(timeInterval, StringTable.Lookup(114315915), string.Empty);
            RebuildLabels(timeInterval);
        }

        // The same fallback on to labels, through RenameToLabel.
        if (GetDirectionLabels().Contains(StringTable.Lookup(114315915)) && !GetDirectionLabels().Contains(StringTable.Lookup(114319184)) && !GetDirectionLabels().Contains(StringTable.Lookup(114315410)))
        {
            RenameToLabel(timeInterval, StringTable.Lookup(114315915), string.Empty);
            RebuildLabels(timeInterval);
        }
    }

    /// <summary>
    /// Resolves 114315921 in the same sequence of steps as NormalizeLabelsA, with 114315396 and
    /// 114315410 as the two targets.
    /// </summary>
    public void NormalizeLabelsB(int timeInterval)
    {
        if (GetLabelLinks().Keys.Contains(StringTable.Lookup(114315921)) && GetLabelLinks().Keys.Contains(StringTable.Lookup(114315410)) && !GetLabelLinks().Keys.Contains(StringTable.Lookup(114315396)))
        {
            RenameFromLabel(timeInterval, StringTable.Lookup(114315921), StringTable.Lookup(114315396));
            RebuildLabels(timeInterval);
        }

        if (GetDirectionLabels().Contains(StringTable.Lookup(114315921)) && GetDirectionLabels().Contains(StringTable.Lookup(114315410)) && !GetDirectionLabels().Contains(StringTable.Lookup(114315396)))
        {
            RenameToLabel(timeInterval, StringTable.Lookup(114315921), StringTable.Lookup(114315396));
            RebuildLabels(timeInterval);
        }


        if (GetLabelLinks().Keys.Contains(StringTable.Lookup(114315921)) && GetLabelLinks().Keys.Contains(StringTable.Lookup(114315396)) && !GetLabelLinks().Keys.Contains(StringTable.Lookup(114315410)))
        {
            RenameFromLabel(timeInterval, StringTable.Lookup(114315921), StringTable.Lookup(114315410));
            RebuildLabels(timeInterval);
        }

        if (GetDirectionLabels().Contains(StringTable.Lookup(114315921)) && GetDirectionLabels().Contains(StringTable.Lookup(114315396)) && !GetDirectionLabels().Contains(StringTable.Lookup(114315410)))
        {
            RenameToLabel(timeInterval, StringTable.Lookup(114315921), StringTable.Lookup(114315410));
            RebuildLabels(timeInterval);
        }


        // Case with 114315915, 114319184 and 114315403 also in use. With both targets free,
        // 114315921→114315396 and 114315915→114315410 are applied together. Otherwise, when
        // 114491608 and 114315410 are both in use, 114315921 takes 114315396. Unlike
        // NormalizeLabelsA, this uses else-if, so at most one branch runs.
        if (GetLabelLinks().Keys.Contains(StringTable.Lookup(114315921)) && GetLabelLinks().Keys.Contains(StringTable.Lookup(114315915)) && GetLabelLinks().Keys.Contains(StringTable.Lookup(114319184)) && GetLabelLinks().Keys.Contains(StringTable.Lookup(114315403)))
        {
            if (!GetLabelLinks().Keys.Contains(StringTable.Lookup(114315396)) && !GetLabelLinks().Keys.Contains(StringTable.Lookup(114315410)))
            {
                RenameFromLabel(timeInterval, StringTable.Lookup(114315921), StringTable.Lookup(114315396));
                RenameFromLabel(timeInterval, StringTable.Lookup(114315915), StringTable.Lookup(114315410));
                RebuildLabels(timeInterval);
            }
            else if (GetLabelLinks().Keys.Contains(StringTable.Lookup(114491608)) && GetLabelLinks().Keys.Contains(StringTable.Lookup(114315410)))
            {
                RenameFromLabel(timeInterval, StringTable.Lookup(114315921), StringTable.Lookup(114315396));
                RebuildLabels(timeInterval);
            }
        }

        if (GetDirectionLabels().Contains(StringTable.Lookup(114315921)) && GetDirectionLabels().Contains(StringTable.Lookup(114315915)) && GetDirectionLabels().Contains(StringTable.Lookup(114319184)) && GetDirectionLabels().Contains(StringTable.Lookup(114315403)))
        {
            if (!GetDirectionLabels().Contains(StringTable.Lookup(114315396)) && !GetDirectionLabels().Contains(StringTable.Lookup(114315410)))
            {
                RenameToLabel(timeInterval, StringTable.Lookup(114315921), StringTable.Lookup(114315396));
                RenameToLabel(timeInterval, StringTable.Lookup(114315915), StringTable.Lookup(114315410));
                RebuildLabels(timeInterval);
            }
            else if (GetDirectionLabels().Contains(StringTable.Lookup(114491608)) && GetDirectionLabels().Contains(StringTable.Lookup(114315410)))
            {
                RenameToLabel(timeInterval, StringTable.Lookup(114315921), StringTable.Lookup(114315396));
                RebuildLabels(timeInterval);
            }
        }

        // Fallback to a label derived from each record's offset when neither target is in use.
        if (GetLabelLinks().Keys.Contains(StringTable.Lookup(114315921)) && !GetLabelLinks().Keys.Contains(StringTable.Lookup(114315396)) && !GetLabelLinks().Keys.Contains(StringTable.Lookup(114315410)))
        {
            RenameFromLabel(timeInterval, StringTable.Lookup(114315921), string.Empty);
            RebuildLabels(timeInterval);
        }

        if (GetDirectionLabels().Contains(StringTable.Lookup(114315921)) && !GetDirectionLabels().Contains(StringTable.Lookup(114315396)) && !GetDirectionLabels().Contains(StringTable.Lookup(114315410)))
        {
            RenameToLabel(timeInterval, StringTable.Lookup(114315921), string.Empty);
            RebuildLabels(timeInterval);
        }
    }

    /// <summary>
    /// Runs the normalizers in the order B, A, D, C, then OrientTurnVectors. Each rename is visible
    /// to the checks that follow, so changing the order can change the label a record ends with.
    /// For example, a label that NormalizeLabelsB renames to 114315410 makes that target
    /// unavailable to NormalizeLabelsA. RebuildLabels for the same interval should run first.
    /// </summary>
    public void NormalizeAllLabels(int timeInterval)
    {
        NormalizeLabelsB(timeInterval);

        NormalizeLabelsA(timeInterval);

        NormalizeLabelsD(timeInterval);

        NormalizeLabelsC(timeInterval);

        OrientTurnVectors(timeInterval);
    }

    /// <summary>
    /// Resolves 114316007 toward 114315403 or 114319184; the four-label case also needs 114377092,
    /// 114315396 and 114315410 in use.
    /// </summary>
    public void NormalizeLabelsC(int timeInterval)
    {
        if (GetLabelLinks().Keys.Contains(StringTable.Lookup(114316007)) && GetLabelLinks().Keys.Contains(StringTable.Lookup(114319184)) && !GetLabelLinks().Keys.Contains(StringTable.Lookup(114315403)))
        {
            RenameFromLabel(timeInterval, StringTable.Lookup(114316007), StringTable.Lookup(114315403));
            RebuildLabels(timeInterval);
        }

        if (GetDirectionLabels().Contains(StringTable.Lookup(114316007)) && GetDirectionLabels().Contains(StringTable.Lookup(114319184)) && !GetDirectionLabels().Contains(StringTable.Lookup(114315403)))
        {
            RenameToLabel(timeInterval, StringTable.Lookup(114316007), StringTable.Lookup(114315403));
            RebuildLabels(timeInterval);
        }


        if (GetLabelLinks().Keys.Contains(StringTable.Lookup(114316007)) && GetLabelLinks().Keys.Contains(StringTable.Lookup(114315403)) && !GetLabelLinks().Keys.Contains(StringTable.Lookup(114319184)))
        {
            RenameFromLabel(timeInterval, StringTable.Lookup(114316007), StringTable.Lookup(114319184));
            RebuildLabels(timeInterval);
        }

        if (GetDirectionLabels().Contains(StringTable.Lookup(114316007)) && GetDirectionLabels().Contains(StringTable.Lookup(114315403)) && !GetDirectionLabels().Contains(StringTable.Lookup(114319184)))
        {
            RenameToLabel(timeInterval, StringTable.Lookup(114316007), StringTable.Lookup(114319184));
            RebuildLabels(timeInterval);
        }

        // The else-if branch renames only 114316007, and only when 114319184 is free while
        // 114315403 is taken.
        if (GetLabelLinks().Keys.Contains(StringTable.Lookup(114316007)) && GetLabelLinks().Keys.Contains(StringTable.Lookup(114377092)) && GetLabelLinks().Keys.Contains(StringTable.Lookup(114315396)) && GetLabelLinks().Keys.Contains(StringTable.Lookup(114315410)))
        {
            if (!GetLabelLinks().Keys.Contains(StringTable.Lookup(114319184)) && !GetLabelLinks().Keys.Contains(StringTable.Lookup(114315403)))
            {
                RenameFromLabel(timeInterval, StringTable.Lookup(114316007), StringTable.Lookup(114319184));
                RenameFromLabel(timeInterval, StringTable.Lookup(114377092), StringTable.Lookup(114315403));
                RebuildLabels(timeInterval);
            }
            else if (!GetLabelLinks().Keys.Contains(StringTable.Lookup(114319184)) && GetLabelLinks().Keys.Contains(StringTable.Lookup(114315403)))
            {
                RenameFromLabel(timeInterval, StringTable.Lookup(114316007), StringTable.Lookup(114319184));
                RebuildLabels(timeInterval);
            }
        }

        if (GetDirectionLabels().Contains(StringTable.Lookup(114316007)) && GetDirectionLabels().Contains(StringTable.Lookup(114377092)) && GetDirectionLabels().Contains(StringTable.Lookup(114315396)) && GetDirectionLabels().Contains(StringTable.Lookup(114315410)))
        {
            if (!GetDirectionLabels().Contains(StringTable.Lookup(114319184)) && !GetDirectionLabels().Contains(StringTable.Lookup(114315403)))
            {
                RenameToLabel(timeInterval, StringTable.Lookup(114316007), StringTable.Lookup(114319184));
                RenameToLabel(timeInterval, StringTable.Lookup(114377092), StringTable.Lookup(114315403));
                RebuildLabels(timeInterval);
            }
            else if (!GetDirectionLabels().Contains(StringTable.Lookup(114319184)) && GetDirectionLabels().Contains(StringTable.Lookup(114315403)))
            {
                RenameToLabel(timeInterval, StringTable.Lookup(114316007), StringTable.Lookup(114319184));
                RebuildLabels(timeInterval);
            }
        }

        // Fallback to an offset-derived label when neither 114315403 nor 114319184 is in use.
        if (GetLabelLinks().Keys.Contains(StringTable.Lookup(114316007)) && !GetLabelLinks().Keys.Contains(StringTable.Lookup(114315403)) && !GetLabelLinks().Keys.Contains(StringTable.Lookup(114319184)))
        {
            RenameFromLabel(timeInterval, StringTable.Lookup(114316007), string.Empty);
            RebuildLabels(timeInterval);
        }

        if (GetDirectionLabels().Contains(StringTable.Lookup(114316007)) && !GetDirectionLabels().Contains(StringTable.Lookup(114315403)) && !GetDirectionLabels().Contains(StringTable.Lookup(114319184)))
        {
            RenameToLabel(timeInterval, StringTable.Lookup(114316007), string.Empty);
            RebuildLabels(timeInterval);
        }
    }

    /// <summary>
    /// Resolves 114377092 toward 114315396 or 114315403; the four-label case also needs 114316007,
    /// 114319184 and 114315410 in use.
    /// </summary>
    public void NormalizeLabelsD(int timeInterval)
    {
        if (GetLabelLinks().Keys.Contains(StringTable.Lookup(114377092)) && GetLabelLinks().Keys.Contains(StringTable.Lookup(114315403)) && !GetLabelLinks().Keys.Contains(StringTable.Lookup(114315396)))
        {
            RenameFromLabel(timeInterval, StringTable.Lookup(114377092), StringTable.Lookup(114315396));
            RebuildLabels(timeInterval);
        }

        if (GetDirectionLabels().Contains(StringTable.Lookup(114377092)) && GetDirectionLabels().Contains(StringTable.Lookup(114315403)) && !GetDirectionLabels().Contains(StringTable.Lookup(114315396)))
        {
            RenameToLabel(timeInterval, StringTable.Lookup(114377092), StringTable.Lookup(114315396));
            RebuildLabels(timeInterval);
        }


        if (GetLabelLinks().Keys.Contains(StringTable.Lookup(114377092)) && GetLabelLinks().Keys.Contains(StringTable.Lookup(114315396)) && !GetLabelLinks().Keys.Contains(StringTable.Lookup(114315403)))
        {
            RenameFromLabel(timeInterval, StringTable.Lookup(114377092), StringTable.Lookup(114315403));
            RebuildLabels(timeInterval);
        }

        if (GetDirectionLabels().Contains(StringTable.Lookup(114377092)) && GetDirectionLabels().Contains(StringTable.Lookup(114315396)) && !GetDirectionLabels().Contains(StringTable.Lookup(114315403)))
        {
            RenameToLabel(timeInterval, StringTable.Lookup(114377092), StringTable.Lookup(114315403));
            RebuildLabels(timeInterval);
        }

        // With both targets free, 114377092 and 114316007 are renamed together; with only
        // 114315396 free, just 114377092 is renamed.
        if (GetLabelLinks().Keys.Contains(StringTable.Lookup(114377092)) && GetLabelLinks().Keys.Contains(StringTable.Lookup(114316007)) && GetLabelLinks().Keys.Contains(StringTable.Lookup(114319184)) && GetLabelLinks().Keys.Contains(StringTable.Lookup(114315410)))
        {
            if (!GetLabelLinks().Keys.Contains(StringTable.Lookup(114315396)) && !GetLabelLinks().Keys.Contains(StringTable.Lookup(114315403)))
            {
                RenameFromLabel(timeInterval, StringTable.Lookup(114377092), StringTable.Lookup(114315396));
                RenameFromLabel(timeInterval, StringTable.Lookup(114316007), StringTable.Lookup(114315403));
                RebuildLabels(timeInterval);
            }
            else if (!GetLabelLinks().Keys.Contains(StringTable.Lookup(114315396)) && GetLabelLinks().Keys.Contains(StringTable.Lookup(114315403)))
            {
                RenameFromLabel(timeInterval, StringTable.Lookup(114377092), StringTable.Lookup(114315396));
                RebuildLabels(timeInterval);
            }
        }

        if (GetDirectionLabels().Contains(StringTable.Lookup(114377092)) && GetDirectionLabels().Contains(StringTable.Lookup(114316007)) && GetDirectionLabels().Contains(StringTable.Lookup(114319184)) && GetDirectionLabels().Contains(StringTable.Lookup(114315410)))
        {
            if (!GetDirectionLabels().Contains(StringTable.Lookup(114315396)) && !GetDirectionLabels().Contains(StringTable.Lookup(114315403)))
            {
                RenameToLabel(timeInterval, StringTable.Lookup(114377092), StringTable.Lookup(114315396));
                RenameToLabel(timeInterval, StringTable.Lookup(114316007), StringTable.Lookup(114315403));
                RebuildLabels(timeInterval);
            }
            else if (!GetDirectionLabels().Contains(StringTable.Lookup(114315396)) && GetDirectionLabels().Contains(StringTable.Lookup(114315403)))
            {
                RenameToLabel(timeInterval, StringTable.Lookup(114377092), StringTable.Lookup(114315396));
                RebuildLabels(timeInterval);
            }
        }

        if (GetLabelLinks().Keys.Contains(StringTable.Lookup(114377092)) && !GetLabelLinks().Keys.Contains(StringTable.Lookup(114315396)) && !GetLabelLinks().Keys.Contains(StringTable.Lookup(114315403)))
        {
            RenameFromLabel(timeInterval, StringTable.Lookup(114377092), string.Empty);
            RebuildLabels(timeInterval);
        }

        if (GetDirectionLabels().Contains(StringTable.Lookup(114377092)) && !GetDirectionLabels().Contains(StringTable.Lookup(114315396)) && !GetDirectionLabels().Contains(StringTable.Lookup(114315403)))
        {
            RenameToLabel(timeInterval, StringTable.Lookup(114377092), string.Empty);
            RebuildLabels(timeInterval);
        }
    }

    /// <summary>
    /// Runs only when there are at most four distinct to labels for the interval. For each record
    /// whose from label is 114315410, 114315396, 114315403 or 114319184 and is a key of labelLinks,
    /// a to label among 114377092, 114315921, 114315915 and 114316007 moves to the first free label
    /// in a fixed order for that from label. It also gets that label's fixed vector: 114315396 (-1,
    /// 0), 114315410 (0, 1), 114319184 (1, 0), 114315403 (0, -1). Records change in place, and the
    /// indexes are not rebuilt here.
    /// </summary>
    public void OrientTurnVectors(int timeInterval)
    {
        if (CountDistinctFromLabels(timeInterval) <= 4)
        {
            var results = GetTurnsForNode(timeInterval);

            foreach (var result in results)
            {
                var from = result.FromDirectionLabel;
                if (!string.IsNullOrEmpty(from))
                {
                    if (GetLabelLinks().ContainsKey(from))
                    {
                        // list is the labelLinks entry from the last rebuild; moves made in this
                        // loop are not added to it, so every record from the same arm is checked
                        // against the same list.
                        var list = GetLabelLinks()[from];

                        // From 114315410: 114377092 can only go to 114315396, 114315921 tries
                        // 114315396 then 114315410, 114315915 tries 114315410 then 114319184, and
                        // 114316007 can only go to 114319184. Example: to 114315921 with 114315396
                        // already in list but 114315410 free ends as 114315410 with (0, 1); with
                        // both taken, the record is left unchanged.
                        if (from == StringTable.Lookup(114315410))
                        {
                            if (result.ToDirectionLabel == StringTable.Lookup(114377092))
                            {
                                if (!list.Contains(StringTable.Lookup(114315396)))
                                {
                                    result.ToDirectionLabel = StringTable.Lookup(114315396);
                                    result.SetToVector(new Vector(-1, 0));
                                }
                            }
                            else
                            if (result.ToDirectionLabel == StringTable.Lookup(114315921))
                            {
                                if (!list.Contains(StringTable.Lookup(114315396)))
                                {
                                    result.ToDirectionLabel = StringTable.Lookup(114315396);
                                    result.SetToVector(new Vector(-1, 0));
                                }
                                else
                                if (!list.Contains(StringTable.Lookup(114315410)))
                                {
                                    result.ToDirectionLabel = StringTable.Lookup(114315410);
                                    result.SetToVector(new Vector(0, 1));
                                }
                            }
                            else
                            if (result.ToDirectionLabel == StringTable.Lookup(114315915))
                            {
                                if (!list.Contains(StringTable.Lookup(114315410)))
                                {
                                    result.ToDirectionLabel = StringTable.Lookup(114315410);
                                    result.SetToVector(new Vector(0, 1));
                                }
                                else if (!list.Contains(StringTable.Lookup(114319184)))
                                {
                                    result.ToDirectionLabel = StringTable.Lookup(114319184);
                                    result.SetToVector(new Vector(1, 0));
                                }
                            }

                            else
                            if (result.ToDirectionLabel == StringTable.Lookup(114316007))
                            {
                                if (!list.Contains(StringTable.Lookup(114319184)))
                                {
                                    result.ToDirectionLabel = StringTable.Lookup(114319184);
                                    result.SetToVector(new Vector(1, 0));
                                }
                            }
                        }
                        else
                        if (from == StringTable.Lookup(114315396))
                        {
                            // From 114315396: 114316007 can only go to 114315403, 114377092 tries
                            // 114315403 then 114315396, 114315921 tries 114315396 then 114315410,
                            // and 114315915 can only go to 114315410.
                            if (result.ToDirectionLabel == StringTable.Lookup(114316007))
                            {
                                if (!list.Contains(StringTable.Lookup(114315403)))
                                {
                                    result.ToDirectionLabel = StringTable.Lookup(114315403);
                                    result.SetToVector(new Vector(0, -1));
                                }
                            }
                            else
                            if (result.ToDirectionLabel == StringTable.Lookup(114377092))
                            {
                                if (!list.Contains(StringTable.Lookup(114315403)))
                                {
                                    result.ToDirectionLabel = StringTable.Lookup(114315403);
                                    result.SetToVector(new Vector(0, -1));
                                }
                                else
                                if (!list.Contains(StringTable.Lookup(114315396)))
                                {
                                    result.ToDirectionLabel = StringTable.Lookup(114315396);
                                    result.SetToVector(new Vector(-1, 0));
                                }
                            }
                            else
                            if (result.ToDirectionLabel == StringTable.Lookup(114315921))
                            {
                                if (!list.Contains(StringTable.Lookup(114315396)))
                                {
                                    result.ToDirectionLabel = StringTable.Lookup(114315396);
                                    result.SetToVector(new Vector(-1, 0));
                                }
                                else
                                if (!list.Contains(StringTable.Lookup(114315410)))
                                {
                                    result.ToDirectionLabel = StringTable.Lookup(114315410);
                                    result.SetToVector(new Vector(0, 1));
                                }
                            }
                            else
                            if (result.ToDirectionLabel == StringTable.Lookup(114315915))
                            {
                                if (!list.Contains(StringTable.Lookup(114315410)))
                                {
                                    result.ToDirectionLabel = StringTable.Lookup(114315410);
                                    result.SetToVector(new Vector(0, 1));
                                }
                            }
                        }

                        else
                        if (from == StringTable.Lookup(114315403))
                        {
                            // From 114315403: 114315915 can only go to 114319184, 114316007 tries
                            // 114319184 then 114315403, 114377092 tries 114315403 then 114315396,
                            // and 114315921 can only go to 114315396.
                            if (result.ToDirectionLabel == StringTable.Lookup(114315915))
                            {
                                if (!list.Contains(StringTable.Lookup(114319184)))
                                {
                                    result.ToDirectionLabel = StringTable.Lookup(114319184);
                                    result.SetToVector(new Vector(1, 0));
                                }
                            }
                            else
                            if (result.ToDirectionLabel == StringTable.Lookup(114316007))
                            {
                                if (!list.Contains(StringTable.Lookup(114319184)))
                                {
                                    result.ToDirectionLabel = StringTable.Lookup(114319184);
                                    result.SetToVector(new Vector(1, 0));
                                }
                                else
                                if (!list.Contains(StringTable.Lookup(114315403)))
                                {
                                    result.ToDirectionLabel = StringTable.Lookup(114315403);
                                    result.SetToVector(new Vector(0, -1));
                                }
                            }
                            else
                            if (result.ToDirectionLabel == StringTable.Lookup(114377092))
                            {
                                if (!list.Contains(StringTable.Lookup(114315403)))
                                {
                                    result.ToDirectionLabel = StringTable.Lookup(114315403);
                                    result.SetToVector(new Vector(0, -1));
                                }
                                else if (!list.Contains(StringTable.Lookup(114315396)))
                                {
                                    result.ToDirectionLabel = StringTable.Lookup(114315396);
                                    result.SetToVector(new Vector(-1, 0));
                                }
                            }
                            else
                            if (result.ToDirectionLabel == StringTable.Lookup(114315921))
                            {
                                if (!list.Contains(StringTable.Lookup(114315396)))
                                {
                                    result.ToDirectionLabel = StringTable.Lookup(114315396);
                                    result.SetToVector(new Vector(-1, 0));
                                }
                            }
                        }

                        else
                        if (from == StringTable.Lookup(114319184))
                        {
                            // From 114319184: 114315921 can only go to 114315410, 114315915 tries
                            // 114315410 then 114319184, 114316007 tries 114319184 then 114315403,
                            // and 114377092 can only go to 114315403.
                            if (result.ToDirectionLabel == StringTable.Lookup(114315921))
                            {
                                if (!list.Contains(StringTable.Lookup(114315410)))
                                {
                                    result.ToDirectionLabel = StringTable.Lookup(114315410);
                                    result.SetToVector(new Vector(0, 1));
                                }
                            }

                            else
                            if (result.ToDirectionLabel == StringTable.Lookup(114315915))
                            {
                                if (!list.Contains(StringTable.Lookup(114315410)))
                                {
                                    result.ToDirectionLabel = StringTable.Lookup(114315410);
                                    result.SetToVector(new Vector(0, 1));
                                }
                                else
                                if (!list.Contains(StringTable.Lookup(114319184)))
                                {
                                    result.ToDirectionLabel = StringTable.Lookup(114319184);
                                    result.SetToVector(new Vector(1, 0));
                                }
                            }
                            else
                            if (result.ToDirectionLabel == StringTable.Lookup(114316007))
                            {
                                if (!list.Contains(StringTable.Lookup(114319184)))
                                {
                                    result.ToDirectionLabel = StringTable.Lookup(114319184);
                                    result.SetToVector(new Vector(1, 0));
                                }
                                else
                                if (!list.Contains(StringTable.Lookup(114315403)))
                                {
                                    result.ToDirectionLabel = StringTable.Lookup(114315403);
                                    result.SetToVector(new Vector(0, -1));
                                }
                            }
                            else
                            if (result.ToDirectionLabel == StringTable.Lookup(114377092))
                            {
                                if (!list.Contains(StringTable.Lookup(114315403)))
                                {
                                    result.ToDirectionLabel = StringTable.Lookup(114315403);
                                    result.SetToVector(new Vector(0, -1));
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Marks turn records for display in two passes over GetTurnsTo. First, ignoreLinks entries
    /// naming this node and a from/to link pair either disable that turn or re-enable it with
    /// labels and vectors taken from the entry's fourth field. Second, when export settings ask for
    /// it and a network is given, a record is disabled by the first matching rule among pedestrian
    /// links, a zero value of the diagram metric, link behavior type, display type and link ID. Any
    /// exception ends processing, is shown in a message box, and leaves earlier changes in place.
    /// </summary>
    public void ApplyNodeFilters(int timeInterval, string ignoreLinks, VHelperFile export, string diagramLabel, VISSIMNetwork network)
    {
        try
        {

            var results = GetTurnsTo(timeInterval);

            var ignore_links = ignoreLinks;

            if (!string.IsNullOrEmpty(ignore_links))
            {
                // Entries are split on the literal four-character sequence ";|\r\n", not on each
                // of its characters, and on the looked-up separator; empty entries are dropped.
                var lnks = ignore_links.Split(new string[] { ";|\r\n", StringTable.Lookup(114317474) }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var lnk in lnks)
                {
                    // Each entry needs at least four comma-separated fields: node ID, from link,
                    // to link and code. An entry for this node with fewer fields throws
                    // IndexOutOfRangeException as soon as a turn is checked, and the catch reports
                    // it.
                    var vs = lnk.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                    // Fields are trimmed and IDs are compared as text, so "12" matches NodeId 12
                    // but "012" does not.
                    if (vs[0].Trim() == NodeId.ToString())
                    {
                        foreach (var result in results)
                        {
                            if (vs[1].Trim() == result.FromLink.ToString() && vs[2].Trim() == result.ToLink.ToString())
                            {
                                var vehicleTypes = vs[3].Trim();

                                // The code is compared case-insensitively in the current culture.
                                // A match only disables the turn; any other code enables it and
                                // relabels it.
                                if (string.Equals(vehicleTypes, StringTable.Lookup(114491438), StringComparison.CurrentCultureIgnoreCase))
                                {
                                    result.IsDisabled = true;
                                }
                                else
                                {
                                    result.IsDisabled = false;

                                    // The from label is the code minus its last character, so code
                                    // "XYZ" gives "XY". A one-character code gives an empty from
                                    // label, and an empty code makes Substring throw, which ends
                                    // the method through the catch.
                                    var v = vehicleTypes.Substring(0, vehicleTypes.Length - 1);

                                    result.FromDirectionLabel = v;
                                    result.SetFromVector(v.GetDirectionVector());

                                    // The to label and its vector both come from
                                    // GetNormalizedTurnCode on the whole code. The offset is then
                                    // Vector.AngleBetween of the new from and to vectors, a signed
                                    // angle in degrees, so both vectors must be set before it.
                                    result.SetToVector(vehicleTypes.GetNormalizedTurnCode().GetDirectionVector());
                                    result.ToDirectionLabel = vehicleTypes.GetNormalizedTurnCode();
                                    result.SetOffset(Vector.AngleBetween(result.GetFromVector(), result.GetToVector()));
                                }
                            }
                        }
                    }
                }
            }

            // With no export object, all five settings fall back to off or empty and the second
            // pass is skipped.
            var hidePedestrianLinkTurns = export?.HidePedestrianLinkTurns ?? false;
            var hideZeroValueNodeTurns = export?.HideZeroValueNodeTurns ?? false;
            var linkBehaviorFilter = export?.NodeIgnoreLinkBehavior ?? string.Empty;
            var linkDisplayFilter = export?.NodeIgnoreLinkDisplay ?? string.Empty;
            var linkIdFilter = export?.NodeIgnoreLinks ?? string.Empty;

            if (hidePedestrianLinkTurns || hideZeroValueNodeTurns || !string.IsNullOrEmpty(linkBehaviorFilter) || !string.IsNullOrEmpty(linkDisplayFilter) || !string.IsNullOrEmpty(linkIdFilter))
            {
                {
                    // The whole second pass needs a network; with null, nothing is filtered, not
                    // even by the zero-value rule, which reads no network data.
                    if (network != null)
                    {
                        foreach (var result in results)
                        {
                            if (hidePedestrianLinkTurns)
                            {
                                if (network.IsPedLink(result.FromLink) || network.IsPedLink(result.ToLink))
                                {
                                    // continue skips the remaining rules once a record is
                                    // disabled, so a record is disabled by one rule at most; the
                                    // rules never set IsDisabled back to false.
                                    result.IsDisabled = true;

                                    continue;
                                }
                            }

                            if (hideZeroValueNodeTurns)
                            {
                                // A caller's diagramLabel overrides the saved setting; only null
                                // falls back, an empty string does not.
                                var cs = diagramLabel ?? Settings.Default.NodeDiagramLabel;

                                // Each looked-up label selects one metric to test for zero:
                                // Volume, Delay, QueueLength and QueueLengthMax in turn. A label
                                // matching none of them disables nothing.
                                if (cs == StringTable.Lookup(114319293))
                                {
                                    if (result.Volume == 0)
                                    {
                                        result.IsDisabled = true;

                                        continue;
                                    }
                                }

                                if (cs == StringTable.Lookup(114399362))
                                {
                                    // Delay is a nullable value here, as FindNodeDelay's use of
                                    // GetValueOrDefault shows, so a record with no delay value
                                    // does not equal 0 and stays enabled.
                                    if (result.Delay == 0)
                                    {
                                        result.IsDisabled = true;

                                        continue;
                                    }
                                }

                                if (cs == StringTable.Lookup(114399941))
                                {
                                    if (result.QueueLength == 0)
                                    {
                                        result.IsDisabled = true;

                                        continue;
                                    }
                                }

                                if (cs == StringTable.Lookup(114399962))
                                {
                                    if (result.QueueLengthMax == 0)
                                    {
                                        result.IsDisabled = true;

                                        continue;
                                    }
                                }
                            }

                            if (!string.IsNullOrEmpty(linkBehaviorFilter))
                            {
                                // The filter string is split again for each record, and its
                                // entries are not trimmed, so a space after a comma keeps that
                                // entry from matching. Entries are compared with the string form
                                // of the segment's LinkBehaviorTypeID through LINQ Contains.
                                var nodeIgnoreLinkBehaiors = linkBehaviorFilter.Split(new string[] { ";|\r\n", "," }, StringSplitOptions.RemoveEmptyEntries);

                                // Both ends of the turn are checked; a link missing from
                                // LinkConnectorsDict is not filtered by this rule.
                                if (network.LinkConnectorsDict.ContainsKey(result.FromLink))
                                {
                                    var roadSegment = network.LinkConnectorsDict[result.FromLink];

                                    if (nodeIgnoreLinkBehaiors.Contains($"{roadSegment.LinkBehaviorTypeID}"))
                                    {
                                        result.IsDisabled = true;

                                        continue;
                                    }
                                }

                                if (network.LinkConnectorsDict.ContainsKey(result.ToLink))
                                {
                                    var roadSegment = network.LinkConnectorsDict[result.ToLink];

                                    if (nodeIgnoreLinkBehaiors.Contains($"{roadSegment.LinkBehaviorTypeID}"))
                                    {
                                        result.IsDisabled = true;

                                        continue;
                                    }
                                }
                            }

                            if (!string.IsNullOrEmpty(linkDisplayFilter))
                            {
                                // The same rule, tested against DisplayTypeID.
                                var nodeIgnoreLinkDisplays = linkDisplayFilter.Split(new string[] { ";|\r\n", "," }, StringSplitOptions.RemoveEmptyEntries);

                                if (network.LinkConnectorsDict.ContainsKey(result.FromLink))
                                {
                                    var roadSegment = network.LinkConnectorsDict[result.FromLink];

                                    if (nodeIgnoreLinkDisplays.Contains($"{roadSegment.DisplayTypeID}"))
                                    {
                                        result.IsDisabled = true;

                                        continue;
                                    }
                                }

                                if (network.LinkConnectorsDict.ContainsKey(result.ToLink))
                                {
                                    var roadSegment = network.LinkConnectorsDict[result.ToLink];

                                    if (nodeIgnoreLinkDisplays.Contains($"{roadSegment.DisplayTypeID}"))
                                    {
                                        result.IsDisabled = true;

                                        continue;
                                    }
                                }
                            }

                            if (!string.IsNullOrEmpty(linkIdFilter))
                            {
                                // The same rule against the segment's own ID, compared as text, so
                                // entries match the ID stored on the segment found through the
                                // from or to link.
                                var nodeIgnoreLinks = linkIdFilter.Split(new string[] { ";|\r\n", "," }, StringSplitOptions.RemoveEmptyEntries);

                                if (network.LinkConnectorsDict.ContainsKey(result.FromLink))
                                {
                                    var roadSegment = network.LinkConnectorsDict[result.FromLink];

                                    if (nodeIgnoreLinks.Contains($"{roadSegment.ID}"))
                                    {
                                        result.IsDisabled = true;

                                        continue;
                                    }
                                }

                                if (network.LinkConnectorsDict.ContainsKey(result.ToLink))
                                {
                                    var roadSegment = network.LinkConnectorsDict[result.ToLink];

                                    if (nodeIgnoreLinks.Contains($"{roadSegment.ID}"))
                                    {
                                        result.IsDisabled = true;

                                        continue;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Only the exception message is shown, titled with the application title setting;
            // records already changed keep their changes.
            MessageBox.Show(e.Message, Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Undoes ApplyNodeFilters and the renames for records with a non-zero FromLink in one
    /// interval. Each record is re-enabled, and its from and to labels and vectors are derived
    /// again from its stored offsets with SnapDirection(false) and GetDirectionCode(false). Records
    /// with FromLink 0 are left alone, and labelLinks and directionLabels are not rebuilt here.
    /// </summary>
    public void ResetTurnDisplay(int timeInterval)
    {
        var results = GetTurnsTo(timeInterval);

        foreach (var r in results)
        {
            r.IsDisabled = false;

            r.SetFromVector(r.GetFromOffset().SnapDirection(false));
            // Each label is derived from the offset, not from the vector set beside it, so the
            // order of the two assignments on each side has no effect.
            r.FromDirectionLabel = r.GetFromOffset().GetDirectionCode(false);

            r.ToDirectionLabel = r.GetToOffset().GetDirectionCode(false);
            r.SetToVector(r.GetToOffset().SnapDirection(false));
        }
    }

    /// <summary>
    /// Renames one from label on this node's records, then moves the opposite label with it.
    /// Records whose from label is the opposite of oldLabel take the opposite of newLabel, but only
    /// if that opposite is not already a key of labelLinks. With an empty newLabel, each matching
    /// record instead gets a vector snapped from its own from offset with SnapDirection(true), and
    /// a label read back from that vector.
    /// </summary>
    public void RenameFromLabel(int timeInterval, string oldLabel, string newLabel)
    {
        var results = GetTurnsForNode(timeInterval);

        // Both opposite codes are computed before any record changes, so they reflect the labels
        // passed in.
        var wn = oldLabel.GetOppositeDirectionCode();
        string wn2 = string.Empty;

        if (!string.IsNullOrEmpty(newLabel))
        {
            wn2 = newLabel.GetOppositeDirectionCode();
        }

        foreach (var r in results)
        {
            if (r.FromDirectionLabel == oldLabel)
            {
                if (!string.IsNullOrEmpty(newLabel))
                {
                    r.FromDirectionLabel = newLabel;
                    r.SetFromVector(newLabel.GetDirectionVector());
                }
                else
                {
                    r.SetFromVector(r.GetFromOffset().SnapDirection(true));
                    r.FromDirectionLabel = r.GetFromVector().GetDirectionCode(false);

                    // With an empty newLabel, wn2 is overwritten for each matching record, so the
                    // last such record in enumeration order decides the opposite used below. If
                    // none matched, wn2 stays empty and the second loop changes nothing.
                    wn2 = r.FromDirectionLabel.GetOppositeDirectionCode();
                }
            }
        }

        // This loop re-runs the lazy query and sees the first loop's edits. labelLinks, though,
        // still holds the state of the last RebuildLabels, so the free-label test does not see the
        // rename made just above.
        foreach (var r in results)
        {
            if (r.FromDirectionLabel == wn)
            {
                if (!string.IsNullOrEmpty(wn2) && !GetLabelLinks().ContainsKey(wn2))
                {
                    r.FromDirectionLabel = wn2;
                    r.SetFromVector(wn2.GetDirectionVector());
                }
            }
        }
    }

    /// <summary>
    /// The same procedure on to labels; the free-label test for the opposite label uses
    /// directionLabels instead of labelLinks keys.
    /// </summary>
    public void RenameToLabel(int timeInterval, string oldLabel, string newLabel)
    {
        var results = GetTurnsForNode(timeInterval);

        var wn = oldLabel.GetOppositeDirectionCode();
        string wn2 = string.Empty;

        if (!string.IsNullOrEmpty(newLabel))
        {
            wn2 = newLabel.GetOppositeDirectionCode();
        }

        foreach (var r in results)
        {
            if (r.ToDirectionLabel == oldLabel)
            {
                if (!string.IsNullOrEmpty(newLabel))
                {
                    r.ToDirectionLabel = newLabel;
                    r.SetToVector(newLabel.GetDirectionVector());
                }
                else
                {
                    r.SetToVector(r.GetToOffset().SnapDirection(true));
                    r.ToDirectionLabel = r.GetToVector().GetDirectionCode(false);

                    wn2 = r.ToDirectionLabel.GetOppositeDirectionCode();
                }
            }
        }

        foreach (var r in results)
        {
            if (r.ToDirectionLabel == wn)
            {
                if (!string.IsNullOrEmpty(wn2) && !GetDirectionLabels().Contains(wn2))
                {
                    r.ToDirectionLabel = wn2;
                    r.SetToVector(wn2.GetDirectionVector());
                }
            }
        }
    }
    /// <summary>
    /// Collects distances along the link and returns the smallest. One comes from
    /// GetDistanceToSegment for the first polyline vertex inside the node polygon; more come from
    /// each polygon edge that a link segment crosses, measured along the link to the crossing.
    /// Returns (false, 0) when the link neither has a vertex inside nor crosses an edge. Example:
    /// vertex 3 inside at 40 and one crossing at 25 give (true, 25).
    /// </summary>
    public Tuple<bool, double> FindIntersectionDistance(LinkModel link)
    {
        List<double> list = new List<double>();

        for (int i = 0; i < link.GetPolyline().Count; i++)
        {
            var pa2 = link.GetPolyline()[i];

            if (RoadGeometry.IsPointInPolygon(pa2, GetPoints()))
            {
                list.Add(link.GetDistanceToSegment(i));

                // Only the first inside vertex counts; later vertices add nothing.
                break;
            }
        }

        // Edges are consecutive point pairs only, so the edge from the last point back to the
        // first is tested only if the list repeats its first point. The break below leaves just
        // the inner loop, so each edge adds at most one crossing, the one on the lowest-index link
        // segment.
        for (int i = 0; i < GetPoints().Count - 1; i++)
        {
            for (int j = 0; j < link.GetPolyline().Count - 1; j++)
            {
                var pa3 = RoadGeometry.IntersectSegments(GetPoints()[i], GetPoints()[i + 1], link.GetPolyline()[j],
                    link.GetPolyline()[j + 1]);

                if (pa3.HasValue)
                {
                    list.Add(link.GetDistanceAlong(j, pa3.Value));

                    break;
                }
            }
        }

        if (list.Count == 0)
        {
            return Tuple.Create(false, 0d);
        }
        else
        {
            return Tuple.Create(true, list.Min());
        }
    }

    /// <summary>
    /// Replaces LinkCosts with a new dictionary holding the minimum distance for each link that
    /// reaches the polygon; other links are left out. Two links with the same ID make Add throw
    /// ArgumentException, leaving a partly filled dictionary. It has to run before FindNearestLink,
    /// which reads the keys.
    /// </summary>
    public void CacheMinDistances(IEnumerable<LinkModel> links)
    {
        LinkCosts = new Dictionary<long, double>();

        foreach (LinkModel x in links)
        {
            Tuple<bool, double> tuple = FindIntersectionDistance(x);
            bool found = tuple.Item1;

            if (found)
            {
                LinkCosts.Add(x.ID, tuple.Item2);
            }
        }
    }

    /// <summary>
    /// Public field that starts empty; its keys decide which links FindNearestLink considers, while
    /// its distance values are not read there.
    /// </summary>
    public Dictionary<long, double> LinkCosts = new Dictionary<long, double>();

    /// <summary>
    /// Uses the polygon centroid as the reference point. For each link with an entry in LinkCosts,
    /// the three results of FindClosestSegment go into a PathNode through SetLanes, SetPoint and
    /// SetLoS. The node with the lowest LoS is returned, and ties keep input order because OrderBy
    /// is stable. Returns null when no given link is in LinkCosts, which includes every call made
    /// before CacheMinDistances.
    /// </summary>
    public PathNode FindNearestLink(IEnumerable<LinkModel> links)
    {
        var pa = RoadGeometry.GetCentroid(GetPoints());

        List<PathNode> list = new List<PathNode>();

        foreach (LinkModel x in links)
        {
            if (LinkCosts.ContainsKey(x.ID))
            {
                var lk = x.FindClosestSegment(pa);
                var node = new PathNode() { LinkID = x.ID };
                node.SetLanes(lk.Item1);
                node.SetPoint(lk.Item2);
                node.SetLoS(lk.Item3);
                list.Add(node);
            }
        }

        return list.OrderBy(x => x.GetLoS()).FirstOrDefault();
    }
}
