namespace VHelper
{
    class FlowCount
    {
        public FlowCount()
        {
        }
        /// <summary>A fit row as a chart point: the assigned flow against the target count.</summary>
        public FlowCount(NetworkODMEFitRow row)
        {
            Flow = row.Assigned;
            Count = row.Target;
        }
        public double Flow { get; set; }
        public double Count { get; set; }
    }
}
