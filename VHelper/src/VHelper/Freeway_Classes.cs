/*
 * Holds data and helpers for freeway corridors, paths and segments as partial class members. A
 * corridor keeps its arterial approaches and a list of excluded zone keys, which is checked and
 * edited without regard to case. A path stores two trimmed element counts and raises change
 * notifications only when either count differs. A segment carries five independent ramp lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;

namespace VHelper
{


    public sealed partial class FreewayCorridorDefinition
    {
        public List<ArterialApproachDefinition> ArterialApproaches
        {
            get => _arterialApproaches;
            set => _arterialApproaches = value;
        }

        private List<ArterialApproachDefinition> _arterialApproaches = new List<ArterialApproachDefinition>();

        /// <summary>
        /// A blank key or a null exclusion list counts as included. Matching ignores case, so an
        /// excluded "Z1" also excludes "z1".
        /// </summary>
        internal bool IsZoneKeyIncluded(string zoneKey)
        {
            return string.IsNullOrWhiteSpace(zoneKey) ||
                ExcludedODMEZoneKeys == null ||
                !ExcludedODMEZoneKeys.Any(item => string.Equals(item, zoneKey, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Despite the method name, passing true for included removes every case-insensitive match,
        /// and false removes them and then adds the key once. For example, ["a","A"] with ("a",
        /// false) becomes ["a"]. Blank keys are ignored, and a null list is created on first use.
        /// </summary>
        internal void SetZoneKeyExcluded(string zoneKey, bool included)
        {
            if (string.IsNullOrWhiteSpace(zoneKey)) return;
            if (ExcludedODMEZoneKeys == null) ExcludedODMEZoneKeys = new List<string>();
            ExcludedODMEZoneKeys.RemoveAll(item => string.Equals(item, zoneKey, StringComparison.OrdinalIgnoreCase));
            if (!included) ExcludedODMEZoneKeys.Add(zoneKey);
        }

    }

    public sealed partial class FreewayPathDefinition
    {
        internal void SetTrimmedElementCounts(int trimmedCommonStartElementCount, int trimmedCommonEndElementCount)
        {
            // Returning early when both counts are unchanged raises no notifications.
            if (_trimmedCommonStartElementCount == trimmedCommonStartElementCount &&
                _trimmedCommonEndElementCount == trimmedCommonEndElementCount)
            {
                return;
            }

            // Both counts are stored before any notification, so a handler reading either property
            // sees the new pair. The tooltip property is notified as well.
            _trimmedCommonStartElementCount = trimmedCommonStartElementCount;
            _trimmedCommonEndElementCount = trimmedCommonEndElementCount;
            RaisePropertyChanged(nameof(TrimmedCommonStartElementCount));
            RaisePropertyChanged(nameof(TrimmedCommonEndElementCount));
            RaisePropertyChanged(nameof(EffectiveLinkConnectorSequenceToolTip));
        }
    }

    public partial class FreewaySegment
    {
        /// <summary>
        /// Each ramp list starts empty, and every setter stores the list as given. Nothing here
        /// keeps the five lists the same length.
        /// </summary>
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

        private List<long> _rampIDs = new List<long>();
        private List<int> _rampNumLanes = new List<int>();
        private List<RampType> _rampTypes = new List<RampType>();
        private List<double> _rampPositions = new List<double>();
        private List<string> _rampNames = new List<string>();
    }
}
