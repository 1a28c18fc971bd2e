/// <summary>
/// Holds an int-keyed table of integer values, an int-keyed table of float values, an ID and a
/// name. Each SetFloatValues overload replaces the matching dictionary reference by argument type:
/// the Dictionary&lt;int, int&gt; overload replaces the integer table. Because no copy is made,
/// edits to a passed-in or returned dictionary are seen through this entry.
/// </summary>
public sealed class SignalPlanEntry
{
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private System.Collections.Generic.Dictionary<int, int> intValues = new System.Collections.Generic.Dictionary<int, int>();

	public System.Collections.Generic.Dictionary<int, int> IntValues()
	{
		return intValues;
	}

	public void SetFloatValues(System.Collections.Generic.Dictionary<int, int> values)
	{
		this.intValues = values;
	}

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private System.Collections.Generic.Dictionary<int, float> floatValues = new System.Collections.Generic.Dictionary<int, float>();

	public System.Collections.Generic.Dictionary<int, float> FloatValues()
	{
		return floatValues;
	}

	public void SetFloatValues(System.Collections.Generic.Dictionary<int, float> values)
	{
		this.floatValues = values;
	}

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private int id;

	public int ID
	{
		get
		{
			return id;
		}
		set
		{
			id = value;
		}
	}

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private string name;

	public string Name
	{
		get
		{
			return name;
		}
		set
		{
			name = value;
		}
	}
}
