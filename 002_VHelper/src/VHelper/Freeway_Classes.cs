using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;

namespace VHelper
{


    public sealed class FreewayCorridorDefinition : INotifyPropertyChanged
    {
        private int _id;
        private string _name;
        private string _displayOrientation;
        private CorridorType _corridorType;
        private ArterialPathDisplayMode _arterialPathDisplayMode;
        private bool _isVisible;
        private ObservableCollection<FreewayPathDefinition> _paths;
        private ObservableCollection<FreewayPathConnectionDefinition> _pathConnections;
        private ObservableCollection<ArterialObservedFlowDefinition> _arterialObservedFlows;
        private ObservableCollection<ArterialIntersectionDisplayOverride> _arterialIntersectionDisplayOverrides;
        private List<string> _excludedODMEZoneKeys;
        private List<CorridorODPairRule> _oDPairRules;

        public FreewayCorridorDefinition()
        {
            Paths = new ObservableCollection<FreewayPathDefinition>();
            PathConnections = new ObservableCollection<FreewayPathConnectionDefinition>();
            ArterialObservedFlows = new ObservableCollection<ArterialObservedFlowDefinition>();
            ArterialIntersectionDisplayOverrides = new ObservableCollection<ArterialIntersectionDisplayOverride>();
            ExcludedODMEZoneKeys = new List<string>();
            ODPairRules = new List<CorridorODPairRule>();
            CorridorType = CorridorType.Freeway;
            IsVisible = true;
            DisplayOrientation = FreewayCorridorGraphLayout.DefaultDisplayOrientation;
            ArterialPathDisplayMode = ArterialPathDisplayMode.Combined;
        }

        public List<ArterialApproachDefinition> ArterialApproaches
        {
            get => _arterialApproaches;
            set => _arterialApproaches = value;
        }

        private List<ArterialApproachDefinition> _arterialApproaches = new List<ArterialApproachDefinition>();

