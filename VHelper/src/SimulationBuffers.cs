/*
 * The per-phase timing table of a controller data file (the SD table): sixteen slots of byte
 * values and tenth-scaled values, and flag words with one flag per phase.
 */
public sealed class SimulationBuffers : ComponentBase
{
	private int[] volumes = new int[16];
	private int[] durations = new int[16];
	private int[] speeds = new int[16];
	private int[] offsets = new int[16];
	private int[] gaps = new int[16];
	private int[] queues = new int[16];
	private int[] occupancies = new int[16];
	private int[] rates = new int[16];
	private double[] weights = new double[16];
	private double[] delays = new double[16];
	private double[] headways = new double[16];
	private bool[] flags = new bool[16];
	private bool[] greens = new bool[16];
	private bool[] yellows = new bool[16];
	private bool[] reds = new bool[16];
	private bool[] locks = new bool[16];
	private bool[] holds = new bool[16];
	private bool[] skips = new bool[16];
	private bool[] active = new bool[16];
	private bool[] masks = new bool[16];

	public int[] GetVolumes() => volumes;
	public int[] GetDurations() => durations;
	public int[] GetSpeeds() => speeds;
	public int[] GetOffsets() => offsets;
	public int[] GetGaps() => gaps;
	public int[] GetQueues() => queues;
	public int[] GetOccupancies() => occupancies;
	public int[] GetRates() => rates;
	public double[] GetWeights() => weights;
	public double[] GetDelays() => delays;
	public double[] GetHeadways() => headways;
	internal void SetFlags(bool[] value) => flags = value;
	internal void SetGreens(bool[] value) => greens = value;
	internal void SetYellows(bool[] value) => yellows = value;
	internal void SetReds(bool[] value) => reds = value;
	internal void SetLocks(bool[] value) => locks = value;
	internal void SetHolds(bool[] value) => holds = value;
	internal void SetSkips(bool[] value) => skips = value;
	internal void SetActive(bool[] value) => active = value;
	internal void SetMasks(bool[] value) => masks = value;
}
