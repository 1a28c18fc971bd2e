/*
 * Carries a list of vehicle signal group numbers, which stays null until something assigns it.
 */
using System.Collections.Generic;

namespace VHelper
{
    public class RingGroup
    {
        public List<int> VehicleSignalGroups { get; set; }
    }
}
