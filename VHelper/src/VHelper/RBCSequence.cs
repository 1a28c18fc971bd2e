/*
 * Holds one ring's phase sequence: the phase numbers in order in Phases, an int-to-int map
 * AtBarrierEntry, and sixteen text slots P1 to P16. FillPhaseString copies Phases into those slots
 * and turns zero into an empty string. The slots do not follow later changes to Phases until
 * FillPhaseString is called again.
 */
using System.Collections.Generic;

namespace VHelper
{
    public class RBCSequence
    {
        /// <summary>
        /// The ring label is the only value set on construction. Phases and AtBarrierEntry start
        /// empty, not null.
        /// </summary>
        public RBCSequence(string ring)
        {
            Ring = ring;
        }
        public List<int> Phases { get; set; } = new List<int>();
        public Dictionary<int, int> AtBarrierEntry { get; set; } = new Dictionary<int, int>();
        public string Ring { get; set; }
        public string P1 { get; set; }
        public string P2 { get; set; }
        public string P3 { get; set; }
        public string P4 { get; set; }
        public string P5 { get; set; }
        public string P6 { get; set; }
        public string P7 { get; set; }
        public string P8 { get; set; }
        public string P9 { get; set; }
        public string P10 { get; set; }
        public string P11 { get; set; }
        public string P12 { get; set; }
        public string P13 { get; set; }
        public string P14 { get; set; }
        public string P15 { get; set; }
        public string P16 { get; set; }

        /// <summary>
        /// Writes Phases[j] into slot j+1. Positions past the sixteenth match no case and are
        /// skipped, and slots past Phases.Count keep their old text. For Phases [1, 0, 3], P1
        /// becomes "1", P2 becomes empty and P3 becomes "3".
        /// </summary>
        public void FillPhaseString()
        {
            for (int j = 0; j < Phases.Count; j++)
            {
                switch (j)
                {
                    case 0: P1 = Phase_To_String(j); break;
                    case 1: P2 = Phase_To_String(j); break;
                    case 2: P3 = Phase_To_String(j); break;
                    case 3: P4 = Phase_To_String(j); break;
                    case 4: P5 = Phase_To_String(j); break;
                    case 5: P6 = Phase_To_String(j); break;
                    case 6: P7 = Phase_To_String(j); break;
                    case 7: P8 = Phase_To_String(j); break;
                    case 8: P9 = Phase_To_String(j); break;
                    case 9: P10 = Phase_To_String(j); break;
                    case 10: P11 = Phase_To_String(j); break;
                    case 11: P12 = Phase_To_String(j); break;
                    case 12: P13 = Phase_To_String(j); break;
                    case 13: P14 = Phase_To_String(j); break;
                    case 14: P15 = Phase_To_String(j); break;
                    case 15: P16 = Phase_To_String(j); break;
                }
            }
        }

        /// <summary>
        /// Zero yields an empty string instead of "0". An index outside Phases throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string Phase_To_String(int i) { return Phases[i] != 0 ? Phases[i].ToString() : string.Empty; }
    }
}
