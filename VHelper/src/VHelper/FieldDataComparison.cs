/*
 * Defines the data objects for comparing field study data with simulation. Study settings link
 * lanes to queue counters and segments to travel time measurements. A study item exposes a
 * ServiceRecord's values for display, and queue rows hold observed queue statistics. A queue row
 * receives its simulated average and maximum later through SetSimulated, which also sets Status
 * and raises change notifications so bound views refresh. Until that call, the simulated and
 * difference properties are null.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq; using System.IO.Compression; using System.Net; using System.Text;
using System.Windows; using System.Windows.Controls; using System.Windows.Media; using System.Windows.Media.Imaging; using System.Windows.Threading;
using System.Xml.Schema;
using Microsoft.Win32;
using NLog;
using QuickGraph;
using QuickGraph.Algorithms.ShortestPath;

namespace VHelper {
  public sealed class FieldDataStudySettings {
    /// <summary>
    /// Both link lists start empty rather than null, so callers can add to them without a check.
    /// </summary>
    public System.Collections.Generic.List<FieldDataLaneLink> QueueCounters { get; set; } = new System.Collections.Generic.List<FieldDataLaneLink>();
    public System.Collections.Generic.List<FieldDataSegmentLink> TravelTimeMeasurements { get; set; } = new System.Collections.Generic.List<FieldDataSegmentLink>();
    public FieldDataStudySettings() {
    }

    public string FilePath { get; set; }
    public long NodeId { get; set; }
    public long SignalControllerId { get; set; }
  }
  internal sealed class FieldDataStudyItem {
    public ServiceRecord Study { get; set; }
    public FieldDataStudySettings Settings { get; set; }
    /// <summary>
    /// Every display property reads Study on each access, so Study must be set before these are
    /// read, or they throw NullReferenceException.
    /// </summary>
    public string Kind { get { return this.Study.jrl(); } }
    public string Site { get { return this.Study.jrg(); } }
    /// <summary>
    /// The date is formatted with a format string from ResourceStrings under CurrentCulture.
    /// </summary>
    public string Date { get { return this.Study.adzf(this.Study.adyq()).ToString(ResourceStrings.GetString(752233455), System.Globalization.CultureInfo.CurrentCulture); } }
    public string Analyst { get { return this.Study.jrh(); } }
    /// <summary>
    /// Only the file-name part of the study's path is shown.
    /// </summary>
    public string FileName { get { return System.IO.Path.GetFileName(this.Study.FilePath); } }
  }
  public sealed class FieldDataLaneLink {
    public string Lane { get; set; }
    public long QueueCounterId { get; set; }
  }
  public sealed class FieldDataObjectOption {
    public long Id { get; set; }
    public string Label { get; set; }
    /// <summary>
    /// Returning Label means any list that displays items through ToString shows the label rather
    /// than the type name.
    /// </summary>
    public override string ToString() { return this.Label; }
  }
  public sealed class FieldDataSegmentLink {
    public string Direction { get; set; }
    public string From { get; set; }
    public string To { get; set; }
    public long TravelTimeMeasurementId { get; set; }
  }
  public sealed class FieldQueueRow : System.ComponentModel.INotifyPropertyChanged {
    private long _queueCounterId;
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    public string Lane { get; set; }
    public int Cycles { get; set; }
    public double AverageVehicles { get; set; }
    public int MaxVehicles { get; set; }
    public double P95Vehicles { get; set; }
    public double AverageLength { get; set; }
    public double MaxLength { get; set; }
    public double P95Length { get; set; }
    public long QueueCounterId {
      get { long returns; returns = _queueCounterId; return returns; }
      // Notifies only on a real change, so assigning the same id again raises no event.
      set { bool unchanged; unchanged = _queueCounterId == value; if (unchanged) { } else { _queueCounterId = value; Changed(ResourceStrings.GetString(752280096)); } }
    }
    public double? SimulatedAverage { get; private set; }
    public double? SimulatedMax { get; private set; }
    public double? MaxDifference { get { double? returns; returns = this.SimulatedMax.HasValue ? (double?)(this.SimulatedMax.GetValueOrDefault() - this.MaxLength) : null; return returns; } }
    /// <summary>
    /// The percentage is relative to the observed MaxLength and is null when that is zero or less.
    /// For example, MaxLength 50 and SimulatedMax 60 give MaxDifference 10 and 20 percent.
    /// </summary>
    public double? MaxDifferencePercent { get { double? returns; returns = !this.SimulatedMax.HasValue || !(this.MaxLength > 0d) ? null : (double?)((this.SimulatedMax.GetValueOrDefault() - this.MaxLength) / this.MaxLength * 100.0); return returns; } }
    public string Status { get; private set; }

    /// <summary>
    /// Status comes from pl.fwi given the counter id, the simulated max and MaxLength. Five
    /// notifications follow because the difference properties are computed and have no setter that
    /// could raise their own.
    /// </summary>
    internal void SetSimulated(double? average, double? max) {
      SimulatedAverage = average;
      SimulatedMax = max;
      Status = pl.fwi(QueueCounterId, max, MaxLength);
      Changed(ResourceStrings.GetString(752283015));
      Changed(ResourceStrings.GetString(752282668));
      Changed(ResourceStrings.GetString(752286069));
      Changed(ResourceStrings.GetString(752282655));
      Changed(ResourceStrings.GetString(752230021));
    }

    private void Changed(string name) {
      PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
    }
  }
}
