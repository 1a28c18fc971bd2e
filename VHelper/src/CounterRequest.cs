/*
 * Holds the settings of one counter request: a key, a label, a start time, a vehicle class from
 * Views and a raw switch. Label is read and written through GetLabel and SetLabel, the others
 * through properties, all backed by the private fields below.
 */
using Views;

internal sealed class CounterRequest
{
	public string Key
	{
		get
		{
			return this.key;
		}
		set
		{
			this.key = value;
		}
	}

	public string GetLabel()
	{
		return this.label;
	}

	public void SetLabel(string a)
	{
		this.label = a;
	}

	public int StartTime
	{
		get
		{
			return this.startTime;
		}
		set
		{
			this.startTime = value;
		}
	}

	public VehicleClass CountType
	{
		get
		{
			return this.countType;
		}
		set
		{
			this.countType = value;
		}
	}

	public bool Raw
	{
		get
		{
			return this.raw;
		}
		set
		{
			this.raw = value;
		}
	}

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private string key;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private string label;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private int startTime;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private VehicleClass countType;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private bool raw;
}
