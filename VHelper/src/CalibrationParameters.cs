/// <summary>
/// Holds six independent double values through get/set method pairs. Each starts at zero and is
/// stored exactly as given, with no range check and no link between them. Nothing in the class
/// gives alpha through zeta a meaning or unit, so how they are read is up to whoever sets and uses
/// them.
/// </summary>
public sealed class CalibrationParameters
{
    private double alpha;

    private double beta;

    private double gamma;

    private double delta;

    private double epsilon;

    private double zeta;

    public double GetAlpha()
    {
        return this.alpha;
    }

    public void SetAlpha(double value)
    {
        this.alpha = value;
    }

    public double GetBeta()
    {
        return this.beta;
    }

    public void SetBeta(double value)
    {
        this.beta = value;
    }

    public double GetGamma()
    {
        return this.gamma;
    }

    public void SetGamma(double value)
    {
        this.gamma = value;
    }

    public double GetDelta()
    {
        return this.delta;
    }

    public void SetDelta(double value)
    {
        this.delta = value;
    }

    public double GetEpsilon()
    {
        return this.epsilon;
    }

    public void SetEpsilon(double value)
    {
        this.epsilon = value;
    }

    public double GetZeta()
    {
        return this.zeta;
    }

    public void SetZeta(double value)
    {
        this.zeta = value;
    }
}
