namespace VHelper
{
  /// <summary>
  /// Stores persisted crossing orientation overrides for a conflict area.
  /// </summary>
  public sealed class ConflictCrossingOverride
  {
    #region Public properties

    public long ConflictAreaID { get; set; }

    public long LinkA { get; set; }

    public long LinkB { get; set; }

    public string GeometrySignature { get; set; }

    #endregion // Public properties
  }
}
