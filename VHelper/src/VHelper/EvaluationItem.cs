/*
 * One row of the network's simulation and evaluation summary: a label, its value and any warning.
 */
namespace VHelper
{
    public sealed class EvaluationItem
    {
        public string Label { get; set; }

        public string Value { get; set; }

        public string Warning { get; set; }
    }
}
