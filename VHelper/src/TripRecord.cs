/*
 * One travel-time run between two markers of a floating-car track: its from and to labels, the
 * departure and arrival times, the travel time in seconds, the distance in metres, the stops and
 * the stopped seconds, and the coordinates (x = longitude, y = latitude) of both ends.
 * TransitMetrics fills it through the Set/Get methods, TravelTimeReports reads the properties;
 * both name the same values.
 */
using System;

public sealed class TripRecord
{
    public string From { get; set; }

    public string To { get; set; }

    public int Stops { get; set; }

    public DateTime DepartureTime { get; private set; }

    public DateTime ArrivalTime { get; private set; }

    /// <summary>Seconds from departure to arrival.</summary>
    public double TotalTravelTime { get; private set; }

    /// <summary>Metres driven.</summary>
    public double TravelDistance { get; private set; }

    /// <summary>Seconds spent stopped.</summary>
    public double StopDelay { get; private set; }

    public double? FromLon { get; private set; }

    public double? FromLat { get; private set; }

    public double? ToLon { get; private set; }

    public double? ToLat { get; private set; }

    /// <summary>Metres per second; 0 for a run without travel time.</summary>
    public double AverageSpeed => TotalTravelTime > 0 ? TravelDistance / TotalTravelTime : 0;

    public DateTime GetDepartureTime() => DepartureTime;

    public void SetDepartureTime(DateTime value) => DepartureTime = value;

    public DateTime GetArrivalTime() => ArrivalTime;

    public void SetArrivalTime(DateTime value) => ArrivalTime = value;

    public double GetDistance() => TotalTravelTime;

    public void SetDistance(double seconds) => TotalTravelTime = seconds;

    public double GetFare() => TravelDistance;

    public void SetFare(double metres) => TravelDistance = metres;

    public double GetExcludedDistance() => StopDelay;

    public void SetExcludedDistance(double seconds) => StopDelay = seconds;

    public double? GetMinSpeed() => FromLon;

    public void SetMinSpeed(double? x) => FromLon = x;

    public double? GetMaxSpeed() => FromLat;

    public void SetMaxSpeed(double? y) => FromLat = y;

    public double? GetMinTime() => ToLon;

    public void SetMinTime(double? x) => ToLon = x;

    public double? GetMaxTime() => ToLat;

    public void SetMaxTime(double? y) => ToLat = y;
}
