/*
 * Holds mutable time-window settings: start and end times, a slot, optional limits, flags,
 * per-link volumes and offsets, and a nested settings object. Every accessor only reads or writes
 * its field, with no validation or derived value.
 */
using System.Collections.Generic;

public sealed class TimeWindowSettings
{
    private int startTime;
    private int endTime;
    private int slot;
    /// <summary>
    /// The nullable fields start null, and their setters accept null, so null means no value is
    /// set.
    /// </summary>
    private int? optionalLimit;
    private long? optionalId;
    private int? optionalCount;
    private bool enabled;
    private bool active;
    private int? optionalMin;
    private int? optionalMax;
    /// <summary>
    /// Starts null and may hold another instance of this same type.
    /// </summary>
    private TimeWindowSettings demand;
    /// <summary>
    /// These two collections are created once and never replaced; their getters return the live
    /// instances, so callers change them in place and every holder of this object sees the change.
    /// </summary>
    private readonly Dictionary<long, int> linkVolumes = new Dictionary<long, int>();
    private readonly HashSet<long> seenLinks = new HashSet<long>();
    /// <summary>
    /// Unlike the collections above, offsets can be replaced through SetOffsets, which stores the
    /// given reference as is, null included.
    /// </summary>
    private Dictionary<long, int> offsets = new Dictionary<long, int>();

    /// <summary>
    /// Nothing ties EndTime to StartTime, so either order is kept.
    /// </summary>
    public int StartTime
    {
        get { return startTime; }
        set { startTime = value; }
    }

    public int EndTime
    {
        get { return endTime; }
        set { endTime = value; }
    }

    public int GetSlot()
    {
        return slot;
    }

    public void SetSlot(int value)
    {
        slot = value;
    }

    public int? GetOptionalLimit()
    {
        return optionalLimit;
    }

    public void SetOptionalLimit(int? value)
    {
        optionalLimit = value;
    }

    public long? GetOptionalId()
    {
        return optionalId;
    }

    public void SetOptionalId(long? value)
    {
        optionalId = value;
    }

    public int? GetOptionalCount()
    {
        return optionalCount;
    }

    public void SetOptionalCount(int? value)
    {
        optionalCount = value;
    }

    public bool GetEnabled()
    {
        return enabled;
    }

    public void SetEnabled(bool value)
    {
        enabled = value;
    }

    public bool GetActive()
    {
        return active;
    }

    public void SetActive(bool value)
    {
        active = value;
    }

    public int? GetOptionalMin()
    {
        return optionalMin;
    }

    public void SetOptionalMin(int? value)
    {
        optionalMin = value;
    }

    public int? GetOptionalMax()
    {
        return optionalMax;
    }

    public void SetOptionalMax(int? value)
    {
        optionalMax = value;
    }

    public Dictionary<long, int> GetLinkVolumes()
    {
        return linkVolumes;
    }

    public HashSet<long> GetSeenLinks()
    {
        return seenLinks;
    }

    public TimeWindowSettings Demand
    {
        get { return demand; }
        set { demand = value; }
    }

    public Dictionary<long, int> GetOffsets()
    {
        return offsets;
    }

    public void SetOffsets(Dictionary<long, int> value)
    {
        offsets = value;
    }
}
