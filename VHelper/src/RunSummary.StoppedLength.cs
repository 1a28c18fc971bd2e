/*
 * The length of the queue of stopped vehicles of a queue counter row, which the map's stop-length
 * queue metric reads per simulation run. The queue results files read so far carry no such column
 * (only average and maximum length and the number of stops), so it stays unset, and the map counts
 * an unset length as 0.
 */
public sealed partial class RunSummary
{
	public double? StoppedLength { get; set; }
}
