/*
 * Holds one signal controller's settings and timing, and gives bound views display texts for that
 * timing. Each timing text reads "-" until HasLoadedTiming is set true. Setting the flag is what
 * raises PropertyChanged for those texts, because CycleLength, OffSet and IsCoordinated raise
 * nothing when assigned, so they should be set before the flag.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace VHelper
{
    public class VISSIMSignalController : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public long ID { get; set; }
        public string Name { get; set; }

        public VISSIMSignalControllerType SignalType { get; set; } = VISSIMSignalControllerType.Unknown;
        public string SupplyFile1 { get; set; }
        public string SupplyFile2 { get; set; }

        public bool OptimizeOffset { get; set; } = false;

        public bool OptimizeSplit { get; set; } = false;

        /// <summary>
        /// Starts as an empty dictionary rather than null, so callers can add groups without
        /// creating one.
        /// </summary>
        public Dictionary<long, VISSIMSignalGroup> SignalGroups { get; set; } = new Dictionary<long, VISSIMSignalGroup>();

        private bool hasLoadedTiming = false;
        public bool HasLoadedTiming
        {
            get => hasLoadedTiming;
            // Notifies on every assignment, even when the value is unchanged.
            internal set
            {
                hasLoadedTiming = value;

                // The fourth property name comes from a resource lookup rather than nameof.
                string[] properties = new[] {
                    nameof(CycleLengthDisplay),
                    nameof(OffsetDisplay),
                    nameof(CoordinatedDisplay),
                    ResourceStrings.GetString(114491654)
                };

                foreach (string propertyName in properties)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        public string CycleLengthDisplay
        {
            // With CycleLength 90 this shows "90" once timing is loaded, and "-" before that.
            get => HasLoadedTiming ? CycleLength.ToString() : "-";
        }

        public string OffsetDisplay
        {
            get => HasLoadedTiming ? OffSet.ToString() : "-";
        }

        public string CoordinatedDisplay
        {
            // Gives a yes or no text only after timing is loaded.
            get => HasLoadedTiming ? (IsCoordinated ? "是" : "否") : "-";
        }

        public int CycleLength { get; set; }
        public int OffSet { get; set; }

        public bool IsCoordinated { get; set; }
    }
}
