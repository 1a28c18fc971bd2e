using System.Collections.Generic;

namespace VHelper
{
  /// <summary>
  /// A presentation for rings recorded in a barrier data file.
  /// </summary>
  public class BarrierGroupPresentation
  {
    #region Lifecycle

    public BarrierGroupPresentation()
    {
    }

    #endregion Lifecycle

    #region Public properties

    public int RightMargin { get; set; }

    public List<RingGroupPresentation> RingGroupPresentations { get; set; }

    #endregion Public properties
  }
}
