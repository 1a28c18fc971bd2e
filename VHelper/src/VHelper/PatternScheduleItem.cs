/*
 * One pattern schedule entry: the start time in seconds of the day and the pattern that runs from
 * then on (null when none is set).
 */
namespace VHelper
{
    public class PatternScheduleItem
    {
        public int StartTime { get; set; }
        public int? Pattern { get; set; }
    }
}
