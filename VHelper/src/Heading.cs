/*
 * The compass heading of a TravelDirection. In screen space (Y down) North is up and East right,
 * so the time-space drawings name the same headings Up, Right, Down and Left.
 */
public enum Heading
{
    North,
    East,
    South,
    West,
    Up = North,
    Right = East,
    Down = South,
    Left = West
}
