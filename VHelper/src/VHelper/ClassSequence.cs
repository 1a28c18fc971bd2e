/*
 * Two plain data holders: a sequence as a list of barrier groups, and its presentation counterpart
 * with presentation groups.
 */
using System.Collections.Generic;

namespace VHelper
{
    public class Sequence
    {
        public Sequence()
        { }
        public List<BarrierGroup> BarrierGroups { get; set; }
    }

    public class SequencePresentation
    {
        public SequencePresentation()
        { }
        public List<BarrierGroupPresentation> BarrierGroupPresentations { get; set; }
    }
}
