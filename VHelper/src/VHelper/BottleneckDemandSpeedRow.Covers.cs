/*
 * Which estimate segment a speed row reads for an hour: the segment whose hour-long window
 * (start to start + 3600 s) holds the hour's start.
 */
namespace VHelper
{
	internal sealed partial class BottleneckDemandSpeedRow
	{
		private static bool Covers(LinkState segment, SignalParameters hour)
		{
			return segment.GetStartTime() <= hour.GetPhaseCount() && hour.GetPhaseCount() < segment.GetEndTime();
		}
	}
}
