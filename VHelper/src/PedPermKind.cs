/*
 * The pedestrian permissive mode of a legacy timing pattern (PatternSettings.PedPermMode), read as a
 * byte from the saved data. A new pattern shows the walk, which is not the zero value.
 */
public enum PedPermKind : byte
{
    SHOW_WALK = 1
}
