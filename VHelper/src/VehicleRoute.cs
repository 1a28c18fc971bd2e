/*
 * Describes a vehicle route from a start link through intermediate link and connector IDs to an
 * end link, with its stops, vehicle type, priority, weight, scale and departures. It exposes ID
 * and Name through INumberedItem. Path builds the full ID list, and ContainsLinkSequence searches
 * it for a contiguous run of IDs given as strings.
 */
using System.Collections.Generic;
using System.Globalization;

public sealed class VehicleRoute : INumberedItem
{
    /// <summary>
    /// Implemented explicitly, so Number and Name are reachable only through an INumberedItem
    /// reference.
    /// </summary>
    long INumberedItem.Number
    {
        get { return ID; }
    }

    string INumberedItem.Name
    {
        get { return Name; }
    }

    public long ID { get; set; }

    public string Name { get; set; } = string.Empty;

    public List<long> ComponentLinkConnector { get; set; } = new List<long>();

    public long StartLinkID { get; set; }

    public long EndLinkID { get; set; }

    public double EndDistance { get; set; }

    public List<long> ActiveStops { get; set; } = new List<long>();

    public List<RunParameters> Stops { get; set; } = new List<RunParameters>();

    public int VehicleType { get; set; }

    public int Priority { get; set; }

    public double Weight { get; set; }

    public int Kind { get; set; }

    public double Scale { get; set; } = 1d;

    public string Description { get; set; } = RuntimeGuard.Lookup(1924465128);

    public List<ScaleSetting> Departures { get; set; } = new List<ScaleSetting>();

    public int DepartureCount
    {
        get { return Departures.Count; }
    }

    public string VehicleTypeDisplay
    {
        // A vehicle type of 0 displays as empty text; other values use the current culture.
        get { return VehicleType == 0 ? string.Empty : VehicleType.ToString(CultureInfo.CurrentCulture); }
    }

    public List<long> Path
    {
        get
        {
            // A new list is built on each read, so editing it leaves the route unchanged.
            var path = new List<long> { StartLinkID };
            path.AddRange(ComponentLinkConnector);
            // The end link is left out only when it equals the start and there are no
            // intermediates. Start 5 with End 5 gives [5]; Start 5, [7], End 5 gives [5,7,5].
            if (EndLinkID != StartLinkID || ComponentLinkConnector.Count > 0)
            {
                path.Add(EndLinkID);
            }

            return path;
        }
    }

    /// <summary>
    /// IDs are compared as strings built with ToString. When includeEnds is false, only the
    /// intermediate IDs are searched.
    /// </summary>
    public bool ContainsLinkSequence(string[] sequence, bool includeEnds)
    {
        var ids = new List<string>();
        if (includeEnds)
        {
            ids.Add(StartLinkID.ToString());
        }

        foreach (long id in ComponentLinkConnector)
        {
            ids.Add(id.ToString());
        }

        if (includeEnds)
        {
            ids.Add(EndLinkID.ToString());
        }

        // Tries every start position where the whole sequence fits. For ids 1,2,3,4 and sequence
        // "2","3", start 0 fails and start 1 matches. An empty sequence, or one longer than the
        // IDs, returns false.
        for (int start = 0; start <= ids.Count - sequence.Length; start++)
        {
            for (int offset = 0; offset < sequence.Length; offset++)
            {
                if (sequence[offset] != ids[start + offset])
                {
                    break;
                }

                // Reaching the last element without a mismatch means the whole sequence matched.
                if (offset == sequence.Length - 1)
                {
                    return true;
                }
            }
        }

        return false;
    }
}
