/// <summary>
/// Holds mutable solver parameters that start at fixed defaults and are exposed through plain
/// getter and setter pairs. Setters store any value as given, including zero or negative counts,
/// and nothing here reads the values except the getters.
/// </summary>
internal sealed class SolverSettings2
{
    /// <summary>
    /// These are instance fields, so each new instance starts from these defaults and changing one
    /// instance leaves the others untouched.
    /// </summary>
    private int maxIterations = 2000;
    private double tolerance = 0.005;
    private double learningRate = 0.1;
    private double smoothing = 0.65;
    private double epsilon = 1e-06;
    private int retryCount = 10;

    public int GetMaxIterations()
    {
        return maxIterations;
    }

    public void SetMaxIterations(int value)
    {
        maxIterations = value;
    }

    public double GetTolerance()
    {
        return tolerance;
    }

    public void SetTolerance(double value)
    {
        tolerance = value;
    }

    public double GetLearningRate()
    {
        return learningRate;
    }

    public void SetLearningRate(double value)
    {
        learningRate = value;
    }

    public double GetSmoothing()
    {
        return smoothing;
    }

    public void SetSmoothing(double value)
    {
        smoothing = value;
    }

    public double GetEpsilon()
    {
        return epsilon;
    }

    public void SetEpsilon(double value)
    {
        epsilon = value;
    }

    public int GetRetryCount()
    {
        return retryCount;
    }

    public void SetRetryCount(int value)
    {
        retryCount = value;
    }
}
