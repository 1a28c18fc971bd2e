namespace VHelper
{
  #region Public classes

  /// <summary>
  /// Describes the manually generated ordering of one arterial through movement.
  /// </summary>
  public sealed class ArterialApproachDefinition
  {
    #region Lifecycle

    public ArterialApproachDefinition()
    {
    }

    #endregion // Lifecycle

    #region Public properties

    public long NodeId { get; set; }

    public string Direction { get; set; }

    public long EntryElementId { get; set; }

    public long ExitElementId { get; set; }

    public bool IsOrigin { get; set; }

    public bool IsDestination { get; set; }

    public bool IsOffRamp { get; set; }

    public bool IsOnRamp { get; set; }

    #endregion // Public properties
  }

  /// <summary>
  /// Persisted display override for one arterial intersection candidate.
  /// </summary>
  public sealed class ArterialIntersectionDisplayOverride
  {
    #region Lifecycle

    public ArterialIntersectionDisplayOverride()
    {
    }

    #endregion // Lifecycle

    #region Public properties

    public string AccessPointKey { get; set; }

    public bool IsDisplayed { get; set; }

    #endregion // Public properties
  }

  #endregion // Public classes
}
