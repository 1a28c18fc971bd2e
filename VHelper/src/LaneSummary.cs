/*
 * Holds the timing values for one platform and formats them into a single line of text; the tram
 * and non-tram layouts sum different fields.
 */
using System;
using System.Linq;
using System.Windows;

internal sealed class LaneSummary
{
    internal int laneIndex;
    internal int vehicleCount;
    internal int vehicleClassId;
    internal int capacity;
    internal double volumeA;
    internal double volumeB;
    internal double volumeC;
    internal double speedA;
    internal double speedB;
    internal double threshold;
    internal double offset;

    internal double GetTotalVolume()
    {
        return volumeA + volumeB + volumeC;
    }

    internal double GetTotalSpeed()
    {
        return speedA + speedB;
    }

    internal double GetMaxTotal()
    {
        return Math.Max(GetTotalVolume(), GetTotalSpeed());
    }

    /// <summary>
    /// Cycle time is offset plus speedA + speedB for trams, or offset plus the three volumes
    /// otherwise: offset 20 with volumes 5, 10 and 4 gives a TotalCycleTime of 39. Wait is added
    /// only for non-trams whose threshold is positive and below volumeB + volumeC; here a threshold
    /// of 12 qualifies, since 12 &lt; 14.
    /// </summary>
    internal string Describe(bool isTram)
    {
        string output = (isTram
            ? string.Format("Platform {0} TramServiceTime({1})={2} + {3}", laneIndex + 1, capacity, speedA, speedB)
            : string.Format("  Platform {0} Alight({1})={2}  Board({1})={3} + {4}  CycleTime={5}", laneIndex + 1, vehicleClassId, volumeA, volumeB, volumeC, GetTotalVolume()));
        double totalCycleTime = offset + (isTram ? GetTotalSpeed() : GetTotalVolume());
        output += string.Format("  Depart={0}  TotalCycleTime={1}", offset, totalCycleTime);
        if (!isTram && threshold > 0 && threshold < volumeB + volumeC)
        {
            output += string.Format("  Wait={0}", threshold);
        }
        return output;
    }
}
