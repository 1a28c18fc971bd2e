/*
 * Holds mutable per-build values (path set, route, corridor, path, and start and end times) with
 * no validation. Objects start with null references and zero times.
 */
using VHelper;

internal sealed class BuildContext
{
    private VehicleInput2 pathSet;

    /// <summary>
    /// Nothing checks that the start time precedes the end time.
    /// </summary>
    private long startTime;

    private long endTime;

    public BuildContext()
    {
    }

    public VehicleInput2 GetPathSet()
    {
        return pathSet;
    }

    public void SetPathSet(VehicleInput2 value)
    {
        pathSet = value;
    }

    public RouteChoice Route { get; set; }

    public FreewayCorridorDefinition Corridor { get; set; }

    public FreewayPathDefinition Path { get; set; }

    public long GetStartTime()
    {
        return startTime;
    }

    public void SetStartTime(long value)
    {
        startTime = value;
    }

    public long GetEndTime()
    {
        return endTime;
    }

    public void SetEndTime(long value)
    {
        endTime = value;
    }
}
