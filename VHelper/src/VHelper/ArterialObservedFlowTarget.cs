/*
 * Pairs an observed flow total with the start time it applies to.
 */
namespace VHelper
{
	public sealed class ArterialObservedFlowTarget
	{
		public int StartTime { get; set; }
		public double Total { get; set; }
	}
}
