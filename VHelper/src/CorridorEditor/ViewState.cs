/*
 * Which base-data list the driving behaviour window shows; speed distributions first.
 */
namespace CorridorEditor
{
    public enum ViewState
    {
        SpeedDistributions,
        TimeDistributions,
        DistanceDistributions,
        ColorDistributions,
        VehicleTypes,
        VehicleClasses,
        LinkBehaviorTypes,
        DisplayTypes,
        Model2D3DDistributions,
        RoutingStartTimes,
        Levels,
        UserDefinedAttributes,
        Models2D3D,
        DrivingBehaviors
    }
}
