/*
 * Plain data holders: one list of barrier groups and one list of their presentation counterparts.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VHelper;

public class Sequence
{
    public List<BarrierGroup> BarrierGroups { get; set; }
}

public class SequencePresentation
{
    public List<BarrierGroupPresentation> BarrierGroupPresentations { get; set; }
}
