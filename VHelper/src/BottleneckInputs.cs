/*
 * Carries the inputs of one bottleneck analysis as private fields behind plain get and set method
 * pairs, with no validation and no change notification. Every field starts as null or zero except
 * the bottleneck class. Setters store the given list and sequence references directly, so later
 * changes made through those references show through the getters.
 */
using System.Collections.Generic;
using VHelper;

internal sealed class BottleneckInputs
{
    private IList<FreewaySegment> segmentInfos;

    private RouteLink routeLink;

    private int timeStep;

    private SpeedProfile2 speedProfile;

    private int segUpdateFreq;

    private QueueModel queueModel;

    /// <summary>
    /// Nullable, so having no value can be told apart from a value of zero.
    /// </summary>
    private double? maxValue;

    private BottleneckDischargeSource BottleneckEnd;

    private string selection;

    /// <summary>
    /// Stored as an IEnumerable, so if it is a deferred query it is evaluated again each time a
    /// caller enumerates it.
    /// </summary>
    private IEnumerable<KeyValuePair<string, double>> DFlowPerLanes;

    private RenderSettings2 renderSettings;

    private IList<double> DensityPerLane;

    private IList<double> SpeedPerLane;

    /// <summary>
    /// Only this field has a non-default starting value: High.
    /// </summary>
    private BottleneckClass bottleneckClass = BottleneckClass.High;

    /// <summary>
    /// Returns the stored list itself, not a copy.
    /// </summary>
    internal IList<FreewaySegment> GetSegments()
    {
        return segmentInfos;
    }

    internal void SetSegments(IList<FreewaySegment> value)
    {
        segmentInfos = value;
    }

    internal RouteLink GetRouteLink()
    {
        return routeLink;
    }

    internal void SetRouteLink(RouteLink value)
    {
        routeLink = value;
    }

    internal int GetTimeStep()
    {
        return timeStep;
    }

    internal void SetTimeStep(int value)
    {
        timeStep = value;
    }

    internal SpeedProfile2 GetSpeedProfile()
    {
        return speedProfile;
    }

    internal void SetSpeedProfile(SpeedProfile2 value)
    {
        speedProfile = value;
    }

    internal int GetUpdateFrequency()
    {
        return segUpdateFreq;
    }

    internal void SetUpdateFrequency(int value)
    {
        segUpdateFreq = value;
    }

    internal QueueModel GetQueueModel()
    {
        return queueModel;
    }

    internal void SetQueueModel(QueueModel value)
    {
        queueModel = value;
    }

    /// <summary>
    /// Returns null until a value has been set.
    /// </summary>
    internal double? GetMaxValue()
    {
        return maxValue;
    }

    internal void SetMaxValue(double? value)
    {
        maxValue = value;
    }

    internal BottleneckDischargeSource GetDischargeSource()
    {
        return BottleneckEnd;
    }

    internal void SetDischargeSource(BottleneckDischargeSource value)
    {
        BottleneckEnd = value;
    }

    internal string GetSelection()
    {
        return selection;
    }

    internal void SetSelection(string value)
    {
        selection = value;
    }

    internal BottleneckClass GetBottleneckClass()
    {
        return bottleneckClass;
    }

    internal void SetBottleneckClass(BottleneckClass value)
    {
        bottleneckClass = value;
    }

    /// <summary>
    /// Returns the sequence exactly as it was stored; nothing here enumerates or caches it.
    /// </summary>
    internal IEnumerable<KeyValuePair<string, double>> GetFlowPerLane()
    {
        return DFlowPerLanes;
    }

    internal void SetFlowPerLane(IEnumerable<KeyValuePair<string, double>> value)
    {
        DFlowPerLanes = value;
    }

    internal RenderSettings2 GetRenderSettings()
    {
        return renderSettings;
    }

    internal void SetRenderSettings(RenderSettings2 value)
    {
        renderSettings = value;
    }

    internal IList<double> GetDensityPerLane()
    {
        return DensityPerLane;
    }

    internal void SetDensityPerLane(IList<double> value)
    {
        DensityPerLane = value;
    }

    internal IList<double> GetSpeedPerLane()
    {
        return SpeedPerLane;
    }

    internal void SetSpeedPerLane(IList<double> value)
    {
        SpeedPerLane = value;
    }
}
