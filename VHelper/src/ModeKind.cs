/*
 * How a run ended, as ContextHolder keeps it; the zero value is a run that ended normally.
 */
public enum ModeKind
{
    Aborted = 1,
    Failed,
    Invalid
}
