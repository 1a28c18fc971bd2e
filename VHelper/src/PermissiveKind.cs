/*
 * A legacy ring-barrier pattern's permissive mode, read from the controller file as one byte and
 * shown read-only; no caller names a member, so the code stands as its number.
 */
public enum PermissiveKind : byte
{
}
