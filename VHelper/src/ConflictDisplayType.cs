/*
 * How a conflict or lane object is shown: its state (the old colour names stand for the same states),
 * its conflict type, its severity, and the shape a lane polygon is drawn with.
 */
public enum ConflictDisplayType
{
    Undefined,
    ConflictActive,
    Yield,
    RearEnd,
    LaneChange,
    Crossing,
    Severe,
    Outline,
    Circle,
    QueueWarn,
    yellow = Undefined,
    red = ConflictActive,
    green = Yield
}
