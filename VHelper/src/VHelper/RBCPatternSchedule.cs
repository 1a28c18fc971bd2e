/*
 * One row of a controller's pattern schedule: the pattern number and the time it starts, both kept
 * as the text they were read as.
 */
namespace VHelper
{
    public class RBCPatternSchedule
    {
        public RBCPatternSchedule(string patternNumber, string patternStartTime)
        {
            PatternNumber = patternNumber;
            PatternStartTime = patternStartTime;
        }

        public string PatternNumber { get; set; }
        public string PatternStartTime { get; set; }
    }
}
