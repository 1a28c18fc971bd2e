/*
 * The parking demand of a demand calculation: for the analysis period (its timings), the volume by
 * vehicle type that each parking routing decision sends, the part of it no parking lot takes, the
 * volume each parking lot receives, and a description of each decision's outcome. The network
 * hands it out as ParkingDemand.
 */
using System.Collections.Generic;

public sealed class GlobalSettings2
{
    private readonly SignalTimings timings;
    private readonly Dictionary<long, Dictionary<int, double>> decisionVolumes;
    private readonly Dictionary<long, Dictionary<int, double>> unassignedVolumes;
    private readonly Dictionary<long, Dictionary<int, double>> lotVolumes;
    private readonly Dictionary<long, string> descriptions;

    public GlobalSettings2(SignalTimings timings, Dictionary<long, Dictionary<int, double>> decisionVolumes,
        Dictionary<long, Dictionary<int, double>> unassignedVolumes, Dictionary<long, Dictionary<int, double>> lotVolumes,
        Dictionary<long, string> descriptions)
    {
        this.timings = timings;
        this.decisionVolumes = decisionVolumes;
        this.unassignedVolumes = unassignedVolumes;
        this.lotVolumes = lotVolumes;
        this.descriptions = descriptions;
    }

    public SignalTimings GetTimings() => timings;

    /// <summary>Volume by vehicle type, by parking routing decision ID.</summary>
    public Dictionary<long, Dictionary<int, double>> GetVolumesByDecision() => decisionVolumes;

    /// <summary>The part of each decision's volume that no parking lot takes.</summary>
    public Dictionary<long, Dictionary<int, double>> GetUnassignedVolumesByDecision() => unassignedVolumes;

    /// <summary>Volume by vehicle type, by parking lot ID.</summary>
    public Dictionary<long, Dictionary<int, double>> GetVolumesByLot() => lotVolumes;

    public Dictionary<long, string> GetDescriptionsByDecision() => descriptions;
}
