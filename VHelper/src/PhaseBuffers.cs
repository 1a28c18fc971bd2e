/*
 * The preempt table of a controller data file (the QE table): for each of the ten preempts two
 * byte counts and six flag words with one flag per phase.
 */
using System.Collections.Generic;

public sealed class PhaseBuffers : ComponentBase
{
	private const int BufferCount = 10;

	private int[] cycleCounts = new int[BufferCount];
	private int[] stageCounts = new int[BufferCount];
	private List<bool[]> arrivalFlags = new List<bool[]>();
	private List<bool[]> departureFlags = new List<bool[]>();
	private List<bool[]> stopFlags = new List<bool[]>();
	private List<bool[]> detectorFlags = new List<bool[]>();
	private List<bool[]> queueFlags = new List<bool[]>();
	private List<bool[]> holdFlags = new List<bool[]>();

	public int GetBufferCount() => BufferCount;
	public int[] GetCycleCounts() => cycleCounts;
	public int[] GetStageCounts() => stageCounts;
	public List<bool[]> GetArrivalFlags() => arrivalFlags;
	public List<bool[]> GetDepartureFlags() => departureFlags;
	public List<bool[]> GetStopFlags() => stopFlags;
	public List<bool[]> GetDetectorFlags() => detectorFlags;
	public List<bool[]> GetQueueFlags() => queueFlags;
	public List<bool[]> GetHoldFlags() => holdFlags;
}
