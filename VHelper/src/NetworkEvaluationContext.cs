/*
 * Bundles a network, its project file, display settings and a metrics provider built once in the
 * constructor. The getters only hand these back, and GetLinkValue delegates to the provider.
 */
using VHelper;

internal sealed class NetworkEvaluationContext
{
    private readonly VISSIMNetwork network;
    private readonly VHelperFile file;
    private readonly DisplaySettings settings;
    private readonly TrafficMetricsProvider metricsProvider;

    public NetworkEvaluationContext(VISSIMNetwork network, VHelperFile file, int? startTimeOverride = null, DisplaySettings settings = null)
    {
        this.network = network;
        this.file = file;
        // Without explicit settings, they come from DisplaySettings.GetSettingsInstance for the
        // file.
        this.settings = settings ?? DisplaySettings.GetSettingsInstance(file);
        // The start time falls back from the override to the file's LinkEvalStartTime, then to 0
        // when the file is null; a null network passes null link results to the provider.
        int startTime = startTimeOverride ?? file?.LinkEvalStartTime ?? 0;
        metricsProvider = new TrafficMetricsProvider(startTime, network?.Results.Links);
    }

    public VISSIMNetwork GetNetwork() => network;

    public VHelperFile GetHelperFile() => file;

    public DisplaySettings GetResultReader() => settings;

    public TrafficMetricsProvider GetLinkEvaluator() => metricsProvider;

    public int GetTimeStep() => GetLinkEvaluator().GetPeriodStart();

    public double GetLinkValue(LinkModel link, int hour, int unitIndex, EvalMetric metric) => GetLinkEvaluator().GetMetricValue(link, hour, unitIndex, metric);
}
