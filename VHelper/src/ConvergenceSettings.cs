/// <summary>
/// Holds tuning values for an iterative solver, each behind a plain get/set pair. The defaults are
/// 2000 iterations, tolerance 0.005, learning rate 0.1, acceptance rate 0.65, epsilon 1E-06 and 10
/// retries. Setters store the value as given with no range check, so zero, negative or out-of-range
/// numbers are kept unchanged. Nothing here reads the values, so what they mean depends entirely on
/// the caller.
/// </summary>
internal sealed class ConvergenceSettings
{
    private int maxIterations = 2000;

    private double tolerance = 0.005;

    private double learningRate = 0.1;

    private double acceptanceRate = 0.65;

    private double epsilon = 1E-06;

    private int retryCount = 10;

    public ConvergenceSettings()
    {
    }

    public int GetMaxIterations()
    {
        return this.maxIterations;
    }

    public void SetMaxIterations(int value)
    {
        this.maxIterations = value;
    }

    public double GetTolerance()
    {
        return this.tolerance;
    }

    public void SetTolerance(double value)
    {
        this.tolerance = value;
    }

    public double GetLearningRate()
    {
        return this.learningRate;
    }

    public void SetLearningRate(double value)
    {
        this.learningRate = value;
    }

    public double GetAcceptanceRate()
    {
        return this.acceptanceRate;
    }

    public void SetAcceptanceRate(double value)
    {
        this.acceptanceRate = value;
    }

    public double GetEpsilon()
    {
        return this.epsilon;
    }

    public void SetEpsilon(double value)
    {
        this.epsilon = value;
    }

    public int GetRetryCount()
    {
        return this.retryCount;
    }

    public void SetRetryCount(int value)
    {
        this.retryCount = value;
    }
}
