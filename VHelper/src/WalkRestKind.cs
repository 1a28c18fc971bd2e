/*
 * A legacy ring-barrier pattern's walk-rest mode, read from the controller file as a 16-bit code
 * and shown read-only; no caller names a member, so the code stands as its number.
 */
public enum WalkRestKind : ushort
{
}
