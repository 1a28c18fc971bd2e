/*
 * One editable row of the segment demand/capacity grid: the segment it stands for, its demand and
 * capacity in percent, an optional queue density, and the per-path data and base capacity loaded
 * with it, which the dialog compares against on OK. ResetPercentages puts both percentages back to
 * 100.
 */
using System.Collections.Generic;

public sealed class PathSegmentState : NotifyBase
{
    private double demandPercent = 100d;

    private double capacityPercent = 100d;

    private double? queueDensity;

    private Dictionary<int, double> demandByPath;

    private Dictionary<int, double> capacityByPath;

    private double? queueCapacityLimit;

    private double baseCapacity = 100d;

    public int OriginalSegmentIndex { get; set; }

    public int PathNumber { get; set; }

    public long LinkID { get; set; }

    public string SegmentType { get; set; }

    public double DemandPercent
    {
        get { return demandPercent; }
        set
        {
            demandPercent = value;
            RaisePropertyChanged(nameof(DemandPercent));
        }
    }

    public double CapacityPercent
    {
        get { return capacityPercent; }
        set
        {
            capacityPercent = value;
            RaisePropertyChanged(nameof(CapacityPercent));
        }
    }

    public double? QueueDensity
    {
        get { return queueDensity; }
        set
        {
            queueDensity = value;
            RaisePropertyChanged(nameof(QueueDensity));
        }
    }

    public Dictionary<int, double> GetDemandByPath() => demandByPath;

    public void SetDemandByPath(Dictionary<int, double> value) => demandByPath = value;

    public Dictionary<int, double> GetCapacityByPath() => capacityByPath;

    public void SetCapacityByPath(Dictionary<int, double> value) => capacityByPath = value;

    public double? GetQueueCapacityLimit() => queueCapacityLimit;

    public void SetQueueCapacityLimit(double? value) => queueCapacityLimit = value;

    public double GetBaseCapacity() => baseCapacity;

    public void SetBaseCapacity(double value) => baseCapacity = value;

    public void ResetPercentages()
    {
        DemandPercent = 100d;
        CapacityPercent = 100d;
    }
}
