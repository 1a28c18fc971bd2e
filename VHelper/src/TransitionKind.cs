/*
 * The transition mode of a controller's global settings (GlobalSettings.TransitionMode), read as a
 * byte from the saved data.
 */
public enum TransitionKind : byte
{
}
