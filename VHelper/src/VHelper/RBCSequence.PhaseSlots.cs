/*
 * Keeps one ring's phase order as a list of integers and copies it into sixteen string slots, P1
 * to P16. Callers fill Phases first and then call FillPhaseString. Phase 0 becomes an empty
 * string, and a slot with no matching entry stays null.
 */
using System.Collections.Generic;

namespace VHelper
{
    public class RBCSequence
    {
        /// <summary>
        /// Starts empty; list position decides which slot an entry lands in.
        /// </summary>
        public List<int> Phases { get; set; } = new List<int>();
        /// <summary>
        /// Nothing in this class reads or writes this map.
        /// </summary>
        public Dictionary<int, int> AtBarrierEntry { get; set; } = new Dictionary<int, int>();
        public RBCSequence(string ring)
        {
            Ring = ring;
        }
        public string Ring { get; set; }
        /// <summary>
        /// Null means FillPhaseString has not reached this slot, while an empty string means the
        /// entry there was 0.
        /// </summary>
        public string P1 { get; set; } = null;
        public string P2 { get; set; } = null;
        public string P3 { get; set; } = null;
        public string P4 { get; set; } = null;
        public string P5 { get; set; } = null;
        public string P6 { get; set; } = null;
        public string P7 { get; set; } = null;
        public string P8 { get; set; } = null;
        public string P9 { get; set; } = null;
        public string P10 { get; set; } = null;
        public string P11 { get; set; } = null;
        public string P12 { get; set; } = null;
        public string P13 { get; set; } = null;
        public string P14 { get; set; } = null;
        public string P15 { get; set; } = null;
        public string P16 { get; set; } = null;

        /// <summary>
        /// Only writes slots for indices below Phases.Count, so later slots keep earlier values,
        /// and entries past index 15 match no case and are skipped. For example, Phases [2, 0, 4]
        /// sets P1 to "2", P2 to "" and P3 to "4", leaving P4 to P16 unchanged.
        /// </summary>
        public void FillPhaseString()
        {
            for (var x = 0; x < Phases.Count; x++)
            {
                switch (x)
                {
                    case 0:
                        P1 = Phase_To_String(x);
                        break;
                    case 1:
                        P2 = Phase_To_String(x);
                        break;
                    case 2:
                        P3 = Phase_To_String(x);
                        break;
                    case 3:
                        P4 = Phase_To_String(x);
                        break;
                    case 4:
                        P5 = Phase_To_String(x);
                        break;
                    case 5:
                        P6 = Phase_To_String(x);
                        break;
                    case 6:
                        P7 = Phase_To_String(x);
                        break;
                    case 7:
                        P8 = Phase_To_String(x);
                        break;
                    case 8:
                        P9 = Phase_To_String(x);
                        break;
                    case 9:
                        P10 = Phase_To_String(x);
                        break;
                    case 10:
                        P11 = Phase_To_String(x);
                        break;
                    case 11:
                        P12 = Phase_To_String(x);
                        break;
                    case 12:
                        P13 = Phase_To_String(x);
                        break;
                    case 13:
                        P14 = Phase_To_String(x);
                        break;
                    case 14:
                        P15 = Phase_To_String(x);
                        break;
                    case 15:
                        P16 = Phase_To_String(x);
                        break;
                }
            }
        }
        public string Phase_To_String(int i)
        {
            // An index outside Phases makes the List indexer throw ArgumentOutOfRangeException.
            return Phases[i] != 0 ? $"{Phases[i]}" : string.Empty;
        }
    }
}
