/// <summary>
/// How a measured level compares with the baseline and the previous level.
/// </summary>
internal enum ControlKind
{
    Unchanged,
    Recovered,
    Changed,
    Persisting,
}
