/*
 * Holds the vehicle signal group numbers of one ring group. The list is null until assigned.
 */
using System.Collections.Generic;

namespace VHelper
{
    public class RingGroup
    {
        public RingGroup() { }
        public List<int> VehicleSignalGroups { get; set; }
    }
}
