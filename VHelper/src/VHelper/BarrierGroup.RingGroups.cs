using System.Collections.Generic;

namespace VHelper
{
  /// <summary>
  /// A list of rings recorded in a barrier data file.
  /// </summary>
  public class BarrierGroup
  {
    #region Lifecycle

    public BarrierGroup()
    {
    }

    #endregion Lifecycle

    #region Public properties

    public List<RingGroup> RingGroups { get; set; }

    #endregion Public properties
  }
}
