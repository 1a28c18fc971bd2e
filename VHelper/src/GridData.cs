/*
 * Holds a two-row, eight-column integer table that starts as all zeros; code in the same assembly
 * may replace the whole table.
 */
using System.Diagnostics;
using System.Runtime;

public sealed class GridData : ResettableBase
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int[,] grid;

	public GridData()
		: base()
	{
		SetGrid(new int[2, 8]);
	}

	public int[,] GetGrid()
	{
		return grid;
	}

	internal void SetGrid(int[,] value)
	{
		grid = value;
	}
}
