/*
 * Derives an estimated link flow from flow rate, detector counts, light and heavy vehicle counts,
 * lanes, link length and speed. GetTotalEstimate adds a scaled count-based flow to the
 * light-vehicle share times a factor looked up by speed and per-lane density. The defaults of one
 * lane, length 1 and 35 mph feed that lookup when nothing else is set.
 */
using System.Collections.Generic;
using System.Linq;

public sealed class LinkMetrics2
{
    private double flowRate;
    private int vehicleCount;
    private int heavyCount;
    private List<int> counts = new List<int>();
    private int lanes = 1;
    private int linkLength = 1;
    private double speedMph = 35;

    public double GetFlowRate()
    {
        return flowRate;
    }

    public void SetFlowRate(double value)
    {
        flowRate = value;
    }

    public List<int> GetCounts()
    {
        return counts;
    }

    public void SetCounts(List<int> value)
    {
        counts = value;
    }

    public int GetVehicleCount()
    {
        return vehicleCount;
    }

    public void SetVehicleCount(int value)
    {
        vehicleCount = value;
    }

    public int GetHeavyCount()
    {
        return heavyCount;
    }

    public void SetHeavyCount(int value)
    {
        heavyCount = value;
    }

    public int Lanes
    {
        get { return lanes; }
        set { lanes = value; }
    }

    public int GetLinkLength()
    {
        return linkLength;
    }

    public void SetLinkLength(int value)
    {
        linkLength = value;
    }

    public double GetSpeedMph()
    {
        return speedMph;
    }

    public void SetSpeedMph(double value)
    {
        speedMph = value;
    }

    public int GetTotalVehicles()
    {
        return GetVehicleCount() + GetHeavyCount();
    }

    public int SumCounts()
    {
        return GetCounts().Sum();
    }

    public double ComputeFlowEstimate()
    {
        // Scales the flow rate by counted over observed vehicles, then by 0.9. For example, rate
        // 1200, counts summing to 45, and 40 light plus 10 heavy vehicles give 1200 × 45 / 50 ×
        // 0.9 = 972. No vehicles gives 0 instead of dividing by zero.
        return GetTotalVehicles() == 0 ? 0 : GetFlowRate() * SumCounts() / GetTotalVehicles() * 0.9;
    }

    public double GetVehicleShare()
    {
        return GetTotalVehicles() == 0 ? 0 : (double)GetVehicleCount() / GetTotalVehicles();
    }

    public double GetDensityPerLane()
    {
        // Counts light vehicles only. For example, 40 vehicles on 2 lanes of length 2 gives 10.
        // Zero or negative lanes or length yield 0.
        return Lanes <= 0 || GetLinkLength() <= 0 ? 0 : (double)GetVehicleCount() / (Lanes * GetLinkLength());
    }

    public double GetAdjustmentFactor()
    {
        double density = GetDensityPerLane();
        // Density up to 7 picks column 0, up to 19 picks column 1, and anything higher picks
        // column 2.
        int densityIndex = density <= 7 ? 0 : density <= 19 ? 1 : 2;
        double[][] factors = new double[][]
        {
            new double[] { 5, 2, -1 },
            new double[] { 7, 4, 2 },
            new double[] { 9, 7, 5 },
        };
        // Speed picks the row: up to 37 mph is row 0, up to 45 is row 1, and faster is row 2. With
        // the default 35 mph and density 10, the factor is 2.
        int speedIndex = GetSpeedMph() <= 37 ? 0 : GetSpeedMph() <= 45 ? 1 : 2;
        return factors[speedIndex][densityIndex];
    }

    public double GetAdjustedShare()
    {
        return GetVehicleShare() * GetAdjustmentFactor();
    }

    public double GetTotalEstimate()
    {
        // Continuing the examples, the share 40/50 = 0.8 times factor 2 adds 1.6 to 972, giving
        // 973.6.
        return ComputeFlowEstimate() + GetAdjustedShare();
    }
}
