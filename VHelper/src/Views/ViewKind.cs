/*
 * The panels of the network base-data view, in the order the view lists them.
 */
namespace Views
{
    public enum ViewKind
    {
        Model2D3D,
        DistanceDistribution,
        SpeedDistribution,
        TimeDistribution,
        Model2D3DDistribution,
        ColorDistribution,
        VehicleType,
        VehicleClass,
        DrivingBehavior,
        LinkBehaviorType,
        DisplayType,
        Level,
        RoutingStart,
        UserDefinedAttribute
    }
}
