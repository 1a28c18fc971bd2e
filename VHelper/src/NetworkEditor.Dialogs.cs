/*
 * What the reduced speed area dialog (ReductionEditorWindow) edits beyond the place and the lane
 * settings: the area's number and name and its time window, the fields of the model's LaneSegment
 * (ID, Name, StartTime, EndTime) that the record did not carry. Their defaults are those
 * AddReducedSpeedArea gives a new area: no name, active from 0 to the open end 99999.
 */
internal sealed partial class NetworkEditor
{
    internal sealed partial class TravelTimeSample
    {
        public long Number;
        public string Remark = string.Empty;
        public double StartTime;
        public double EndTime = 99999d;
    }
}
