/*
 * Plain settable container for one demand matrix, with no validation.
 */
namespace VHelper;

public class VISSIMMatrix
{
  public VISSIMMatrix()
  {
  }

  public int ID { get; set; }

  public string Name { get; set; }

  public int FromTime { get; set; }

  public int ToTime { get; set; }

  /// <summary>
  /// Nothing recomputes the sums or extremes when this changes.
  /// </summary>
  public double[,] Demand { get; set; }

  public double[] RowSum { get; set; }

  public double[] ColumnSum { get; set; }

  public double MaxValue { get; set; }

  public double MinValue { get; set; }
}
