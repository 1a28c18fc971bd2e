/*
 * A signal controller's pattern schedule: the items that switch patterns over the day.
 */
using System.Collections.Generic;

namespace VHelper
{
    public class PatternSchedule
    {
        public List<PatternScheduleItem> PatternScheduleItems { get; set; }
    }
}
