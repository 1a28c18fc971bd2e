/*
 * Groups ring groups under one barrier; the list starts null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VHelper
{
  public class BarrierGroup
  {
    public BarrierGroup()
    {
    }

    public List<RingGroup> RingGroups { get; set; }
  }
}
