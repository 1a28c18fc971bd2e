/*
 * Holds one Synchro network node: its id, position, type code, description and zone number, plus
 * per-turn dictionaries keyed by a turn sequence string, and the node's signal timing settings and
 * phases. IsTurnAllowed reads the volume, lane, label and shared-lane dictionaries to decide
 * whether a movement exists, calling GetTurnSequenceFromLabel to map a derived label back to its
 * sequence key. Phases and movement groups are created on first request through the GetBuild
 * methods, while GetPhase only reads.
 */
using CsvHelper;
using System;
using System.Collections.Generic;
using System.Windows;

namespace VHelper
{
    internal class SynchroNode
    {
        /// <summary>
        /// The int id widens into the long ID property; the default nodeType of 0 makes the node a
        /// regular intersection, and the description and zone default to empty and 0.
        /// </summary>
        public SynchroNode(int id, Point nodePoint, int nodeType = 0, string description = "", int cbd = 0)
        {
            ID = id;
            NodeType = nodeType;
            Point = nodePoint;
            Description = description;
            CBD = cbd;
        }
        public bool Visited { get; set; } = false;

        /// <summary>
        /// unique ID for node
        /// </summary>
        public long ID { get; set; }


        /// <summary>
        /// 0 = Regular Intersection (NEMA Cabinet)
        ///     3 = Pedestrian
        ///     4 = CCTV
        ///   1 = Shape Node (link edit point)
        ///     2 = Leash Node (pseudo node)
        /// </summary>
        public int NodeType { get; set; }
        /// <summary>
        /// Codes 0 to 4 map to fixed text; any other code, such as 7, gives "Unknown Node Type".
        /// </summary>
        public string NodeTypeDescription
        {
            get
            {
                switch (this.NodeType)
                {
                    case 0:
                       return "Regular Intersection";
                    case 1:
                        return "Shape Node (link edit point)";
                    case 2:
                        return "Leash Node (pseudo node)";
                    case 3:
                        return "Pedestrian";
                    case 4:
                        return "CCTV";
                    default:
                        return "Unknown Node Type";
                }
            }
        }
        /// <summary>
        /// Pedestrian (3) and CCTV (4) nodes count as regular intersections along with 0, while
        /// shape, leash and any unknown code give false.
        /// </summary>
        public bool IsRegularIntersection
        {
            get
            {
                switch (this.NodeType)
                {
                    case 0:
                    case 3:
                    case 4:
                        // regular intersection
                        return true;
                    case 1:
                    case 2:
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// These turn dictionaries use the same turn sequence string as key; a key missing from a
        /// dictionary counts as no volume, no lanes or no shared-lane code in IsTurnAllowed.
        /// </summary>
        public Dictionary<string, int> TurnVolume { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, string> TurnLabel { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, int> TurnLane { get; set; } = new Dictionary<string, int>();
        /// <summary>
        /// 0: exclusive
        /// 1: left shared 13542
        /// 2: right shared 8542
        /// 3: left&right 13
        /// </summary>
        public Dictionary<string, int> TurnSharedLane { get; set; } = new Dictionary<string, int>();

        public Dictionary<string, int> TurnSpeed { get; set; } = new Dictionary<string, int>();

        public Dictionary<string, double> TurnTime { get; set; } = new Dictionary<string, double>();


        /// <summary>
        /// Keyed by phase number; GetBuildPhase adds entries and GetPhase only looks them up.
        /// </summary>
        public Dictionary<int, SignalPhase> Phases { get; set;  } = new Dictionary<int, SignalPhase>();
        /// <summary>
        /// Get-only, so entries come only through GetBuildMovementPhases or direct mutation of the
        /// dictionary.
        /// </summary>
        public Dictionary<string, MovementGroup> MovementPhases { get; } = new Dictionary<string, MovementGroup>();

        public Point Point { get; set; }

        /// <summary>
        /// From synchro desction field.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// zone number for cutting corridor method
        /// </summary>
        public int CBD { get; set; }


        /// <summary>
        /// Check if a turn is allowed based on volume or lane configuration
        /// </summary>
        /// <param name="sequence">The turn sequence (e.g., "164")</param>
        /// <returns>True if the turn is allowed, false otherwise</returns>
        public bool IsTurnAllowed(string sequence)
        {
            // Check if the turn has non-zero volume
            if (TurnVolume.ContainsKey(sequence) && TurnVolume[sequence] > 0)
            {
                // Any positive volume is enough, even when no lanes are recorded.
                return true;
            }
            
            // Check if the turn has lanes configured
            if (TurnLane.ContainsKey(sequence) && TurnLane[sequence] > 0)
            {
                // A positive lane count alone also allows the turn.
                return true;
            }
            
            // Check for shared lanes
            string label = null;
            // TurnLabel has a public setter, so it may have been set to null.
            if (TurnLabel != null && TurnLabel.TryGetValue(sequence, out string foundLabel))
            {
                label = foundLabel;
            }
            if (!string.IsNullOrEmpty(label))
            {
                // "L+T" ends in T, so it cannot be caught by the "L" branch below; labels ending
                // only in "T" or "R" match no branch and fall through to false.
                if (label.EndsWith("L+T"))
                {
                    // For "NBL+T", the last three characters are removed to give "NB", and "NBL"
                    // is then mapped back to its sequence key.
                    string leftSequence = GetTurnSequenceFromLabel(label.Substring(0, label.Length - 3) + "L");
                    if (!string.IsNullOrEmpty(leftSequence) && 
                        TurnSharedLane.ContainsKey(leftSequence) && 
                        (TurnSharedLane[leftSequence] == 1 || TurnSharedLane[leftSequence] == 3))
                    {
                        // Shared codes 1 and 3 are the ones listed for a shared left lane.
                        return true;
                    }
                    
                    // If the left turn is not marked, the same prefix plus "T" is tried with the
                    // same codes.
                    string throughSequence = GetTurnSequenceFromLabel(label.Substring(0, label.Length - 3) + "T");
                    if (!string.IsNullOrEmpty(throughSequence) && 
                        TurnSharedLane.ContainsKey(throughSequence) && 
                        (TurnSharedLane[throughSequence] == 1 || TurnSharedLane[throughSequence] == 3))
                    {
                        return true;
                    }
                }
                else if (label.EndsWith("L"))
                {
                    // A plain left label is allowed when the through movement of the same prefix
                    // carries shared code 1 or 3.
                    string throughSequence = GetTurnSequenceFromLabel(label.Substring(0, label.Length - 1) + "T");
                    if (!string.IsNullOrEmpty(throughSequence) && 
                        TurnSharedLane.ContainsKey(throughSequence) && 
                        (TurnSharedLane[throughSequence] == 1 || TurnSharedLane[throughSequence] == 3))
                    {
                        return true;
                    }
                }
                else if (label.EndsWith("T+R"))
                {
                    // "T+R" checks for codes 2 and 3, the ones listed for a shared right lane.
                    string throughSequence = GetTurnSequenceFromLabel(label.Substring(0, label.Length - 3) + "T");
                    if (!string.IsNullOrEmpty(throughSequence) && 
                        TurnSharedLane.ContainsKey(throughSequence) && 
                        (TurnSharedLane[throughSequence] == 2 || TurnSharedLane[throughSequence] == 3))
                    {
                        return true;
                    }
                    
                    // After the through turn fails, the left turn of the same prefix is tested
                    // with the right-shared codes.
                    string leftSequence = GetTurnSequenceFromLabel(label.Substring(0, label.Length - 3) + "L");
                    if (!string.IsNullOrEmpty(leftSequence) && 
                        TurnSharedLane.ContainsKey(leftSequence) && 
                        (TurnSharedLane[leftSequence] == 2 || TurnSharedLane[leftSequence] == 3))
                    {
                        return true;
                    }
                }
            }
            
            // No volume or lane configuration found
            return false;
        }

        /// <summary>
        /// Get the turn sequence whose label matches the given label
        /// </summary>
        public string GetTurnSequenceFromLabel(string label)
        {
            // A linear scan over TurnLabel: if two keys have the same label, the first one met in
            // enumeration order wins.
            foreach (var kvp in TurnLabel)
            {
                if (kvp.Value == label)
                {
                    return kvp.Key;
                }
            }
            // An empty string means no match; the callers in IsTurnAllowed test for it with
            // IsNullOrEmpty.
            return string.Empty;
        }


        public int ControlType { get; set; } = 0;
        public float CycleLength { get; set; } = 0f;
        public int OffsetReferenceTo { get; set; } = 0;
        public int OffsetReferencePhase { get; set; } = 0;
        public int Yield { get; set; } = 0;
        public float Offset { get; set; } = 0f;

        /// <summary>
        /// Get-or-create: repeated calls with the same number return the same SignalPhase instance.
        /// </summary>
        public SignalPhase GetBuildPhase(int phaseNumber)
        {
            if (!Phases.ContainsKey(phaseNumber))
            {
                Phases.Add(phaseNumber, new SignalPhase(phaseNumber));
            }
            return Phases[phaseNumber];
        }

        public MovementGroup GetBuildMovementPhases(string movement)
        {
            if (!MovementPhases.TryGetValue(movement, out var existing))
            {
                // The chained assignment stores the new group in the dictionary and in the local
                // variable at once, so a single TryGetValue lookup is enough.
                MovementPhases[movement] = existing = new MovementGroup(movement);
            }
            return existing;
        }

        // get phase in Phase dictionary
        public SignalPhase GetPhase(int phaseNumber)
        {
            // Unlike GetBuildPhase, a missing phase is not added and null is returned, so callers
            // must check for null.
            if (Phases.ContainsKey(phaseNumber))
            {
                return Phases[phaseNumber];
            }
            else
            {
                return null;
            }
        }


    }
}
