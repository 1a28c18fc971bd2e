/*
 * Reads network files into VHelper.VISSIMNetwork objects and copies optional queue settings from
 * an XML node onto an evaluation object. LoadNetwork and LoadNetworkWithoutFreeze both go through
 * LoadNetworkCore, which picks a reader by the file's suffix and then runs a fixed series of
 * post-processing steps on the result. Its flag chooses between creating brushes through
 * BrushFactory and freezing the brushes and pens the display styles already hold. LoadInpNetwork
 * checks the path first, reads in Trafficframe mode and only combines link connectors.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;

internal static partial class NetworkLoader
{
    private static readonly Regex SegmentPattern = new Regex(StringTable.Lookup(114516558), RegexOptions.Compiled);

    private static readonly Regex LanePattern = new Regex(StringTable.Lookup(114516907), RegexOptions.Compiled);

    private static readonly Regex ConnectorPattern = new Regex(StringTable.Lookup(114516864), RegexOptions.Compiled);

    private static readonly Regex RoutePattern = new Regex(StringTable.Lookup(114516960), RegexOptions.Compiled);

    private static readonly Regex VolumePattern = new Regex(StringTable.Lookup(114516989), RegexOptions.Compiled);

    private static readonly Regex NodePattern = new Regex(StringTable.Lookup(114516778), RegexOptions.Compiled);

    /// <summary>
    /// Each attribute left out or blank sets its property to null, so earlier values on eval are
    /// overwritten rather than kept. Values are parsed with XmlConvert, which ignores the current
    /// culture; a present but malformed value throws instead of giving null.
    /// </summary>
    internal static void ReadQueueSettings(System.Xml.XmlNode node, VHelper.VISSIMEval eval)
    {
        string beginSpeedKey = StringTable.Lookup(114516837);
        string endSpeedKey = StringTable.Lookup(114516863);
        eval.QueueBeginSpeedKmh = NetworkLoader.ReadOptionalDouble(node, beginSpeedKey);
        eval.QueueEndSpeedKmh = NetworkLoader.ReadOptionalDouble(node, endSpeedKey);
        string maxClearanceKey = StringTable.Lookup(114516811);
        string maxLengthKey = StringTable.Lookup(114517159);
        eval.QueueMaxClearanceMeters = NetworkLoader.ReadOptionalDouble(node, maxClearanceKey);
        eval.QueueMaxLengthMeters = NetworkLoader.ReadOptionalDouble(node, maxLengthKey);
        string segmentStartKey = StringTable.Lookup(114517170);
        eval.NodeDelaySegmentStartMeters = NetworkLoader.ReadOptionalDouble(node, segmentStartKey);
        string adjacentLanesKey = StringTable.Lookup(114517141);
        string adjacentLanesText = node.Attributes[adjacentLanesKey]?.Value;
        VHelper.VISSIMEval target = eval;
        bool? considerAdjacentLanes;
        if (!string.IsNullOrWhiteSpace(adjacentLanesText))
        {
            // XmlConvert.ToBoolean accepts "true", "false", "1" and "0", with surrounding
            // whitespace allowed.
            considerAdjacentLanes = new bool?(XmlConvert.ToBoolean(adjacentLanesText));
        }
        else
        {
            considerAdjacentLanes = default(bool?);
        }
        target.QueueConsiderAdjacentLanes = considerAdjacentLanes;
    }

    /// <summary>
    /// Returns null when the attribute is missing or holds only whitespace, so "  " gives null
    /// while "12.5" gives 12.5.
    /// </summary>
    private static double? ReadOptionalDouble(System.Xml.XmlNode node, string attributeName)
    {
        string text = node.Attributes[attributeName]?.Value;
        double? result;
        if (!string.IsNullOrWhiteSpace(text))
        {
            result = new double?(XmlConvert.ToDouble(text));
        }
        else
        {
            result = default(double?);
        }
        return result;
    }

    public static VHelper.VISSIMNetwork LoadNetwork(string filePath, Action<string> progress)
    {
        VHelper.VISSIMNetwork result;
        VHelper.VISSIMNetwork network = NetworkLoader.LoadNetworkCore(filePath, progress, true);
        result = network;
        return result;
    }

    internal static VHelper.VISSIMNetwork LoadNetworkWithoutFreeze(string filePath, Action<string> progress)
    {
        VHelper.VISSIMNetwork result;
        VHelper.VISSIMNetwork network = NetworkLoader.LoadNetworkCore(filePath, progress, false);
        result = network;
        return result;
    }

    /// <summary>
    /// The caller's flag decides whether brushes are created for the network or existing ones are
    /// frozen.
    /// </summary>
    private static VHelper.VISSIMNetwork LoadNetworkCore(string filePath, Action<string> progress, bool createBrushes)
    {
        VHelper.VISSIMNetwork result;
        VHelper.VISSIMNetwork network;
        // Paths with the matching suffix go through LoadNetwork2 and have their partial routings
        // moved; all others go through LoadNetworkFile in Vissim mode. Either reader returning
        // null ends the load with null before any post-processing.
        if (filePath.EndsWith(StringTable.Lookup(114517236), StringComparison.OrdinalIgnoreCase))
        {
            if (progress != null)
            {
                progress(StringTable.Lookup(114517242));
            }
            network = NetworkLoader.LoadNetwork2(filePath, progress);
            if (network == null)
            {
                result = null;
                return result;
            }
            network.MovePartialRoutings_InpFormat();
        }
        else
        {
            network = NetworkLoader.LoadNetworkFile(filePath, LoadMode.Vissim, progress);
            if (network == null)
            {
                result = null;
                return result;
            }
        }
        if (progress != null)
        {
            progress(StringTable.Lookup(114516999));
        }
        // Both reader paths reach these steps, which run once each in this order on the loaded
        // network.
        network.CombineLinkConnectors();
        network.SetupCenterLinePoints();
        network.ClearVolumeByVehicleType();
        network.InheritLinkTypeIDs();
        network.RebuildAllLinkConnections();
        network.SetupPartialRoutes();
        network.SetLinkConnectors_Label_Point_Vector();
        if (createBrushes)
        {
            CorridorEditor.BrushFactory.InitializeBrushes(network);
        }
        else
        {
            // Freezing makes each WPF brush and pen read-only and usable from other threads;
            // styles without a fill brush or outline pen are skipped, as are items already frozen.
            foreach (DisplayStyle current in network.DisplayTypes.Values)
            {
                if (current.GetFillBrush() != null && !current.GetFillBrush().IsFrozen)
                {
                    current.GetFillBrush().Freeze();
                }
                if (current.GetOutlinePen() != null && !current.GetOutlinePen().IsFrozen)
                {
                    current.GetOutlinePen().Freeze();
                }
            }
        }
        result = network;
        return result;
    }

    public static VHelper.VISSIMNetwork LoadInpNetwork(string filePath)
    {
        // Null, empty or whitespace paths and paths without the expected suffix throw
        // ArgumentException before any file is read.
        if (string.IsNullOrWhiteSpace(filePath))
        {
            throw new ArgumentException(StringTable.Lookup(114517114), StringTable.Lookup(114517423));
        }
        if (!filePath.EndsWith(StringTable.Lookup(114369058), StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException(StringTable.Lookup(114517428), StringTable.Lookup(114517494));
        }
        // No progress callback is passed, and a null result from the reader is returned as it is,
        // with no further steps.
        VHelper.VISSIMNetwork network = NetworkLoader.LoadNetworkFile(filePath, LoadMode.Trafficframe, null);
        if (network != null)
        {
            network.CombineLinkConnectors();
        }
        return network;
    }
}
