/// <summary>
/// Carries one simulation run's aggregate results as plain settable properties, with the averages
/// nullable while the totals are not. ToString writes all sixteen values on one line in declared
/// order, joined by one looked-up separator.
/// </summary>
public sealed class SimulationSummary
{
    public SimulationSummary() { }

    public string SimRun { get; set; }

    public int StartTime { get; set; }

    public int EndTime { get; set; }

    public double? AverageDelay { get; set; }

    public double? AverageStops { get; set; }

    public double? AverageSpeed { get; set; }

    public double? AverageDelayStop { get; set; }

    public double TotalDistance { get; set; }

    public double TotalTravelTime { get; set; }

    public double TotalDelay { get; set; }

    public double TotalStops { get; set; }

    public double TotalDelayStop { get; set; }

    public long VehicleActive { get; set; }

    public long VehicleArrived { get; set; }

    public double LatentDelay { get; set; }

    public double LatentDemand { get; set; }

    public override string ToString()
    {
        // A null average or SimRun adds nothing, leaving an empty field so every line keeps the
        // same field count; numbers use the current culture's default formatting, so decimal
        // separators follow the machine's settings.
        return SimRun + RuntimeGuard.Lookup(1924639647) + StartTime + RuntimeGuard.Lookup(1924639647) + EndTime + RuntimeGuard.Lookup(1924639647) + AverageDelay + RuntimeGuard.Lookup(1924639647) + AverageStops + RuntimeGuard.Lookup(1924639647) + AverageSpeed + RuntimeGuard.Lookup(1924639647) + AverageDelayStop + RuntimeGuard.Lookup(1924639647) + TotalDistance + RuntimeGuard.Lookup(1924639647) + TotalTravelTime + RuntimeGuard.Lookup(1924639647) + TotalDelay + RuntimeGuard.Lookup(1924639647) + TotalStops + RuntimeGuard.Lookup(1924639647) + TotalDelayStop + RuntimeGuard.Lookup(1924639647) + VehicleActive + RuntimeGuard.Lookup(1924639647) + VehicleArrived + RuntimeGuard.Lookup(1924639647) + LatentDelay + RuntimeGuard.Lookup(1924639647) + LatentDemand;
    }
}
