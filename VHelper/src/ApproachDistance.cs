/// <summary>
/// Holds one approach's distance together with a turn type, a merge flag, restricted and permitted
/// flags and a VehicleCounts of route slots, each read and written through paired get and set
/// methods. HasAnyFlag is true when either the restricted or the permitted flag is set, and the
/// merge flag plays no part in it. HasValidRoute is true unless the route slots report AllZero.
/// Distance stays 0 under the parameterless constructor.
/// </summary>
public sealed class ApproachDistance
{
    private TurnType turnType;

    private bool isMerged = false;

    private bool isRestricted = false;

    private bool isPermitted = false;

    private VehicleCounts routeSlots = new VehicleCounts();

    public ApproachDistance()
    {
    }

    public ApproachDistance(double distance)
    {
        Distance = distance;
    }

    public double Distance { get; set; }

    public TurnType GetTurnType()
    {
        return turnType;
    }

    public void SetTurnType(TurnType value)
    {
        turnType = value;
    }

    public bool GetIsMerged()
    {
        return isMerged;
    }

    public void SetIsMerged(bool value)
    {
        isMerged = value;
    }

    public bool HasAnyFlag()
    {
        return GetIsRestricted() || GetIsPermitted();
    }

    public bool GetIsRestricted()
    {
        return isRestricted;
    }

    public void SetIsRestricted(bool value)
    {
        isRestricted = value;
    }

    public bool GetIsPermitted()
    {
        return isPermitted;
    }

    public void SetIsPermitted(bool value)
    {
        isPermitted = value;
    }

    public VehicleCounts GetRouteSlots()
    {
        return routeSlots;
    }

    public void SetRouteSlots(VehicleCounts value)
    {
        routeSlots = value;
    }

    public bool HasValidRoute()
    {
        return !GetRouteSlots().AllZero();
    }
}
