/*
 * Display form of a barrier group: its ring-group presentations and a right margin; the list
 * starts null.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;

namespace VHelper
{
  public class BarrierGroupPresentation
  {
    public BarrierGroupPresentation()
    {
    }

    public int RightMargin { get; set; }

    public List<RingGroupPresentation> RingGroupPresentations { get; set; }
  }
}
