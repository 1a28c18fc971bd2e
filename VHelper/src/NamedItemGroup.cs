/*
 * Plain holder for a group with an ID, a name and a list of LegendEntry items. The list starts
 * empty, but SetItems replaces the reference outright, so it can be set to null.
 */
using System.Collections.Generic;
using System.Diagnostics;

public sealed class NamedItemGroup
{
	public int ID
	{
		get
		{
			return this.id;
		}
		set
		{
			this.id = value;
		}
	}

	public string Name
	{
		get
		{
			return this.name;
		}
		set
		{
			this.name = value;
		}
	}

	public List<LegendEntry> GetItems()
	{
		return this.items;
	}

	public void SetItems(List<LegendEntry> value)
	{
		this.items = value;
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int id;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private string name;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private List<LegendEntry> items = new List<LegendEntry>();
}
