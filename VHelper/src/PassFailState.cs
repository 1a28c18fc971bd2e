/// <summary>
/// Outcome of one check: passed, failed, or not applicable where there was nothing to check.
/// </summary>
public enum PassFailState
{
    Pass,
    Fail,
    NotApplicable
}
