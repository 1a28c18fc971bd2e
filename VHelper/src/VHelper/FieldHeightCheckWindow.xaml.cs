/*
 * Represents one road point in a height check. It stores the raw position and heights and exposes
 * display copies multiplied by UnitScale. Include is the only property that notifies bound views
 * when it changes.
 */
using System.ComponentModel;
using System.Linq; using System.Text;
using System.Windows; using System.Windows.Data; using System.Windows.Media;
using Microsoft.Win32;

namespace VHelper {
  public sealed class FieldHeightRow : System.ComponentModel.INotifyPropertyChanged {
    private bool _include = true;
    public double UnitScale { get; set; } = 1.0;
    public long RoadId { get; set; }
    public bool IsConnector { get; set; }
    public int PointIndex { get; set; }
    public double PositionM { get; set; }
    public double ZBeforeM { get; set; }
    public double ZAfterM { get; set; }
    public double? GradePct { get; set; }
    /// <summary>
    /// The label is a ResourceStrings prefix chosen by IsConnector, followed by the id.
    /// </summary>
    public string Road { get { return (this.IsConnector ? ResourceStrings.GetString(752285956) : ResourceStrings.GetString(752228448)) + RoadId.ToString(); } }
    /// <summary>
    /// One-based for display, so PointIndex 0 shows as 1.
    /// </summary>
    public int Point { get { return PointIndex + 1; } }
    public double Position { get { return PositionM * UnitScale; } }
    public double OldZ { get { return ZBeforeM * UnitScale; } }
    public double NewZ { get { return ZAfterM * UnitScale; } }
    /// <summary>
    /// With UnitScale 2, ZBeforeM 10 and ZAfterM 11.5, Change is 3.
    /// </summary>
    public double Change { get { return (ZAfterM - ZBeforeM) * UnitScale; } }
    public double? Grade { get { return GradePct; } }
    /// <summary>
    /// Defaults to true; assigning the current value raises nothing.
    /// </summary>
    public bool Include { get { return _include; } set { bool hasChanged = _include != value; if (!hasChanged) { return; } _include = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(ResourceStrings.GetString(752285904))); } }
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
  }
}
