/*
 * Carries a list of signal group offsets, which stays null until something assigns it.
 */
using System.Collections.Generic;

namespace VHelper
{
    public class RingGroupPresentation
    {
        public List<int> SignalGroupOffsets { get; set; }
    }
}
