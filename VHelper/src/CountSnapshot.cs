/*
 * Holds one count reading: a timestamp and a map from a vehicle label to an integer count. The map
 * is exposed by reference, so callers can edit it in place or replace it whole.
 */
using System;
using System.Collections.Generic;

public sealed class CountSnapshot
{
    private DateTime timestamp;

    private Dictionary<string, int> vehicles = new Dictionary<string, int>();

    public CountSnapshot()
    {
    }

    public DateTime GetTimestamp()
    {
        return timestamp;
    }

    public void SetTimestamp(DateTime value)
    {
        timestamp = value;
    }

    public Dictionary<string, int> Vehicles
    {
        get
        {
            return vehicles;
        }
        set
        {
            vehicles = value;
        }
    }
}
