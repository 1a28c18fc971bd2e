/*
 * Holds a list of signal group offsets, which stays null until assigned.
 */
namespace VHelper
{
    using System.Collections.Generic;

    public class RingGroupPresentation
    {
        public RingGroupPresentation() { }
        public List<int> SignalGroupOffsets { get; set; }
    }
}
