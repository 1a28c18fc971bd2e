/*
 * Holds one observed arterial flow target as a bindable object. Identity and element fields raise
 * change notifications through SetProperty, and per-interval targets live in EnteredTargets, keyed
 * by start time. The collected target, source, matched OD pairs and status are set internally and
 * marked XmlIgnore, so XmlSerializer writes only the entered data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace VHelper {
    public sealed class ArterialObservedFlowDefinition : ObservableObject {
        private int _id;
        private string _name;
        private ArterialObservedElementType _elementType;
        private long _elementId;
        private double? _collectedTarget;
        private string _targetSource;
        private string _matchedODPairs;
        private string _status;
        /// <summary>
        /// Starts true, so a newly created definition is enabled until it is set otherwise.
        /// </summary>
        private bool _isEnabled = true;

        public List<ArterialObservedFlowTarget> EnteredTargets { get; set; } = [];

        public int Id { get => _id; set => SetProperty(ref _id, value, "Id"); }
        public bool IsEnabled { get => _isEnabled; set => SetProperty(ref _isEnabled, value, "IsEnabled"); }
        public string Name { get => _name; set => SetProperty(ref _name, value, "Name"); }
        public ArterialObservedElementType ElementType { get => _elementType; set => SetProperty(ref _elementType, value, "ElementType"); }
        public long ElementId { get => _elementId; set => SetProperty(ref _elementId, value, "ElementId"); }

        /// <summary>
        /// Returns the total of the first entry with the exact start time, or null when the list is
        /// null or holds no match.
        /// </summary>
        internal double? EnteredTargetFor(int startTime) {
            return EnteredTargets?
                .FirstOrDefault(target => target.StartTime == startTime)?
                .Total;
        }

        internal void SetEnteredTarget(int startTime, double? total) {
            // Returns early when nothing would change, so setting 900 twice for 25200 raises no
            // notification, and a null total with no entry also counts as no change.
            if (EnteredTargetFor(startTime) == total) return;
            if (EnteredTargets == null) EnteredTargets = [];

            // Removing before adding keeps at most one entry per start time, and lets a null total
            // simply delete the entry.
            EnteredTargets.RemoveAll(target => target.StartTime == startTime);
            if (total.HasValue)
                EnteredTargets.Add(new ArterialObservedFlowTarget {
                    StartTime = startTime,
                    Total = total.Value
                });
            // Raised under the name EnteredTargetCells rather than EnteredTargets, so bindings on
            // that name refresh.
            NotifyPropertyChanged("EnteredTargetCells");
        }

        [XmlIgnore]
        public double? CollectedTarget
        {
            get => _collectedTarget;
            internal set {
                // TargetCell reads the same field, so it is told to refresh only when SetProperty
                // reports a change.
                if (SetProperty(ref _collectedTarget, value, "CollectedTarget"))
                    NotifyPropertyChanged("TargetCell");
            }
        }

        [XmlIgnore]
        public double? TargetCell { get => _collectedTarget; set { } }

        [XmlIgnore]
        public string TargetSource { get => _targetSource; internal set => SetProperty(ref _targetSource, value, "TargetSource"); }

        [XmlIgnore]
        public string MatchedODPairs { get => _matchedODPairs; internal set => SetProperty(ref _matchedODPairs, value, "MatchedODPairs"); }

        [XmlIgnore]
        public string Status { get => _status; internal set => SetProperty(ref _status, value, "Status"); }

        public override string ToString() {
            return string.IsNullOrWhiteSpace(Name)
                ? ElementType + ": " + ElementId
                : Name;
        }

        internal static string GetDisplayName(ArterialObservedFlowDefinition definition) {
            // Unlike ToString, it trims the name and accepts a null definition, so a name of "
            // North " gives "North".
            return string.IsNullOrWhiteSpace(definition?.Name)
                ? definition?.ElementType + ": " + definition?.ElementId
                : definition.Name.Trim();
        }
    }
}
