/*
 * Groups several independent types: a titled holder for two lists of choice items, two component
 * buffers of per-slot detector and per-phase signal state, a gzip-compressed file payload with
 * metadata and checksum checks, and corridor helpers over a network. The two buffers derive from
 * ComponentBase, and each overrides Initialize to reset its arrays and lists in place.
 * CompressedPayload is built by Create, checked by Validate and read back through
 * OpenPayloadStream, all against the same compressed byte array and checksum.
 * FreewayCorridorHelper turns each path's connector sequence into an ordered, de-duplicated list
 * of node IDs and resolves per-intersection display overrides.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;

/// <summary>
/// Holds a title, an expansion flag and two item lists; the lists are readonly and created once, so
/// callers change their contents through Left and Right rather than replacing them.
/// </summary>
public sealed class TitledLinkGroup
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string title;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool isExpanded;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly List<ChoiceItem> left = new List<ChoiceItem>();
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly List<ChoiceItem> right = new List<ChoiceItem>();

    public TitledLinkGroup()
    {
    }

    public string Title
    {
        get { return title; }
        set { title = value; }
    }

    /// <summary>
    /// False for a null or empty title; a whitespace-only title still counts as present.
    /// </summary>
    public bool HasTitle
    {
        get { return !string.IsNullOrEmpty(Title); }
    }

    public bool IsExpanded
    {
        get { return isExpanded; }
        set { isExpanded = value; }
    }

    public List<ChoiceItem> Left
    {
        get { return left; }
    }

    public List<ChoiceItem> Right
    {
        get { return right; }
    }
}

/// <summary>
/// Keeps five parallel lists of 16-element bool arrays, one array per slot, with slotCount slots in
/// each list after construction.
/// </summary>
public sealed class DetectorStateBuffer : ComponentBase
{
    private List<bool[]> upperMasks;
    private List<bool[]> middleMasks;
    private List<bool[]> lowerMasks;
    private List<bool[]> leftMasks;
    private List<bool[]> rightMasks;
    private int highestIndex;

    public DetectorStateBuffer()
    {
        upperMasks = new List<bool[]>();
        middleMasks = new List<bool[]>();
        lowerMasks = new List<bool[]>();
        leftMasks = new List<bool[]>();
        rightMasks = new List<bool[]>();
        // Each slot gets its own new array, so writing to one slot's mask never changes another
        // slot.
        for (int i = 0; i < slotCount; i++)
        {
            upperMasks.Add(new bool[16]);
            middleMasks.Add(new bool[16]);
            lowerMasks.Add(new bool[16]);
            leftMasks.Add(new bool[16]);
            rightMasks.Add(new bool[16]);
        }

        highestIndex = 0;
    }

    /// <summary>
    /// Static and shared by all instances; GetSlotCount keeps reporting it even after Initialize
    /// empties the lists or a setter installs a list of another length.
    /// </summary>
    private static int slotCount = 10;

    /// <summary>
    /// Each setter stores the caller's list reference, so the buffer and the caller share that list
    /// from then on.
    /// </summary>
    internal void SetUpperMasks(List<bool[]> value)
    {
        upperMasks = value;
    }

    public List<bool[]> GetUpperMasks()
    {
        return upperMasks;
    }

    internal void SetMiddleMasks(List<bool[]> value)
    {
        middleMasks = value;
    }

    public List<bool[]> GetMiddleMasks()
    {
        return middleMasks;
    }

    internal void SetLowerMasks(List<bool[]> value)
    {
        lowerMasks = value;
    }

    public List<bool[]> GetLowerMasks()
    {
        return lowerMasks;
    }

    internal void SetLeftMasks(List<bool[]> value)
    {
        leftMasks = value;
    }

    public List<bool[]> GetLeftMasks()
    {
        return leftMasks;
    }

    internal void SetRightMasks(List<bool[]> value)
    {
        rightMasks = value;
    }

    public List<bool[]> GetRightMasks()
    {
        return rightMasks;
    }

    public int GetSlotCount()
    {
        return slotCount;
    }

    /// <summary>
    /// Only ever raises the stored value: with highestIndex at 5, passing 3 leaves it at 5 and
    /// passing 7 sets it to 7. Since it starts at 0, a negative index is never stored.
    /// </summary>
    public void SetHighestIndex(int index)
    {
        if (index <= highestIndex)
        {
            return;
        }

        highestIndex = index;
    }

    public int GetHighestIndex()
    {
        return highestIndex;
    }

    /// <summary>
    /// Clears the lists in place, so any holder of a returned list reference also sees it empty,
    /// and the lists hold no slots until refilled. highestIndex is left as it was.
    /// </summary>
    internal override void Initialize()
    {
        GetUpperMasks().Clear();
        GetMiddleMasks().Clear();
        GetLowerMasks().Clear();
        GetRightMasks().Clear();
        GetLeftMasks().Clear();
    }
}

/// <summary>
/// Carries a file's gzip-compressed bytes together with name, version, content type, zone offsets,
/// creation time and a checksum taken over the compressed bytes, not the source file.
/// </summary>
internal sealed class CompressedPayload
{
    internal string archiveName;
    internal string archiveVersion;
    internal string contentType;
    internal string zoneOffsets;
    internal string checksum;
    internal DateTime createdUtc;
    internal byte[] payload;
    internal bool isFlagged;

    public CompressedPayload()
    {
    }

    /// <summary>
    /// Returns the Base64 form of the SHA-256 digest; the 32-byte digest always becomes a
    /// 44-character string, and an empty array still produces a digest.
    /// </summary>
    internal static string ComputeChecksum(byte[] bytes)
    {
        using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create())
        {
            return Convert.ToBase64String(sha.ComputeHash(bytes));
        }
    }

    internal static CompressedPayload Create(
        string path,
        string name,
        string version,
        string offsets)
    {
        using (System.IO.MemoryStream compressedOutput = new System.IO.MemoryStream())
        {
            // leaveOpen is true, so disposing the gzip stream at the end of this block flushes the
            // gzip footer without closing compressedOutput; ToArray runs only after that, so the
            // bytes form a complete gzip stream.
            using (System.IO.Compression.GZipStream compressionStream = new System.IO.Compression.GZipStream(compressedOutput, System.IO.Compression.CompressionMode.Compress, true))
            using (System.IO.FileStream source = System.IO.File.OpenRead(path))
            {
                source.CopyTo(compressionStream);
            }

            byte[] compressedBytes = compressedOutput.ToArray();
            // The content type is one table value when the file extension matches a table entry
            // case-insensitively and the other otherwise; a null offsets argument becomes an empty
            // string, so Validate's null check passes and no offset entries are checked.
            return new CompressedPayload
            {
                archiveName = name,
                archiveVersion = version,
                zoneOffsets = offsets ?? string.Empty,
                contentType = System.IO.Path.GetExtension(path).Equals(StringTable.Lookup(114456253), StringComparison.OrdinalIgnoreCase) ? StringTable.Lookup(114449980) : StringTable.Lookup(114449974),
                createdUtc = DateTime.UtcNow,
                payload = compressedBytes,
                checksum = ComputeChecksum(compressedBytes)
            };
        }
    }

    /// <summary>
    /// Throws InvalidDataException when the name or version is empty, the offsets are null, the
    /// content type is not one of the two values Create can assign, the payload is empty, or the
    /// recomputed checksum differs from the stored one.
    /// </summary>
    internal void Validate()
    {
        if (string.IsNullOrEmpty(archiveName) || string.IsNullOrEmpty(archiveVersion) || zoneOffsets == null ||
            (contentType != StringTable.Lookup(114449974) &&
             contentType != StringTable.Lookup(114449980)) ||
            payload == null || payload.Length == 0 ||
            checksum != ComputeChecksum(payload))
        {
            throw new System.IO.InvalidDataException(StringTable.Lookup(114449922));
        }

        IEnumerable<string> entries = GetZoneOffsetEntries();

        // Each entry must be two invariant-culture integers separated by a comma, with the first
        // in [-18000, 18000) and the second in [-36000, 36000). For example "3600,-7200" passes,
        // while "18000,0" fails because the upper bounds are exclusive and "1,2,3" fails on the
        // part count. A trailing semicolon yields an empty entry, which splits into one part and
        // fails.
        foreach (string entry in entries)
        {
            string[] parts = entry.Split(',');
            int first;
            int second;
            if (parts.Length != 2 || !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out first) ||
                !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out second) ||
                first < -18000 || first >= 18000 || second < -36000 ||
                second >= 36000)
            {
                throw new System.IO.InvalidDataException(StringTable.Lookup(114450361));
            }
        }
    }

    /// <summary>
    /// The caller owns the returned stream and must dispose it; because leaveOpen is not set,
    /// disposing it also closes the inner MemoryStream.
    /// </summary>
    internal System.IO.Stream OpenPayloadStream()
    {
        return new System.IO.Compression.GZipStream(new System.IO.MemoryStream(payload, false), System.IO.Compression.CompressionMode.Decompress);
    }

    /// <summary>
    /// Returns an empty sequence for null or empty offsets; otherwise every semicolon-separated
    /// piece is kept, including empty ones.
    /// </summary>
    internal IEnumerable<string> GetZoneOffsetEntries()
    {
        IEnumerable<string> entries;
        if (!string.IsNullOrEmpty(zoneOffsets))
        {
            IEnumerable<string> split = zoneOffsets.Split(';');
            entries = split;
        }
        else
        {
            entries = Enumerable.Empty<string>();
        }

        return entries;
    }
}

/// <summary>
/// Derives from InvalidOperationException, so handlers catching that base type also catch this one.
/// </summary>
internal sealed class ValidationFailureException : InvalidOperationException
{
    internal ValidationFailureException(string message)
        : base(message)
    {
    }
}

internal static class FreewayCorridorHelper
{
    /// <summary>
    /// Paths that are null or have a blank sequence are skipped. A single unparsable token empties
    /// that path's connector list, so the network is queried with no connectors for it. Node IDs
    /// keep their first-seen order across paths: if path A yields 4, 7, 9 and path B yields 9, 12,
    /// the result is 4, 7, 9, 12.
    /// </summary>
    internal static List<long> GetCorridorNodeIds(VISSIMNetwork Network, FreewayCorridorDefinition Corridor)
    {
        List<long> orderedNodeIDs = new List<long>();
        HashSet<long> seenNodeIDs = new HashSet<long>();

        foreach (FreewayPathDefinition path in Corridor.Paths)
        {
            if (string.IsNullOrWhiteSpace(path?.LinkConnectorSequence))
            {
                continue;
            }

            List<long> connectorIDs = new List<long>();

            foreach (string token in path.LinkConnectorSequence.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!long.TryParse(token, out long connectorID))
                {
                    connectorIDs.Clear();
                    break;
                }

                connectorIDs.Add(connectorID);
            }

            foreach (long nodeID in Network.GetOrderedNodeIDsAlongPath(connectorIDs))
            {
                bool added = seenNodeIDs.Add(nodeID);
                if (added)
                {
                    orderedNodeIDs.Add(nodeID);
                }
            }
        }

        return orderedNodeIDs;
    }

    /// <summary>
    /// True only when the node data and its dictionary exist and at least one value in it is
    /// non-null.
    /// </summary>
    public static bool HasDisplayOverrides(NodeTurnData NodeData)
    {
        return NodeData?.GetNodesById() != null && NodeData.GetNodesById().Values.Any(Node => Node != null);
    }

    /// <summary>
    /// Null node data counts as not displayed; otherwise the key is a table prefix followed by the
    /// node ID, and the decision passes to IsOverrideDisplayed.
    /// </summary>
    public static bool IsSegmentDisplayed(FreewayCorridorDefinition Corridor, NodeTurnData NodeData)
    {
        bool Result;

        if (NodeData == null)
        {
            Result = false;
            return Result;
        }

        Result = IsOverrideDisplayed(Corridor, StringTable.Lookup(114315461) + NodeData.NodeId.ToString());
        return Result;
    }

    /// <summary>
    /// A blank key, a null corridor or override list, or no matching override all give true. When
    /// several overrides match the key case-insensitively, LastOrDefault makes the last one decide.
    /// </summary>
    public static bool IsOverrideDisplayed(FreewayCorridorDefinition Corridor, string IntersectionKey)
    {
        if (string.IsNullOrWhiteSpace(IntersectionKey))
        {
            return true;
        }

        var displayOverride = Corridor?.ArterialIntersectionDisplayOverrides?.LastOrDefault(OverrideItem => string.Equals(OverrideItem.AccessPointKey, IntersectionKey, StringComparison.OrdinalIgnoreCase));
        return displayOverride == null || displayOverride.IsDisplayed;
    }

    /// <summary>
    /// Keeps only IDs found in Network.Nodes; the resulting set does not keep the corridor order.
    /// </summary>
    public static HashSet<long> GetCorridorNodeSet(VISSIMNetwork Network, FreewayCorridorDefinition Corridor)
    {
        return new HashSet<long>(GetCorridorNodeIds(Network, Corridor).Where(nodeID => Network.Nodes.ContainsKey(nodeID)));
    }
}

/// <summary>
/// Holds eight per-phase entries in each array, three per-phase lists of 16-element flag arrays,
/// and three link IDs per phase, with phase i using 301+i, 311+i and 321+i.
/// </summary>
public sealed class PhaseStateBuffer : ComponentBase
{
    private List<bool[]> upperFlags;
    private List<bool[]> middleFlags;
    private List<bool[]> lowerFlags;
    private double[] greenSeconds;
    private double[] clearSeconds;
    private int[] travelTime;
    private int[] travelTimes;
    private int[] counts;
    private int[] queueLengths;
    private int[] activeFlags;
    private int[] delays;
    private int[] stopCounts;
    private int[] spillbacks;
    private int[] firstLinkIds;
    private int[] secondLinkIds;
    private int[] thirdLinkIds;
    /// <summary>
    /// Public field holding 24 IDs interleaved per phase: 301, 311, 321, then 302, 312, 322, and so
    /// on.
    /// </summary>
    public List<int> LinkIds;
    private bool[] enabled;

    public PhaseStateBuffer()
    {
        upperFlags = new List<bool[]>();
        middleFlags = new List<bool[]>();
        lowerFlags = new List<bool[]>();
        greenSeconds = new double[8];
        clearSeconds = new double[8];
        travelTime = new int[8];
        travelTimes = new int[8];
        counts = new int[8];
        queueLengths = new int[8];
        activeFlags = new int[8];
        delays = new int[8];
        stopCounts = new int[8];
        spillbacks = new int[8];
        firstLinkIds = new int[8];
        secondLinkIds = new int[8];
        thirdLinkIds = new int[8];
        LinkIds = new List<int>();
        enabled = new bool[8];
        // Seeds every phase as active with its three link IDs; phase 2, for example, gets 303, 313
        // and 323.
        int index = 0;
        while (index < 8)
        {
            activeFlags[index] = 1;
            firstLinkIds[index] = 301 + index;
            secondLinkIds[index] = 311 + index;
            thirdLinkIds[index] = 321 + index;
            LinkIds.Add(firstLinkIds[index]);
            LinkIds.Add(secondLinkIds[index]);
            LinkIds.Add(thirdLinkIds[index]);
            upperFlags.Add(new bool[16]);
            middleFlags.Add(new bool[16]);
            lowerFlags.Add(new bool[16]);
            index++;
        }
    }

    /// <summary>
    /// Setters store the caller's reference, so an array installed here may differ in length from 8
    /// and is shared with the caller.
    /// </summary>
    internal void SetUpperFlags(List<bool[]> value)
    {
        upperFlags = value;
    }

    public List<bool[]> GetUpperFlags()
    {
        return upperFlags;
    }

    internal void SetMiddleFlags(List<bool[]> value)
    {
        middleFlags = value;
    }

    public List<bool[]> GetMiddleFlags()
    {
        return middleFlags;
    }

    internal void SetLowerFlags(List<bool[]> value)
    {
        lowerFlags = value;
    }

    public List<bool[]> GetLowerFlags()
    {
        return lowerFlags;
    }

    internal void SetGreenSeconds(double[] value)
    {
        greenSeconds = value;
    }

    public double[] GetGreenSeconds()
    {
        return greenSeconds;
    }

    internal void SetClearSeconds(double[] value)
    {
        clearSeconds = value;
    }

    public double[] GetClearSeconds()
    {
        return clearSeconds;
    }

    /// <summary>
    /// TravelTime is a separate array from travelTimes; Initialize clears both of them.
    /// </summary>
    public int[] TravelTime
    {
        get { return travelTime; }
        internal set { travelTime = value; }
    }

    internal void SetTravelTimes(int[] value)
    {
        travelTimes = value;
    }

    public int[] GetTravelTimes()
    {
        return travelTimes;
    }

    internal void SetCounts(int[] value)
    {
        counts = value;
    }

    public int[] GetCounts()
    {
        return counts;
    }

    internal void SetQueueLengths(int[] value)
    {
        queueLengths = value;
    }

    public int[] GetQueueLengths()
    {
        return queueLengths;
    }

    internal void SetActiveFlags(int[] value)
    {
        activeFlags = value;
    }

    public int[] GetActiveFlags()
    {
        return activeFlags;
    }

    internal void SetDelays(int[] value)
    {
        delays = value;
    }

    public int[] GetDelays()
    {
        return delays;
    }

    internal void SetStopCounts(int[] value)
    {
        stopCounts = value;
    }

    public int[] GetStopCounts()
    {
        return stopCounts;
    }

    internal void SetSpillbacks(int[] value)
    {
        spillbacks = value;
    }

    public int[] GetSpillbacks()
    {
        return spillbacks;
    }

    internal void SetFirstLinkIds(int[] value)
    {
        firstLinkIds = value;
    }

    public int[] GetFirstLinkIds()
    {
        return firstLinkIds;
    }

    internal void SetSecondLinkIds(int[] value)
    {
        secondLinkIds = value;
    }

    public int[] GetSecondLinkIds()
    {
        return secondLinkIds;
    }

    internal void SetThirdLinkIds(int[] value)
    {
        thirdLinkIds = value;
    }

    public int[] GetThirdLinkIds()
    {
        return thirdLinkIds;
    }

    internal void SetEnabled(bool[] value)
    {
        enabled = value;
    }

    public bool[] GetEnabled()
    {
        return enabled;
    }

    /// <summary>
    /// Zeroes every array and clears the three flag lists, then re-seeds activeFlags, the three
    /// link-ID arrays and LinkIds with the constructor's pattern. Unlike construction, the flag
    /// lists are not refilled, so they stay empty, and every enabled entry ends up false.
    /// </summary>
    internal override void Initialize()
    {
        Array.Clear(activeFlags, 0, activeFlags.Length);
        Array.Clear(queueLengths, 0, queueLengths.Length);
        Array.Clear(greenSeconds, 0, greenSeconds.Length);
        Array.Clear(clearSeconds, 0, clearSeconds.Length);
        Array.Clear(travelTime, 0, travelTime.Length);
        Array.Clear(travelTimes, 0, travelTimes.Length);
        Array.Clear(delays, 0, delays.Length);
        Array.Clear(stopCounts, 0, stopCounts.Length);
        Array.Clear(counts, 0, counts.Length);
        Array.Clear(spillbacks, 0, spillbacks.Length);
        Array.Clear(firstLinkIds, 0, firstLinkIds.Length);
        Array.Clear(secondLinkIds, 0, secondLinkIds.Length);
        Array.Clear(thirdLinkIds, 0, thirdLinkIds.Length);
        Array.Clear(enabled, 0, enabled.Length);
        upperFlags.Clear();
        middleFlags.Clear();
        lowerFlags.Clear();
        LinkIds.Clear();
        int clearIndex = 0;
        // The bound comes from activeFlags.Length, so the three link-ID arrays must be at least
        // that long, or the indexing throws IndexOutOfRangeException.
        while (clearIndex < activeFlags.Length)
        {
            activeFlags[clearIndex] = 1;
            firstLinkIds[clearIndex] = 301 + clearIndex;
            secondLinkIds[clearIndex] = 311 + clearIndex;
            thirdLinkIds[clearIndex] = 321 + clearIndex;
            LinkIds.Add(firstLinkIds[clearIndex]);
            LinkIds.Add(secondLinkIds[clearIndex]);
            LinkIds.Add(thirdLinkIds[clearIndex]);
            clearIndex++;
        }
    }
}
