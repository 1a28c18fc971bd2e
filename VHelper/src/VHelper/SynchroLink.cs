/*
 * Holds one directed link between two node IDs with lane count, length, speed, travel time, curve
 * points and UFlow and DFlow values. The public constructors clamp speed and derive travel time
 * when none is given, and MatchUFlow_DFlow copies a single known flow onto the missing one.
 */
using Newtonsoft.Json;
using System;

namespace VHelper
{
    /// <summary>
    /// Synchro link
    /// </summary>
    class SynchroLink
    {
        public double Speed { get; set; } = 30;
        public double Time { get; set; } = 0;        
        public bool IsCurve { get; set; } = false;
        public double UFlow { get; set; } = 0;
        public double DFlow { get; set; } = 0;

        /// <summary>
        /// Lets Json.NET build an instance and set properties directly, which skips the clamp and
        /// the time derivation.
        /// </summary>
        [JsonConstructor]
        private SynchroLink ()
        { 
        
        }

        public SynchroLink(Int64 fromNode, Int64 toNode, int num_lanes, Double length, Double speed, Double time)
        {
            SourceNodeID = fromNode;
            TargetNodeID = toNode;
            NumLanes = num_lanes;
            Length = length;
            // Floors speed at 0.1, so a zero or negative speed cannot reach the division in
            // InitCheck.
            Speed = Math.Max(0.1, speed);
            Time = time;
            InitCheck();
        }

        public SynchroLink(Int64 fromNode, Int64 toNode, int num_lanes, Double length, Double speed, Double time, String name) : this(fromNode, toNode, num_lanes, length, speed, time)
        {
            Name = name;
        }

        public Int64 SourceNodeID { get; set; }

        public Int64 TargetNodeID { get; set; }

        public int NumLanes { get; set; }

        public string Name { get; set; }

        public double Length { get; set; }

        public System.Windows.Point CurvePoint1 { get; set; }

        public System.Windows.Point CurvePoint2 { get; set; }

        public void InitCheck()
        {
            if (Time == 0)
            {
                // A zero Time counts as unset; for example, Length 5280 and Speed 30 give 5280 /
                // 30 / 5280 * 3600 = 120.
                Time = Length / Speed / 5280.0 * 3600.0;
            }
        }

        public void MatchUFlow_DFlow()
        {
            if (DFlow == 0 && UFlow > 0)
            {
                DFlow = UFlow;
            }
            if (UFlow == 0 && DFlow > 0)
            {
                UFlow = DFlow;
            }
        }
    }    
}
