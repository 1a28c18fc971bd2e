/*
 * Holds one intersection: id, position, type, description, CBD, signal timing values and per-turn
 * dictionaries keyed by the start-node-end strings built by the network reader. Phases and
 * movement groups are created on first request through the get-build methods, so repeated reads of
 * the same number or label share one object. IsTurnAllowed decides from volume and lane counts,
 * and failing those from the shared-lane value of a neighbouring movement found by searching the
 * labels.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace VHelper
{
    class SynchroNode
    {
        public bool Visited { get; set; } = false;
        /// <summary>
        /// These dictionaries all use the same turn key. TurnVolume has an entry only where a
        /// volume cell was present.
        /// </summary>
        public Dictionary<string, int> TurnVolume { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, string> TurnLabel { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, int> TurnLane { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, int> TurnSharedLane { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, int> TurnSpeed { get; set; } = new Dictionary<string, int>();
        /// <summary>
        /// Keyed by phase number and normally filled through GetBuildPhase.
        /// </summary>
        public Dictionary<int, SignalPhase> Phases { get; set; } = new Dictionary<int, SignalPhase>();
        /// <summary>
        /// Has no setter, so the dictionary instance never changes and only its entries are added.
        /// </summary>
        public Dictionary<string, MovementGroup> MovementPhases { get; } = new Dictionary<string, MovementGroup>();


        public SynchroNode(int id, Point nodePoint, int nodeType = 0, string description="", int cbd=0)
        {
            ID = id;
            NodeType = nodeType;
            Point = nodePoint;
            Description = description;
            CBD = cbd;
        }

        public long ID { get; set; }
        public int NodeType
        {
            get; set;
        }

        /// <summary>
        /// Types 0 to 4 map to named constants, and any other value gives the unknown text.
        /// </summary>
        public string NodeTypeDescription
        {
            get
            {
                switch (NodeType)
                {
                    case 0:
                        return VissimLikeSUMO_utils.NODE_REGULAR;
                    case 1:
                        return VissimLikeSUMO_utils.NODE_FREEWAY;
                    case 2:
                        return VissimLikeSUMO_utils.NODE_NETWORK_EXIT;
                    case 3:
                        return VissimLikeSUMO_utils.NODE_RAILWAY_CROSSING;
                    case 4:
                        return VissimLikeSUMO_utils.NODE_PARKING;
                    default:
                        return VissimLikeSUMO_utils.NODE_UNKNOWN;
                }
            }
        }

        /// <summary>
        /// Types 0, 3 and 4 count as regular; 1, 2 and every other value do not.
        /// </summary>
        public bool IsRegularIntersection
        {
            get
            {
                switch (NodeType)
                {
                    case 0:
                    case 3:
                    case 4:
                        return true;
                    default:
                        return false;
                }
            }
        }
        public Point Point { get; set; }
        public string Description { get; set; }
        public int CBD { get; set; }
        /// <summary>
        /// Returns true as soon as the turn has a positive volume or lane count. Otherwise sequence
        /// must be a key of TurnLabel, because the indexer throws KeyNotFoundException for a
        /// missing key; the ?. only guards a null dictionary. The last character of the label then
        /// decides which neighbouring movement's shared-lane value is checked.
        /// </summary>
        public bool IsTurnAllowed(string sequence)
        {
            if (TurnVolume.ContainsKey(sequence) && TurnVolume[sequence] > 0)
            {
                return true;
            }
            if (TurnLane.ContainsKey(sequence) && TurnLane[sequence] > 0)
            {
                return true;
            }
            var label = TurnLabel?[sequence];
            if (!string.IsNullOrEmpty(label))
            {
                // For a label such as "X+", the turn is allowed when the movement labelled "XR" or
                // "XL" has a shared-lane value of 1 or 3.
                if (label.EndsWith("+"))
                {
                    var strippedT1 = label.Substring(0, label.Length - 1);
                    var rightT1 = GetTurnSequenceFromLabel(strippedT1 + "R");
                    if (!string.IsNullOrEmpty(rightT1) &&
                     TurnSharedLane.ContainsKey(rightT1) &&
                        (TurnSharedLane[rightT1] == 1 || TurnSharedLane[rightT1] == 3))
                    {
                        return true;
                    }
                    var leftT1 = GetTurnSequenceFromLabel(strippedT1 + "L");
                    if (!string.IsNullOrEmpty(leftT1) &&
                    TurnSharedLane.ContainsKey(leftT1) &&
                       (TurnSharedLane[leftT1] == 1 || TurnSharedLane[leftT1] == 3))
                    {
                        return true;
                    }
                }
                else if (label.EndsWith("R"))
                {
                    // For a label ending in "R", only the movement with the same stem and "L" is
                    // checked, again for a value of 1 or 3.
                    var strippedT1 = label.Substring(0, label.Length - 1);
                    var throughT1 = GetTurnSequenceFromLabel(strippedT1 + "L");
                    if (!string.IsNullOrEmpty(throughT1) &&
                    TurnSharedLane.ContainsKey(throughT1) &&
                       (TurnSharedLane[throughT1] == 1 || TurnSharedLane[throughT1] == 3))
                    {
                        return true;
                    }
                }
                else if (label.EndsWith("#"))
                {
                    // For a label ending in "#", the "L" and then the "R" neighbour are checked
                    // for 2 or 3. A value of 3 therefore satisfies both this case and the two
                    // above.
                    var strippedT1 = label.Substring(0, label.Length - 1);
                    var leftT1 = GetTurnSequenceFromLabel(strippedT1 + "L");
                    if (!string.IsNullOrEmpty(leftT1) &&
                    TurnSharedLane.ContainsKey(leftT1) &&
                       (TurnSharedLane[leftT1] == 2 || TurnSharedLane[leftT1] == 3))
                    {
                        return true;
                    }
                    var throughT1 = GetTurnSequenceFromLabel(strippedT1 + "R");
                    if (!string.IsNullOrEmpty(throughT1) &&
                    TurnSharedLane.ContainsKey(throughT1) &&
                       (TurnSharedLane[throughT1] == 2 || TurnSharedLane[throughT1] == 3))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Searches the labels linearly and returns the key of the first match in enumeration
        /// order. It returns an empty string when nothing matches, and callers treat that as no
        /// neighbour.
        /// </summary>
        public string GetTurnSequenceFromLabel(string label)
        {
            foreach (var cur in TurnLabel)
            {
                if (cur.Value == label)
                {
                    return cur.Key;
                }
            }
            return string.Empty;
        }
        public int ControlType { get; set; }
        public float CycleLength { get; set; }
        public int OffsetReferenceTo { get; set; }
        public int OffsetReferencePhase { get; set; }
        public float Offset { get; set; }

        /// <summary>
        /// Creates the phase the first time its number is requested, so the settings read from
        /// later rows collect on one SignalPhase.
        /// </summary>
        public SignalPhase GetBuildPhase(int phaseNumber)
        {
            if (!Phases.ContainsKey(phaseNumber))
            {
                Phases.Add(phaseNumber, new SignalPhase(phaseNumber));
            }
            return Phases[phaseNumber];
        }
        /// <summary>
        /// Unlike GetBuildPhase, returns null for an unknown number and creates nothing.
        /// </summary>
        public SignalPhase GetPhase(int phaseNumber)
        {
            if (Phases.ContainsKey(phaseNumber))
            {
                return Phases[phaseNumber];
            }
            return null;
        }

        /// <summary>
        /// Looks up with TryGetValue and creates and stores a new group under the exact label only
        /// when it is missing.
        /// </summary>
        public MovementGroup GetBuildMovementPhases(string movement)
        {
            if (!MovementPhases.TryGetValue(movement, out var existing))
            {
                MovementPhases[movement] = existing = new MovementGroup(movement);
            }
            return existing;
        }
    }
}
