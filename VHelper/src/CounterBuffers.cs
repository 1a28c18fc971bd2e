/*
 * The four counters of the solver's timing record, as SaveDataReader.ReadTimingRecord reads them
 * from a save file.
 */
public sealed class CounterBuffers : ComponentBase
{
	private int hits;
	private int misses;
	private int errors;
	private int retries;

	public CounterBuffers()
	{
	}

	internal void SetHits(int value)
	{
		this.hits = value;
	}

	public int GetHits()
	{
		return this.hits;
	}

	internal void SetMisses(int value)
	{
		this.misses = value;
	}

	public int GetMisses()
	{
		return this.misses;
	}

	internal void SetErrors(int value)
	{
		this.errors = value;
	}

	public int GetErrors()
	{
		return this.errors;
	}

	internal void SetRetries(int value)
	{
		this.retries = value;
	}

	public int GetRetries()
	{
		return this.retries;
	}
}
