/*
 * Query settings: Ids start empty, Multiplier and Step default to one, Threshold stays unset.
 */
using System.Collections.Generic;

internal sealed class QueryOptions
{
	public QueryOptions()
	{
		this.Ids = new List<long>();
		this.Multiplier = 1;
		this.Step = 1;
	}

	public double? Threshold;

	public List<long> Ids;

	public int Multiplier;

	public int Step;
}
