/*
 * Holds one timestamped value with flags for whether time and value are set; Create sets both,
 * leaving Zone and Position unset.
 */
using System.Windows;

internal sealed class TimedSample2
{
	public FitMetrics Zone;
	public Point? Position;
	public bool HasTime;
	public long Time;
	public double Value;
	public bool HasValue;

	public static TimedSample2 Create(long time, double value)
	{
		return new TimedSample2
		{
			HasTime = true,
			Time = time,
			Value = value,
			HasValue = true
		};
	}
}
