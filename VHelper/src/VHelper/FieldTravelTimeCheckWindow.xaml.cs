/*
 * Holds one travel time segment's observed statistics and, after SetSimulated, the simulated mean
 * along with its difference and status. TravelTimeMeasurementId and SetSimulated raise
 * PropertyChanged so a bound grid refreshes the computed columns, which have no setters of their
 * own.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq; using System.IO.Compression; using System.Text;
using System.Windows; using System.Windows.Data; using System.Windows.Media;
using Microsoft.Win32;

namespace VHelper {
  public sealed class FieldTravelTimeRow : System.ComponentModel.INotifyPropertyChanged {
    private long _measurementId;
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    public string Site { get; set; }
    public string Direction { get; set; }
    public string From { get; set; }
    public string To { get; set; }
    public bool IsWholeRun { get; set; }
    public int Runs { get; set; }
    public double ObservedMean { get; set; }
    public double ObservedMin { get; set; }
    public double ObservedMax { get; set; }
    public double Distance { get; set; }
    public double AverageSpeed { get; set; }
    public double Stops { get; set; }
    public double StoppedDelay { get; set; }
    public double? FromLat { get; set; }
    public double? FromLon { get; set; }
    public double? ToLat { get; set; }
    public double? ToLon { get; set; }
    /// <summary>
    /// Raises a change only when the id differs from the stored one.
    /// </summary>
    public long TravelTimeMeasurementId { get { long returns; returns = _measurementId; return returns; } set { bool unchanged; unchanged = _measurementId == value; if (unchanged) { } else { _measurementId = value; Changed(ResourceStrings.GetString(752280258)); } } }
    public double? SimulatedMean { get; private set; }
    public double? Difference { get { double? returns; returns = SimulatedMean.HasValue ? (double?)(SimulatedMean.GetValueOrDefault() - ObservedMean) : null; return returns; } }
    /// <summary>
    /// The difference is simulated minus observed. For example, ObservedMean 120 and simulated 132
    /// give 12 and 10 percent. With ObservedMean zero or less, the percentage is null while
    /// Difference still has a value.
    /// </summary>
    public double? DifferencePercent { get { double? returns; returns = !SimulatedMean.HasValue || !(ObservedMean > 0d) ? null : (double?)((SimulatedMean.GetValueOrDefault() - ObservedMean) / ObservedMean * 100.0); return returns; } }
    public string Status { get; private set; }

    internal void SetSimulated(double? simulated) {
      SimulatedMean = simulated;
      // Status is recomputed by pl.fwi from the id, the simulated mean and ObservedMean on every
      // call, including when simulated is null.
      Status = pl.fwi(TravelTimeMeasurementId, simulated, ObservedMean);
      Changed(ResourceStrings.GetString(752281952));
      Changed(ResourceStrings.GetString(752281929));
      Changed(ResourceStrings.GetString(752283285));
      Changed(ResourceStrings.GetString(752230021));
    }

    private void Changed(string name) {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
  }
}
