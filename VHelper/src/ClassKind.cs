/*
 * The unit system of a signal-timing project (GlobalSettings.Units).
 */
public enum ClassKind
{
    Metric
}
