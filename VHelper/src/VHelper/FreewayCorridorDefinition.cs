/*
 * Holds the editable, change-notifying model of a corridor, the paths along it and the connections
 * between those paths. Setters go through SetProperty from ObservableObject and raise extra
 * notifications for values computed from others, so bound views refresh CanToggleVisibility and
 * the path tooltip when their inputs change. The corridor keeps demand totals keyed by zone key
 * and start time, and a list of zone keys left out of OD matrix estimation. Each of these is
 * edited through a setter method that replaces entries rather than duplicating them. Lookup
 * helpers pick the general-purpose path, the path to display, or a path by id.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace VHelper
{
    public sealed partial class FreewayCorridorDefinition : ObservableObject
    {
        private int _id;
        private string _name;
        private string _displayOrientation;
        private CorridorType _corridorType;
        private ArterialPathDisplayMode _arterialPathDisplayMode;
        private bool _isVisible;
        public bool FitsTurningCounts { get; set; } = true;
        public List<ArterialTurnMovementCode> TurnMovementCodes { get; set; } = new List<ArterialTurnMovementCode>();
        public CorridorBottleneckSettings Bottleneck { get; set; } = new CorridorBottleneckSettings();
        /// <summary>
        /// Demand totals per zone key and start time. SetTypedZoneTarget keeps at most one entry
        /// per pair, and if a loaded list holds duplicates, TypedZoneTargetFor reads the last
        /// match.
        /// </summary>
        public List<CorridorTypedZoneTarget> TypedZoneTargets { get; set; } = new List<CorridorTypedZoneTarget>();

        /// <summary>
        /// Every collection starts empty rather than null, so callers can add to it at once.
        /// IsVisible is set explicitly because the CorridorType setter forces visibility only when
        /// the type actually changes.
        /// </summary>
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
            DisplayOrientation = string.Empty;
            ArterialPathDisplayMode = ArterialPathDisplayMode.Combined;
        }

        public int Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public string DisplayOrientation
        {
            get { return _displayOrientation; }
            set { SetProperty(ref _displayOrientation, value); }
        }
        
        public CorridorType CorridorType
        {
            get { return _corridorType; }
            // Unchanged values return early with no notifications. Switching to Freeway forces
            // IsVisible back to true, while switching to Arterial keeps the current visibility.
            set
            {
                if (!SetProperty(ref _corridorType, value)) { return; }
                NotifyPropertyChanged(nameof(CanToggleVisibility));
                if (_corridorType == CorridorType.Freeway)
                {
                    IsVisible = true;
                }
            }
        }
        
        /// <summary>
        /// Only arterial corridors may be hidden. The CorridorType setter raises a notification for
        /// this property, so a bound toggle enables or disables with the type.
        /// </summary>
        public bool CanToggleVisibility
        {
            get { return CorridorType == CorridorType.Arterial; }
        }  
        
        public ArterialPathDisplayMode ArterialPathDisplayMode
        {
            get
            {
                return _arterialPathDisplayMode;
            }
            set
            {
                SetProperty(ref _arterialPathDisplayMode, value);
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            // A Freeway corridor always stores true whatever is assigned. For example, assigning
            // false stores true on a Freeway but stores false on an Arterial.
            set { SetProperty(ref _isVisible, CorridorType == CorridorType.Freeway || value); }
        }
        
        public ObservableCollection<FreewayPathDefinition> Paths
        {
            get;
            private set;
        }

        public ObservableCollection<FreewayPathConnectionDefinition> PathConnections
        {
            get;
            private set;
        }
        
        public ObservableCollection<ArterialObservedFlowDefinition> ArterialObservedFlows
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Unlike the sibling collections, this one has a public setter, so it can be replaced
        /// after construction.
        /// </summary>
        public ObservableCollection<ArterialIntersectionDisplayOverride> ArterialIntersectionDisplayOverrides{
            get;set;
        }

        /// <summary>
        /// Zone keys excluded from ODME, where a zone not listed counts as included. The list can
        /// be replaced or set to null from outside, and the ODME helpers treat null as no
        /// exclusions.
        /// </summary>
        public List<string> ExcludedODMEZoneKeys
        {
            get;
            set;
        }

        public List<CorridorODPairRule> ODPairRules
        {
            get;
            set;
        }

        /// <summary>
        /// Uses the ShouldSerialize naming pattern, which XmlSerializer and Newtonsoft.Json both
        /// honor, so the bottleneck block is written only when it is set and not empty.
        /// </summary>
        public bool ShouldSerializeBottleneck()
        {
            return Bottleneck != null && !Bottleneck.IsEmpty;
        }

        /// <summary>
        /// Keeps an empty or null target list out of the serialized output.
        /// </summary>
        public bool ShouldSerializeTypedZoneTargets()
        {
            return TypedZoneTargets != null && TypedZoneTargets.Count > 0;
        }

        /// <summary>
        /// Returns the total for an exact zone key and start time. It returns null when the key is
        /// null or empty, the list is null, or nothing matches.
        /// </summary>
        internal double? TypedZoneTargetFor(string zoneKey, int startTime)
        {
            return string.IsNullOrEmpty(zoneKey) ? null
                : TypedZoneTargets?.LastOrDefault(
                    t => t.ZoneKey == zoneKey && t.StartTime == startTime)?.Total;
        }
        /// <summary>
        /// Adds or replaces the target for a zone and start time, or removes it when total is null,
        /// and reports whether anything changed. Example: with 120 stored for zone A at 420,
        /// setting 120 returns false, setting 150 swaps in 150, and setting null removes the entry.
        /// A zone with no entry and total null also returns false, because the lookup yields null
        /// as well.
        /// </summary>
        internal bool SetTypedZoneTarget(
            string zoneKey, int startTime, double? total)
        {
            if (string.IsNullOrEmpty(zoneKey)
                || TypedZoneTargetFor(zoneKey, startTime) == total)
            {
                return false;
            }
            if (TypedZoneTargets == null)
            {
                TypedZoneTargets = new List<CorridorTypedZoneTarget>();
            }
            // RemoveAll clears every match, including duplicates from loaded data, so at most one
            // entry remains for the pair.
            TypedZoneTargets.RemoveAll(t => t.ZoneKey == zoneKey && t.StartTime == startTime);
            if (total.HasValue)
            {
                TypedZoneTargets.Add(new CorridorTypedZoneTarget
                {
                    ZoneKey = zoneKey,
                    StartTime = startTime,
                    Total = total.Value
                });
            }
            return true;
        }

        /// <summary>
        /// A blank key counts as included, and so does every key when the exclusion list is null.
        /// Only a key listed exactly, compared case-sensitively, is excluded.
        /// </summary>
        internal bool IsZoneIncludedInODME(string stableKey)
        {
            return string.IsNullOrWhiteSpace(stableKey)
                || ExcludedODMEZoneKeys == null
                || !ExcludedODMEZoneKeys.Any(k => k == stableKey);
        }

        /// <summary>
        /// Blank keys are ignored. The key is removed first and added back only when excluding, so
        /// repeated calls never leave duplicates.
        /// </summary>
        internal void SetZoneIncludedInODME(string stableKey, bool isIncluded)
        {
            if (string.IsNullOrWhiteSpace(stableKey))
            {
                return;
            }
            if (ExcludedODMEZoneKeys == null)
            {
                ExcludedODMEZoneKeys = new List<string>();
            }
            ExcludedODMEZoneKeys.RemoveAll(k => k == stableKey);
            if (!isIncluded)
            {
                ExcludedODMEZoneKeys.Add(stableKey);
            }
        }

        /// <summary>
        /// Returns the first path marked GP, or null when there is none or Paths is null.
        /// </summary>
        public FreewayPathDefinition GetGeneralPurposePath()
        {
            return Paths?.FirstOrDefault(p => p.PathType == FreewayPathType.GeneralPurpose);
        }

        /// <summary>
        /// Non-arterial corridors show only their GP path. Arterial corridors skip null entries,
        /// sort GP paths first and then take the lowest Id. For example, paths 3 (CD) and 5 (GP)
        /// give 5, while paths 3 (CD) and 1 (CD) give 1.
        /// </summary>
        public FreewayPathDefinition GetDisplayPath()
        {
            if (CorridorType != CorridorType.Arterial)
            {
                return GetGeneralPurposePath();
            }

            return Paths?
                .Where(p => p != null)
                .OrderBy(p => p.PathType == FreewayPathType.GeneralPurpose ? 0 : 1)
                .ThenBy(p => p.Id)
                .FirstOrDefault();
        }

        /// <summary>
        /// A null id gives null. Otherwise the result is the first path with that Id, or null when
        /// none has it.
        /// </summary>
        public FreewayPathDefinition GetPathById(int? pathId)
        {
            if (!pathId.HasValue)
            {
                return null;
            }

            return Paths?.FirstOrDefault(p => p.Id == pathId.Value);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Links a from-path and a to-path by their nullable Ids through a link/connector sequence
    /// string. A new connection starts out displayed.
    /// </summary>
    public sealed class FreewayPathConnectionDefinition : ObservableObject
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
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public int? FromPathId
        {
            get { return _fromPathId; }
            set { SetProperty(ref _fromPathId, value); }
        }

        public int? ToPathId
        {
            get { return _toPathId; }
            set { SetProperty(ref _toPathId, value); }
        }

        public string LinkConnectorSequence
        {
            get { return _linkConnectorSequence; }
            set { SetProperty(ref _linkConnectorSequence, value); }
        }

        public bool IsDisplayed
        {
            get { return _isDisplayed; }
            set { SetProperty(ref _isDisplayed, value); }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public sealed partial class FreewayPathDefinition : ObservableObject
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

        /// <summary>
        /// A new path defaults to type CD. The field is assigned directly, so no change
        /// notification fires during construction.
        /// </summary>
        public FreewayPathDefinition()
        {
            _pathType = FreewayPathType.CD;
        }

        public int Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public string DisplayOrientation
        {
            get { return _displayOrientation; }
            set { SetProperty(ref _displayOrientation, value); }
        }

        public string LinkConnectorSequence
        {
            get { return _linkConnectorSequence; }
            set
            {
                // The tooltip text is built from this value, so it is notified as well. An
                // unchanged value raises nothing.
                if (!SetProperty(ref _linkConnectorSequence, value)) { return; }
                NotifyPropertyChanged(nameof(EffectiveLinkConnectorSequenceToolTip));
            }
        }

        public string UserEnteredLinkConnectorSequence
        {
            get { return _userEnteredLinkConnectorSequence; }
            set
            {
                if (!SetProperty(ref _userEnteredLinkConnectorSequence, value)) { return; }
                NotifyPropertyChanged(nameof(EffectiveLinkConnectorSequenceToolTip));
            }
        }

        public FreewayPathType PathType
        {
            get { return _pathType; }
            set
            {
                // The path type decides which tooltip wording applies, so the tooltip is refreshed
                // too.
                if (!SetProperty(ref _pathType, value)) { return; }
                NotifyPropertyChanged(nameof(EffectiveLinkConnectorSequenceToolTip));
            }
        }

        /// <summary>
        /// Number of common elements trimmed from the start of the
        /// effective sequence.
        /// </summary>
        [XmlIgnore]
        public int TrimmedCommonStartElementCount
        {
            get { return _trimmedCommonStartElementCount; }
        }

        /// <summary>
        /// Number of common elements trimmed from the end of the
        /// effective sequence.
        /// </summary>
        [XmlIgnore]
        public int TrimmedCommonEndElementCount
        {
            get { return _trimmedCommonEndElementCount; }
        }

        /// <summary>
        /// Tooltip text summarizing the effective
        /// LinkConnectorSequence and the common elements trimmed from
        /// its start and end.
        /// </summary>
        [XmlIgnore]
        public string EffectiveLinkConnectorSequenceToolTip
        {
            // There are three cases. A non-CD path reports that trimming is done by
            // BuildFreewayBoundedCDPathSequences, and a CD path with both counts at zero reports
            // that nothing was trimmed. Otherwise the counts are shown in invariant culture: a CD
            // path with counts 2 and 1 ends with "trimmed: 2 start, 1 end)." A blank sequence
            // shows as "(none)".
            get
            {
                var seq = string.IsNullOrWhiteSpace(LinkConnectorSequence)
                    ? "(none)" : LinkConnectorSequence;
                var baseText = "Link/Connector sequence: " + seq;
                if (PathType != FreewayPathType.CD)
                {
                    return baseText + " (common start/end elements trimmed by BuildFreewayBoundedCDPathSequences).";
                }
                if (_trimmedCommonStartElementCount == 0
                    && _trimmedCommonEndElementCount == 0)
                {
                    return baseText + " (no common start/end elements trimmed).";
                }
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "{0} (common start/end elements trimmed: {1} start, {2} end).",
                    baseText,
                    _trimmedCommonStartElementCount,
                    _trimmedCommonEndElementCount);
            }
        }

        /// <summary>
        /// Only this method changes the trim counts, which have no setter and are not serialized.
        /// It notifies both counts and the tooltip, and does nothing when both values are
        /// unchanged.
        /// </summary>
        internal void SetEffectiveSequenceTrimCounts(int commonStartElementCount, int commonEndElementCount)
        {
            if (_trimmedCommonStartElementCount == commonStartElementCount
                && _trimmedCommonEndElementCount == commonEndElementCount)
            {
                return;
            }

            _trimmedCommonStartElementCount = commonStartElementCount;
            _trimmedCommonEndElementCount = commonEndElementCount;
            NotifyPropertyChanged(nameof(TrimmedCommonStartElementCount));
            NotifyPropertyChanged(nameof(TrimmedCommonEndElementCount));
            NotifyPropertyChanged(nameof(EffectiveLinkConnectorSequenceToolTip));
        }

        public int? ParentPathId
        {
            get { return _parentPathId; }
            set { SetProperty(ref _parentPathId, value); }
        }

        public long? ParentEntryConnectorID
        {
            get { return _parentEntryConnectorID; }
            set { SetProperty(ref _parentEntryConnectorID, value); }
        }

        public long? ParentExitConnectorID
        {
            get { return _parentExitConnectorID; }
            set { SetProperty(ref _parentExitConnectorID, value); }
        }
    }
}
