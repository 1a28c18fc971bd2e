/// <summary>
/// Holds four fit statistics (bias, mean absolute error, root mean squared error and correlation)
/// as plain doubles with get/set pairs. Nothing is computed here: each value stays 0 until a setter
/// stores it, and any double, including NaN, is accepted.
/// </summary>
public sealed class FitMetrics
{
    private double bias;

    private double meanAbsoluteError;

    private double rootMeanSquaredError;

    private double correlation;

    public FitMetrics()
    {
    }

    public double GetBias()
    {
        return this.bias;
    }

    public void SetBias(double value)
    {
        this.bias = value;
    }

    public double GetMeanAbsoluteError()
    {
        return this.meanAbsoluteError;
    }

    public void SetMeanAbsoluteError(double value)
    {
        this.meanAbsoluteError = value;
    }

    public double GetRootMeanSquaredError()
    {
        return this.rootMeanSquaredError;
    }

    public void SetRootMeanSquaredError(double value)
    {
        this.rootMeanSquaredError = value;
    }

    public double GetCorrelation()
    {
        return this.correlation;
    }

    public void SetCorrelation(double value)
    {
        this.correlation = value;
    }
}
