namespace VHelper
{
    class FlowCount
    {
        public FlowCount()
        {
        }
        public double Flow { get; set; }
        public double Count { get; set; }
    }
}
