// The connector's second set of accessors, from another version: they read and write the same
// values as StartDistance, StartTick, EndDistance, EndTick and Counts.
using System;
using System.Collections.Generic;
using System.Linq;

public sealed partial class SegmentProfile
{
    /// <summary>
    /// Set by FindNearestNode through UpdateIntervalPath and read by ComputeSpeedLimit through
    /// GetApproach, so the approach must be chosen before the speed is computed.
    /// </summary>
    private ApproachDistance _interval_path;

    private int? _interval_link_type;

    /// <summary>
    /// Written only by ComputeSpeedLimit.
    /// </summary>
    private double _speed_mps;

    /// <summary>
    /// The approach that governs the connector's speed; FindNearestNode chooses it.
    /// </summary>
    public ApproachDistance GetApproach()
    {
        return this._interval_path;
    }

    public void UpdateIntervalPath(ApproachDistance value)
    {
        this._interval_path = value;
    }

    /// <summary>
    /// The vehicle class whose speed the connector takes; null takes the slowest of all classes.
    /// </summary>
    public int? GetIntervalLinkType()
    {
        return this._interval_link_type;
    }

    public void UpdateSpeedMPS(double value)
    {
        this._speed_mps = value;
    }

    public double GetPosition()
    {
        return this._start_distance;
    }

    public void SetPosition(double value)
    {
        this._start_distance = value;
    }

    /// <summary>
    /// The value doubles as the key into GetNetwork().Links when FindNearestNode falls back to the
    /// network link.
    /// </summary>
    public long GetLinkId()
    {
        return this._start_tick;
    }

    public void SetLinkId(long value)
    {
        this._start_tick = value;
    }

    public double GetSpeed()
    {
        return this._end_distance;
    }

    public void SetSpeed(double value)
    {
        this._end_distance = value;
    }

    public long GetSourceId()
    {
        return this._end_tick;
    }

    public void SetSourceId(long value)
    {
        this._end_tick = value;
    }

    /// <summary>
    /// Returns the stored dictionary itself, so a caller's changes are seen by the segment.
    /// </summary>
    public Dictionary<int, int> GetLaneSpeeds()
    {
        return this._counts;
    }

    public void SetLaneSpeeds(Dictionary<int, int> value)
    {
        this._counts = value;
    }

    /// <summary>
    /// Requires both lane lists to be non-empty. A lane number below the first lane at that end
    /// becomes the new first lane, and NumofLanes can only shrink: with from-lanes [3, 4, 5] and
    /// lane 4, NumofLanes becomes min(3, 4 - 3 + 1) = 2.
    /// </summary>
    public void UpdateLanes(int laneNumber, ConnectorEnd end)
    {
        if (end == ConnectorEnd.From)
        {
            if (GetFromLanes()[0] > laneNumber) GetFromLanes()[0] = laneNumber;
            NumofLanes = System.Math.Min(NumofLanes, laneNumber - GetFromLanes()[0] + 1);
        }
        else
        {
            if (GetToLanes()[0] > laneNumber) GetToLanes()[0] = laneNumber;
            NumofLanes = System.Math.Min(NumofLanes, laneNumber - GetToLanes()[0] + 1);
        }

        // Lane widths are trimmed from the end so their count never exceeds the new lane count.
        while (GetLanewidths().Count > NumofLanes)
        {
            GetLanewidths().RemoveAt(GetLanewidths().Count - 1);
        }

        // Both lists are rebuilt as consecutive numbers from their first entries, so any gaps are
        // lost and both ends keep the same length.
        var startId = GetFromLanes()[0];
        var endId = GetToLanes()[0];
        GetFromLanes().Clear();
        GetToLanes().Clear();

        for (var i = 1; i <= NumofLanes; i++)
        {
            GetFromLanes().Add(startId++);
            GetToLanes().Add(endId++);
        }
    }

    public void MoveVertex(int laneId, System.Windows.Vector arrowVector, double angle, OffsetSide side)
    {
        // The 2D point is moved first because the 3D point then copies its new X and Y while
        // keeping its own Z.
        GetPolyline()[laneId] = RoadGeometry.OffsetPointByMode(GetPolyline()[laneId], arrowVector, angle, side);
        GetPoints3D()[laneId] = new Coordinate(GetPolyline()[laneId].X, GetPolyline()[laneId].Y, GetPoints3D()[laneId].GetZ());
    }

    public void ComputeSpeedLimit()
    {
        var approach = GetApproach();
        var speed = 0.0;
        var pathLinkId = 0;
        // Without an approach, speed stays 0.
        var displayType = TimeSeriesMath.ToDisplayType(GetIntervalLinkType());
        VehicleCounts counts = null;

        if (approach != null)
        {
            counts = approach.GetRouteSlots();
            // This branch takes the lowest average speed among the distributions that the
            // approach's counts refer to, starting from 500.0. With distributions averaging 13.9
            // and 8.3 it yields 8.3; with no matching distribution it stays 500.0.
            if (displayType == StringTable.Lookup(114306337))
            {
                var initialSpeed = 500.0;
                if (counts != null)
                {
                    foreach (var item in counts.GetCounts())
                    {
                        if (GetNetwork().SpeedDistributions.ContainsKey(item.Value) && initialSpeed > GetNetwork().SpeedDistributions[item.Value].GetAverageSpeed())
                        {
                            initialSpeed = GetNetwork().SpeedDistributions[item.Value].GetAverageSpeed();
                        }
                    }
                }
                speed = initialSpeed;
            }
            else if (counts != null)
            {
                // The display type is parsed as an integer to pick the count; if no distribution
                // has that key, speed stays 0.
                pathLinkId = counts[Convert.ToInt32(displayType)];
                if (GetNetwork().SpeedDistributions.ContainsKey(pathLinkId))
                {
                    speed = GetNetwork().SpeedDistributions[pathLinkId].GetAverageSpeed();
                }
            }
        }

        UpdateSpeedMPS(speed);
    }

    public void FindNearestNode()
    {
        ApproachDistance nearest = null;

        // Scores each approach by a gap: the first by its own distance, the last by Length minus
        // its distance, and the ones between by the distance from the previous approach. The
        // highest score wins, and ties keep the earlier one. With Length 100 and distances 10, 40,
        // 70, the scores are 10, 30, 30, so index 1 is chosen.
        if (GetApproaches().Count > 0)
        {
            double track = 0;
            var j = 0;
            var i = 0;
            foreach (var item in GetApproaches())
            {
                // With one approach, index 0 is also the last, but the first branch wins, so that
                // approach is chosen.
                if (i == 0)
                {
                    j = i;
                    track = item.Value.Distance;
                }
                else if (i == GetApproaches().Count - 1)
                {
                    if (track < Length - item.Value.Distance)
                    {
                        track = Length - item.Value.Distance;
                        j = i;
                    }
                }
                else
                {
                    if (i > 0)
                    {
                        if (track < item.Value.Distance - GetApproaches().Values[i - 1].Distance)
                        {
                            track = item.Value.Distance - GetApproaches().Values[i - 1].Distance;
                            j = i;
                        }
                    }
                }
                i++;
            }
            nearest = GetApproaches().Values[j];
        }
        else
        {
            // With no approaches of its own, the connector takes the network link's approach keyed
            // by its position; if there is none, null is stored and ComputeSpeedLimit yields 0.
            Link3 link = GetNetwork().Links[GetLinkId()];
            if (link.GetApproaches().ContainsKey(GetPosition()))
            {
                nearest = link.GetApproaches()[GetPosition()];
            }
        }

        UpdateIntervalPath(nearest);
    }
}
