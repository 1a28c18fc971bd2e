/*
 * Pairs a flow value with a count value, both held as doubles.
 */
namespace VHelper
{
    internal class FlowCount
    {
        public double Flow { get; set; }
        public double Count { get; set; }
    }
}
