/// <summary>
/// Treats a status as active unless it exactly matches one of three looked-up strings, using
/// ordinal comparison.
/// </summary>
internal static class StatusChecks
{
    internal static bool IsActiveStatus(string status)
    {
        return status != RuntimeGuard.Lookup(1924544711)
            && status != RuntimeGuard.Lookup(1924541509)
            && status != RuntimeGuard.Lookup(1924544534);
    }
}