        public int Id
        {
            get => _id;
            set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                RaisePropertyChanged(nameof(Id));
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        public string DisplayOrientation
        {
            get => _displayOrientation;
            set
            {
                if (string.Equals(_displayOrientation, value, StringComparison.Ordinal))
                {
                    return;
                }

                _displayOrientation = value;
                RaisePropertyChanged(nameof(DisplayOrientation));
            }
        }

        public CorridorType CorridorType
        {
            get => _corridorType;
            set
            {
                if (_corridorType == value)
                {
                    return;
                }

                _corridorType = value;
                RaisePropertyChanged(nameof(CorridorType));
                RaisePropertyChanged(nameof(CanToggleVisibility));
                if (_corridorType == CorridorType.Freeway)
                {
                    IsVisible = true;
                }
            }
        }

        public bool CanToggleVisibility => CorridorType == CorridorType.Arterial;

        public ArterialPathDisplayMode ArterialPathDisplayMode
        {
            get => _arterialPathDisplayMode;
            set
            {
                if (_arterialPathDisplayMode == value)
                {
                    return;
                }

                _arterialPathDisplayMode = value;
                RaisePropertyChanged(nameof(ArterialPathDisplayMode));
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                var effectiveValue = CorridorType == CorridorType.Freeway || value;
                if (_isVisible == effectiveValue)
                {
                    return;
                }

                _isVisible = effectiveValue;
                RaisePropertyChanged(nameof(IsVisible));
            }
        }

        public ObservableCollection<FreewayPathDefinition> Paths
        {
            get => _paths;
            private set => _paths = value;
        }

        public ObservableCollection<FreewayPathConnectionDefinition> PathConnections
        {
            get => _pathConnections;
            private set => _pathConnections = value;
        }

        public ObservableCollection<ArterialObservedFlowDefinition> ArterialObservedFlows
        {
            get => _arterialObservedFlows;
            private set => _arterialObservedFlows = value;
        }

        public ObservableCollection<ArterialIntersectionDisplayOverride> ArterialIntersectionDisplayOverrides
        {
            get => _arterialIntersectionDisplayOverrides;
            set => _arterialIntersectionDisplayOverrides = value;
        }

        public List<string> ExcludedODMEZoneKeys
        {
            get => _excludedODMEZoneKeys;
            set => _excludedODMEZoneKeys = value;
        }

        public List<CorridorODPairRule> ODPairRules
        {
            get => _oDPairRules;
            set => _oDPairRules = value;
        }

        internal bool IsZoneKeyIncluded(string zoneKey)
        {
            return string.IsNullOrWhiteSpace(zoneKey) ||
                ExcludedODMEZoneKeys == null ||
                !ExcludedODMEZoneKeys.Any(item => string.Equals(item, zoneKey, StringComparison.OrdinalIgnoreCase));
        }

        internal void SetZoneKeyExcluded(string zoneKey, bool included)
        {
            if (string.IsNullOrWhiteSpace(zoneKey)) return;
            if (ExcludedODMEZoneKeys == null) ExcludedODMEZoneKeys = new List<string>();
            ExcludedODMEZoneKeys.RemoveAll(item => string.Equals(item, zoneKey, StringComparison.OrdinalIgnoreCase));
            if (!included) ExcludedODMEZoneKeys.Add(zoneKey);
        }

        public FreewayPathDefinition GetGeneralPurposePath()
        {
            return Paths?.FirstOrDefault(item => item != null && item.PathType == FreewayPathType.GeneralPurpose);
        }

        public FreewayPathDefinition GetDisplayPath()
        {
            if (CorridorType != CorridorType.Arterial)
            {
                return GetGeneralPurposePath();
            }

            return Paths?
                .Where(item => item != null && item.PathType != FreewayPathType.CD)
                .OrderBy(item => item.PathType == FreewayPathType.GeneralPurpose ? 0 : 1)
                .ThenBy(item => item.Id)
                .FirstOrDefault();
        }

        public FreewayPathDefinition GetPathById(int? pathId)
        {
            if (!pathId.HasValue)
            {
                return null;
            }

            return Paths?.FirstOrDefault(item => item != null && item.Id == pathId.Value);
        }

        public override string ToString() => Name;

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }

    public sealed class FreewayPathConnectionDefinition : INotifyPropertyChanged
    {
        private int _id;
        private string _name;
        private int? _fromPathId;
        private int? _toPathId;
        private string _linkConnectorSequence;
        private bool _isDisplayed;

        public FreewayPathConnectionDefinition()
        {
            IsDisplayed = true;
        }

