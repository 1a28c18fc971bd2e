/*
 * Settable data holder for one overlap signal group: its ID, parent group numbers, enable lists
 * and timing values. List properties stay null until assigned, because the constructor creates
 * nothing.
 */
using System.Collections.Generic;

namespace VHelper
{
    public class VehicleOverlapSignalGroup
    {
        public VehicleOverlapSignalGroup()
        {
        }

        public List<int> DelayEnable { get; set; }

        public int DelayGreen { get; set; }

        public int ID { get; set; }

        public List<int> Parents { get; set; }

        public int RedClearance { get; set; }

        public List<object> TrailEnable { get; set; }

        public int TrailGreen { get; set; }

        public int Yellow { get; set; }
    }
}  // namespace VHelper
