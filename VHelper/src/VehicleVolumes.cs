/*
 * Holds a volume for each vehicle type ID and supports element-wise sum, difference and scaling.
 * Each operator returns a new instance, so the operands stay unchanged. The key set comes from
 * ResetToVehicleTypes or from direct indexer writes; the difference takes its keys from the left
 * operand only, the sum from both.
 */
using System.Collections.Generic;
using VHelper;

public sealed class VehicleVolumes
{
    private Dictionary<int, double> volumes = new Dictionary<int, double>();

    public VehicleVolumes()
    {
    }

    public double TotalVolume
    {
        get
        {
            double total = 0.0;
            foreach (KeyValuePair<int, double> item in VolumebyVehicleType)
            {
                total += item.Value;
            }

            return total;
        }
    }

    public bool ContainsVehicleType(int vehicleType)
    {
        return VolumebyVehicleType.ContainsKey(vehicleType);
    }

    public Dictionary<int, double> VolumebyVehicleType
    {
        get
        {
            return volumes;
        }
        set
        {
            volumes = value;
        }
    }

    /// <summary>
    /// Reading a type that has no entry throws KeyNotFoundException. Writing a type adds the entry
    /// or overwrites it.
    /// </summary>
    public double this[int vehicleType]
    {
        get
        {
            return VolumebyVehicleType[vehicleType];
        }
        set
        {
            VolumebyVehicleType[vehicleType] = value;
        }
    }

    /// <summary>
    /// The right operand must hold every key of the left one, or the lookup throws. Its extra keys
    /// are dropped. For example, {10:100, 20:50} - {10:30, 20:50, 30:5} gives {10:70, 20:0}.
    /// </summary>
    public static VehicleVolumes operator -(VehicleVolumes left, VehicleVolumes right)
    {
        VehicleVolumes result = new VehicleVolumes();
        foreach (KeyValuePair<int, double> item in left.VolumebyVehicleType)
        {
            result.VolumebyVehicleType[item.Key] = left.VolumebyVehicleType[item.Key] - right.VolumebyVehicleType[item.Key];
        }

        return result;
    }

    public static VehicleVolumes operator *(VehicleVolumes left, double factor)
    {
        VehicleVolumes result = new VehicleVolumes();
        foreach (KeyValuePair<int, double> item in left.VolumebyVehicleType)
        {
            result.VolumebyVehicleType[item.Key] = left.VolumebyVehicleType[item.Key] * factor;
        }

        return result;
    }

    public static VehicleVolumes operator +(VehicleVolumes left, VehicleVolumes right)
    {
        VehicleVolumes result = new VehicleVolumes();
        foreach (KeyValuePair<int, double> item in left.VolumebyVehicleType)
        {
            right.VolumebyVehicleType.TryGetValue(item.Key, out double other);
            result.VolumebyVehicleType[item.Key] = left.VolumebyVehicleType[item.Key] + other;
        }

        foreach (KeyValuePair<int, double> item in right.VolumebyVehicleType)
        {
            if (!left.VolumebyVehicleType.ContainsKey(item.Key))
            {
                result.VolumebyVehicleType[item.Key] = item.Value;
            }
        }

        return result;
    }

    /// <summary>
    /// Clears all volumes and then gives each listed type a volume of 0. Duplicate IDs end up as
    /// one entry, and an empty list leaves the map empty.
    /// </summary>
    public void ResetToVehicleTypes(List<VISSIMVehicleType> vehicleTypes)
    {
        VolumebyVehicleType.Clear();
        foreach (VISSIMVehicleType item in vehicleTypes)
        {
            VolumebyVehicleType[item.ID] = 0.0;
        }
    }
}
