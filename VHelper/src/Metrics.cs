/// <summary>
/// Holds a long timestamp and four double values. Each value is read by a parameterless method and
/// written by a same-named one-argument overload, with no checks, and starts at zero until set.
/// </summary>
public sealed class Metrics
{
    private long timestamp;
    private double tolerance;
    private double damping;
    private double stiffness;
    private double mass;

    #region API-VISSIM VHelper
    public long Timestamp() => this.timestamp;
    public void Timestamp(long a) => this.timestamp = a;
    public double Tolerance() => this.tolerance;
    public void Tolerance(double a) => this.tolerance = a;
    public double Damping() => this.damping;
    public void Damping(double a) => this.damping = a;
    public double Stiffness() => this.stiffness;
    public void Stiffness(double a) => this.stiffness = a;
    public double Mass() => this.mass;
    public void Mass(double a) => this.mass = a;
    #endregion
}
