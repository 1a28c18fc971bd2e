/*
 * The kind of base data a reference points at: the base-data tables whose usage is tallied (plural
 * names, with their singular forms for the same kinds) and the kinds of file a network attribute names.
 */
public enum AttributeCategory
{
    DisplayTypes,
    Levels,
    VehicleTypes,
    VehicleClasses,
    SpeedDistributions,
    TimeDistributions,
    DistanceDistributions,
    ColorDistributions,
    Model2D3DDistributions,
    Models2D3D,
    LinkBehaviorTypes,
    DrivingBehaviorTypes,
    Name,
    Lane,
    Profile,
    Routing,
    Transit,
    Incident,
    Emission,
    Demand,
    Disincentive,
    SignalTiming,
    SignalController,
    VehicleInput,
    DisplayType = DisplayTypes,
    Level = Levels,
    VehicleType = VehicleTypes,
    VehicleClass = VehicleClasses,
    SpeedDistribution = SpeedDistributions,
    TimeDistribution = TimeDistributions,
    DistanceDistribution = DistanceDistributions,
    ColorDistribution = ColorDistributions,
    Model2D3DDistribution = Model2D3DDistributions,
    Model2D3D = Models2D3D,
    DrivingBehavior = DrivingBehaviorTypes
}
