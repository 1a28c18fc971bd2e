/// <summary>
/// Measure read from a link evaluation.
/// </summary>
public enum EvalMetric
{
    Speed,
    Volume,
    Density
}
