/*
 * A ring-barrier controller's global settings shown in the property grid: how often it executes
 * and what its offsets refer to.
 */
namespace VHelper
{
    public class RBCGlobal
    {
        public RBCGlobal() { }

        public int ExecutionFrequency { get; set; }
        public string OffsetReference { get; set; }
    }
}
