namespace VHelper
{
  /// <summary>
  /// Defines the bounding box of a VISSIM model element.
  /// </summary>
  public class Bounds
  {
    #region Lifecycle

    public Bounds() { }

    #endregion // Lifecycle

    #region Public properties

    public double MinX { get; set; }

    public double MinY { get; set; }

    public double MaxX { get; set; }

    public double MaxY { get; set; }

    #endregion // Public properties
  }
}
