/*
 * Row and settings models that set field observations beside simulation output in grids. Height
 * rows store metres and scale them for display. Queue and travel-time rows hold observed
 * statistics and a linked counter or measurement ID. Their simulated values arrive later through
 * SetSimulated, which also derives differences and a status and raises change notifications so
 * bound grids refresh. Study settings record which queue counter belongs to each lane and which
 * travel time measurement to each segment, and a study item formats a stored record for a list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace VHelper
{
    public sealed class FieldHeightRow : INotifyPropertyChanged
    {
        private bool _include = true;
        /// <summary>
        /// The display factor is applied to every length the row shows. It defaults to 1, so values
        /// show in metres until a caller sets it.
        /// </summary>
        public double UnitScale { get; set; } = 1;
        public long RoadId { get; set; }
        public bool IsConnector { get; set; }
        public int PointIndex { get; set; }
        public double PositionM { get; set; }
        public double ZBeforeM { get; set; }
        public double ZAfterM { get; set; }
        public double? GradePct { get; set; }

        public string Road { get { return (IsConnector ? "Connector " : "Road ") + RoadId.ToString(); } }
        /// <summary>
        /// One-based number for display, taken from the zero-based index.
        /// </summary>
        public int Point { get { return PointIndex + 1; } }
        public double Position { get { return PositionM * UnitScale; } }
        public double OldZ { get { return ZBeforeM * UnitScale; } }
        public double NewZ { get { return ZAfterM * UnitScale; } }
        /// <summary>
        /// Computed from the raw metres before scaling: a rise from 10 m to 12.5 m with UnitScale 2
        /// shows as 5.
        /// </summary>
        public double Change { get { return (ZAfterM - ZBeforeM) * UnitScale; } }
        public double? Grade { get { return GradePct; } }
        public bool Include
        {
            get { return _include; }
            set
            {
                // Only a real change raises the event. Include is the only property of this row
                // that notifies.
                if (_include == value) return;
                _include = value;
                var changed = PropertyChanged;
                if (changed != null) changed(this, new PropertyChangedEventArgs("Include"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public sealed class FieldDataObjectOption
    {
        public long Id { get; set; }
        public string Label { get; set; }
        /// <summary>
        /// Returns the label so that controls showing items by ToString display the text.
        /// </summary>
        public override string ToString() { return Label; }
    }

    public sealed class FieldQueueRow : INotifyPropertyChanged
    {
        private long _queueCounterId;
        public string Lane { get; set; }
        public int Cycles { get; set; }
        public double AverageVehicles { get; set; }
        public int MaxVehicles { get; set; }
        public double P95Vehicles { get; set; }
        public double AverageLength { get; set; }
        public double MaxLength { get; set; }
        public double P95Length { get; set; }
        public long QueueCounterId
        {
            get { return _queueCounterId; }
            set
            {
                // The same-value guard avoids raising the event when nothing changed.
                if (_queueCounterId == value) return;
                _queueCounterId = value;
                Changed("QueueCounterId");
            }
        }
        public double? SimulatedAverage { get; private set; }
        public double? SimulatedMax { get; private set; }
        /// <summary>
        /// Null until a simulated maximum is set. A positive value means the simulated queue is
        /// longer than observed.
        /// </summary>
        public double? MaxDifference { get { return SimulatedMax - MaxLength; } }
        public double? MaxDifferencePercent
        {
            // Null when the observed maximum is not positive. For example, simulated 60 against
            // observed 50 gives 20.
            get { return SimulatedMax != null && MaxLength > 0 ? (SimulatedMax - MaxLength) / MaxLength * 100 : null; }
        }
        public string Status { get; private set; }

        internal void SetSimulated(double? average, double? max)
        {
            SimulatedAverage = average;
            SimulatedMax = max;
            // Status comes from the travel-time classifier, given the counter ID, the simulated
            // maximum and the observed maximum length. The averages play no part in it.
            Status = TravelTimeReports.ClassifyTravelTime(QueueCounterId, max, MaxLength);
            // The computed difference properties have no setters of their own, so each dependent
            // name must be announced here.
            Changed("SimulatedAverage");
            Changed("SimulatedMax");
            Changed("MaxDifference");
            Changed("MaxDifferencePercent");
            Changed("Status");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void Changed(string name) { var changed = PropertyChanged; if (changed != null) changed(this, new PropertyChangedEventArgs(name)); }
    }

    public sealed class FieldDataLaneLink
    {
        public string Lane { get; set; }
        public long QueueCounterId { get; set; }
    }

    public sealed class FieldDataSegmentLink
    {
        public string Direction { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public long TravelTimeMeasurementId { get; set; }
    }

    public sealed class FieldTravelTimeRow : INotifyPropertyChanged
    {
        private long _measurementId;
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
        public long TravelTimeMeasurementId
        {
            get { return _measurementId; }
            set
            {
                if (_measurementId == value) return;
                _measurementId = value;
                Changed("TravelTimeMeasurementId");
            }
        }
        public double? SimulatedMean { get; private set; }
        /// <summary>
        /// Null while no simulated mean is set.
        /// </summary>
        public double? Difference { get { return SimulatedMean - ObservedMean; } }
        public double? DifferencePercent
        {
            // Simulated 132 s against observed 120 s gives 10. A zero observed mean gives null
            // instead of dividing by zero.
            get { return SimulatedMean != null && ObservedMean > 0 ? (SimulatedMean - ObservedMean) / ObservedMean * 100 : null; }
        }
        public string Status { get; private set; }

        internal void SetSimulated(double? simulated)
        {
            SimulatedMean = simulated;
            Status = TravelTimeReports.ClassifyTravelTime(TravelTimeMeasurementId, simulated, ObservedMean);
            Changed("SimulatedMean");
            Changed("Difference");
            Changed("DifferencePercent");
            Changed("Status");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void Changed(string name) { var changed = PropertyChanged; if (changed != null) changed(this, new PropertyChangedEventArgs(name)); }
    }

    public sealed class FieldDataStudySettings
    {
        public string FilePath { get; set; }
        public long NodeId { get; set; }
        public long SignalControllerId { get; set; }
        /// <summary>
        /// Both lists start empty, so a new settings object can be filled without null checks.
        /// </summary>
        public List<FieldDataLaneLink> QueueCounters { get; set; } = new List<FieldDataLaneLink>();
        public List<FieldDataSegmentLink> TravelTimeMeasurements { get; set; } = new List<FieldDataSegmentLink>();
    }

    internal sealed class FieldDataStudyItem
    {
        public ServiceRecord Study { get; set; }
        public FieldDataStudySettings Settings { get; set; }
        /// <summary>
        /// Every display property reads through Study, which must be set before the item is bound.
        /// </summary>
        public string Kind { get { return Study.KindName(); } }
        public string Site { get { return Study.GetSummary(); } }
        /// <summary>
        /// The creation time is converted to local time and shown as a short date in the current
        /// culture.
        /// </summary>
        public string Date { get { return Study.ToLocalTime(Study.GetCreated()).ToString("d", CultureInfo.CurrentCulture); } }
        public string Analyst { get { return Study.GetDetail(); } }
        public string FileName { get { return Path.GetFileName(Study.FilePath); } }
    }

    public sealed class FieldSignalPhaseRow
    {
        public int Phase { get; set; }
        public int Cycles { get; set; }
        public double? GreenMean { get; set; }
        public double? GreenMin { get; set; }
        public double? GreenMax { get; set; }
        public double? YellowMean { get; set; }
        public double? AllRedMean { get; set; }
        public double? SplitMean { get; set; }
        public double? SplitMin { get; set; }
        public double? SplitMax { get; set; }
        public double? ModelSplit { get; set; }
        public double? ModelMaxSplit { get; set; }
        public double? ModelYellow { get; set; }
        public double? ModelAllRed { get; set; }
        /// <summary>
        /// Positive when the field split exceeds the model split, and null unless both are known.
        /// </summary>
        public double? SplitDifference { get { return ModelSplit != null && SplitMean != null ? SplitMean - ModelSplit : null; } }
        public string Status { get; set; }
    }

}