        public int Id
        {
            get => _id;
            set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                RaisePropertyChanged(nameof(Id));
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        public int? FromPathId
        {
            get => _fromPathId;
            set
            {
                if (_fromPathId == value)
                {
                    return;
                }

                _fromPathId = value;
                RaisePropertyChanged(nameof(FromPathId));
            }
        }

        public int? ToPathId
        {
            get => _toPathId;
            set
            {
                if (_toPathId == value)
                {
                    return;
                }

                _toPathId = value;
                RaisePropertyChanged(nameof(ToPathId));
            }
        }

        public string LinkConnectorSequence
        {
            get => _linkConnectorSequence;
            set
            {
                if (string.Equals(_linkConnectorSequence, value, StringComparison.Ordinal))
                {
                    return;
                }

                _linkConnectorSequence = value;
                RaisePropertyChanged(nameof(LinkConnectorSequence));
            }
        }

        public bool IsDisplayed
        {
            get => _isDisplayed;
            set
            {
                if (_isDisplayed == value)
                {
                    return;
                }

                _isDisplayed = value;
                RaisePropertyChanged(nameof(IsDisplayed));
            }
        }

        public override string ToString() => Name;

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public sealed class FreewayPathDefinition : INotifyPropertyChanged
    {
        private int _id;
        private string _name;
        private string _displayOrientation;
        private string _userEnteredLinkConnectorSequence;
        private string _linkConnectorSequence;
        private FreewayPathType _pathType;
        private int? _parentPathId;
        private long? _parentEntryConnectorID;
        private long? _parentExitConnectorID;
        private int _trimmedCommonStartElementCount;
        private int _trimmedCommonEndElementCount;

        public FreewayPathDefinition()
        {
            _pathType = FreewayPathType.CD;
        }

        public int Id
        {
            get => _id;
            set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                RaisePropertyChanged(nameof(Id));
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        public string DisplayOrientation
        {
            get => _displayOrientation;
            set
            {
                if (string.Equals(_displayOrientation, value, StringComparison.Ordinal))
                {
                    return;
                }

                _displayOrientation = value;
                RaisePropertyChanged(nameof(DisplayOrientation));
            }
        }

        public string LinkConnectorSequence
        {
            get => _linkConnectorSequence;
            set
            {
                if (string.Equals(_linkConnectorSequence, value, StringComparison.Ordinal))
                {
                    return;
                }

                _linkConnectorSequence = value;
                RaisePropertyChanged(nameof(LinkConnectorSequence));
                RaisePropertyChanged(nameof(EffectiveLinkConnectorSequenceToolTip));
            }
        }

        public string UserEnteredLinkConnectorSequence
        {
            get => _userEnteredLinkConnectorSequence;
            set
            {
                if (string.Equals(_userEnteredLinkConnectorSequence, value, StringComparison.Ordinal))
                {
                    return;
                }

                _userEnteredLinkConnectorSequence = value;
                RaisePropertyChanged(nameof(UserEnteredLinkConnectorSequence));
                RaisePropertyChanged(nameof(EffectiveLinkConnectorSequenceToolTip));
            }
        }

        public FreewayPathType PathType
        {
            get => _pathType;
            set
            {
                if (_pathType == value)
                {
                    return;
                }

                _pathType = value;
                RaisePropertyChanged(nameof(PathType));
                RaisePropertyChanged(nameof(EffectiveLinkConnectorSequenceToolTip));
            }
        }

        [XmlIgnore]
        public int TrimmedCommonStartElementCount => _trimmedCommonStartElementCount;

        [XmlIgnore]
        public int TrimmedCommonEndElementCount => _trimmedCommonEndElementCount;

        [XmlIgnore]
        public string EffectiveLinkConnectorSequenceToolTip
        {
            get
            {
                var effectiveSequence = string.IsNullOrWhiteSpace(LinkConnectorSequence)
                    ? "(default path link sequence)"
                    : LinkConnectorSequence;
                var prefix = "Path connector sequence: " + effectiveSequence;
                if (PathType != FreewayPathType.CD)
                {
                    return prefix + Environment.NewLine + "Ramp insertion adjustments apply only to CD paths.";
                }

                if (_trimmedCommonStartElementCount == 0 && _trimmedCommonEndElementCount == 0)
                {
                    return prefix + Environment.NewLine + "CD trim counts: none trimmed.";
                }

                return string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}" + Environment.NewLine + "CD trim counts: Entry {1}, Exit {2}.",
                    prefix,
                    _trimmedCommonStartElementCount,
                    _trimmedCommonEndElementCount);
            }
        }

        internal void SetTrimmedElementCounts(int trimmedCommonStartElementCount, int trimmedCommonEndElementCount)
        {
            if (_trimmedCommonStartElementCount == trimmedCommonStartElementCount &&
                _trimmedCommonEndElementCount == trimmedCommonEndElementCount)
            {
                return;
            }

            _trimmedCommonStartElementCount = trimmedCommonStartElementCount;
            _trimmedCommonEndElementCount = trimmedCommonEndElementCount;
            RaisePropertyChanged(nameof(TrimmedCommonStartElementCount));
            RaisePropertyChanged(nameof(TrimmedCommonEndElementCount));
            RaisePropertyChanged(nameof(EffectiveLinkConnectorSequenceToolTip));
        }

        public int? ParentPathId
        {
            get => _parentPathId;
            set
            {
                if (_parentPathId == value)
                {
                    return;
                }

                _parentPathId = value;
                RaisePropertyChanged(nameof(ParentPathId));
            }
        }

        public long? ParentEntryConnectorID
        {
            get => _parentEntryConnectorID;
            set
            {
                if (_parentEntryConnectorID == value)
                {
                    return;
                }

                _parentEntryConnectorID = value;
                RaisePropertyChanged(nameof(ParentEntryConnectorID));
            }
        }

        public long? ParentExitConnectorID
        {
            get => _parentExitConnectorID;
            set
            {
                if (_parentExitConnectorID == value)
                {
                    return;
                }

                _parentExitConnectorID = value;
                RaisePropertyChanged(nameof(ParentExitConnectorID));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class FreewaySegment
    {
        public FreewaySegment()
        {

        }

        public long LinkID
        {
            get { return _linkID; }
            set { _linkID = value; }
        }

        public int LinkBehaviorTypeID
        {
            get { return _linkBehaviorTypeID; }
            set { _linkBehaviorTypeID = value; }
        }

        public int NumLanes
        {
            get { return _numLanes; }
            set { _numLanes = value; }
        }

        public double StartPosition
        {
            get { return _startPosition; }
            set { _startPosition = value; }
        }

        public double EndPosition
        {
            get { return _endPosition; }
            set { _endPosition = value; }
        }

        public FreewaySegmentType SegmentType
        {
            get { return _segmentType; }
            set { _segmentType = value; }
        }

        public int AlignmentOffsetLanes
        {
            get { return _alignmentOffsetLanes; }
            set { _alignmentOffsetLanes = value; }
        }

        public List<long> RampIDs
        {
            get { return _rampIDs; }
            set { _rampIDs = value; }
        }

        public List<int> RampNumLanes
        {
            get { return _rampNumLanes; }
            set { _rampNumLanes = value; }
        }

        public List<RampType> RampTypes
        {
            get { return _rampTypes; }
            set { _rampTypes = value; }
        }

        public List<double> RampPositions
        {
            get { return _rampPositions; }
            set { _rampPositions = value; }
        }

        public List<string> RampNames
        {
            get { return _rampNames; }
            set { _rampNames = value; }
        }

        public FreewaySegment CreateDisplayCopy()
        {
            var copy = (FreewaySegment)MemberwiseClone();
            copy.RampIDs = _rampIDs == null ? new List<long>() : new List<long>(_rampIDs);
            copy.RampNumLanes = _rampNumLanes == null ? new List<int>() : new List<int>(_rampNumLanes);
            copy.RampTypes = _rampTypes == null ? new List<RampType>() : new List<RampType>(_rampTypes);
            copy.RampPositions = _rampPositions == null ? new List<double>() : new List<double>(_rampPositions);
            copy.RampNames = _rampNames == null ? new List<string>() : new List<string>(_rampNames);
            return copy;
        }

        private long _linkID;
        private int _linkBehaviorTypeID = 1;
        private int _numLanes;
        private double _startPosition;
        private double _endPosition;
        private FreewaySegmentType _segmentType;
        private int _alignmentOffsetLanes;
        private List<long> _rampIDs = new List<long>();
        private List<int> _rampNumLanes = new List<int>();
        private List<RampType> _rampTypes = new List<RampType>();
        private List<double> _rampPositions = new List<double>();
        private List<string> _rampNames = new List<string>();
    }

    public class GeneratedZoneAssignment
    {
        public string StableKey { get; set; }
        public int ZoneId { get; set; }
        public string StreetLightZoneId { get; set; }
        public string LastKnownDescription { get; set; }
        public bool IsRetired { get; set; }
    }

    /// <summary>
    /// Gap and Time pair for traffic analysis.
    /// </summary>
    internal class GapTime
    {
        public double Gap { get; set; }
        public double Time { get; set; }
    }
}
