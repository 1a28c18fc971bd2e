/*
 * Maps vehicle type IDs to volumes and offers arithmetic on such maps. Each operator builds a new
 * instance and leaves both operands unchanged. Addition takes the union of keys and treats a
 * missing key as 0. Subtraction and scaling follow only the keys of the left operand.
 * ClearEachVehicleTypeVolume resets the map so that each given type appears with a volume of 0.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace VHelper
{
    public class VISSIMVolumebyVehicleType
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Dictionary<int, double> volumebyVehicleType = new Dictionary<int, double>();
        public VISSIMVolumebyVehicleType() { }

        /// <summary>
        /// Sums every entry and gives 0 for an empty map. For {1: 100, 2: 50} it returns 150.
        /// </summary>
        public double TotalVolume
        {
            get
            {
                double total = 0;
                foreach (var item in VolumebyVehicleType)
                {
                    total += item.Value;
                }
                return total;
            }
        }
        public bool ContainsVehicleType(int vehicleTypeID)
        {
            return VolumebyVehicleType.ContainsKey(vehicleTypeID);
        }
        public Dictionary<int, double> VolumebyVehicleType
        {
            get
            {
                return this.volumebyVehicleType;
            }
            set
            {
                this.volumebyVehicleType = value;
            }
        }
        /// <summary>
        /// Reading an absent ID throws KeyNotFoundException. Writing adds the ID or overwrites its
        /// volume.
        /// </summary>
        public double this[int vehicleTypeID]
        {
            get
            {
                return VolumebyVehicleType[vehicleTypeID];
            }
            set
            {
                VolumebyVehicleType[vehicleTypeID] = value;
            }
        }
        /// <summary>
        /// Keys present only in v2 are dropped. A key of v1 missing from v2 throws
        /// KeyNotFoundException. For example, {1: 100, 2: 50} minus {1: 40, 2: 10, 3: 5} gives {1:
        /// 60, 2: 40}.
        /// </summary>
        public static VISSIMVolumebyVehicleType operator -(VISSIMVolumebyVehicleType v1, VISSIMVolumebyVehicleType v2)
        {
            VISSIMVolumebyVehicleType result = new VISSIMVolumebyVehicleType();
            foreach (var item in v1.VolumebyVehicleType)
            {
                result.VolumebyVehicleType[item.Key] = v1.VolumebyVehicleType[item.Key] - v2.VolumebyVehicleType[item.Key];
            }
            return result;
        }
        /// <summary>
        /// Scales every entry by ratio, so {1: 100, 2: 50} times 0.5 gives {1: 50, 2: 25}.
        /// </summary>
        public static VISSIMVolumebyVehicleType operator *(VISSIMVolumebyVehicleType v1, double ratio)
        {
            VISSIMVolumebyVehicleType result = new VISSIMVolumebyVehicleType();
            foreach (var item in v1.VolumebyVehicleType)
            {
                result.VolumebyVehicleType[item.Key] = v1.VolumebyVehicleType[item.Key] * ratio;
            }
            return result;
        }
        public static VISSIMVolumebyVehicleType operator +(VISSIMVolumebyVehicleType v1, VISSIMVolumebyVehicleType v2)
        {
            VISSIMVolumebyVehicleType result = new VISSIMVolumebyVehicleType();
            foreach (var item in v1.VolumebyVehicleType)
            {
                double other;
                // When the key is absent, TryGetValue leaves other at 0, so v1's value passes
                // through unchanged.
                v2.VolumebyVehicleType.TryGetValue(item.Key, out other);
                result.VolumebyVehicleType[item.Key] = v1.VolumebyVehicleType[item.Key] + other;
            }
            // Copies keys found only in v2, so {1: 10} plus {1: 5, 2: 3} gives {1: 15, 2: 3}.
            foreach (var item in v2.VolumebyVehicleType)
            {
                if (!v1.VolumebyVehicleType.ContainsKey(item.Key))
                    result.VolumebyVehicleType[item.Key] = item.Value;
            }
            return result;
        }
        public void ClearEachVehicleTypeVolume(List<VISSIMVehicleType> vehicleTypes)
        {
            // Clearing first removes IDs that are not in the new list. Duplicate IDs in the list
            // collapse into one zero entry.
            VolumebyVehicleType.Clear();
            foreach (var item in vehicleTypes)
            {
                VolumebyVehicleType[item.ID] = 0d;
            }
        }
    }
}
