/// <summary>
/// Holds one detector's identifier, name, free-text note and three dimension values. ID and Name
/// are properties, while the note and dimensions are read and written through paired Get/Set
/// methods. Nothing is checked, so null text and zero or negative sizes are stored as given. The
/// backing fields are hidden from debugger views.
/// </summary>
public sealed class DetectorRecord {	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]private int id;
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]private string name;
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]private string note;
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]private double width;
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]private double height;
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]private double depth;
	public int ID {	get
		{
			return id;
		}
		set
		{
			id = value;
		}
	}
	public string Name {	get
		{
			return name;
		}
		set
		{
			name = value;
		}
	}	public string GetNote()
	{
		return note;
	}
	public void SetNote(string a)
	{
		note = a;
	}
	/// <summary>
	/// Width, height and depth are plain doubles with no unit or range attached in this class.
	/// </summary>
	public double GetWidth()
	{
		return width;
	}
	public void SetWidth(double a)
	{
		width = a;
	}
	public double GetHeight()
	{
		return height;
	}
	public void SetHeight(double a)
	{
		height = a;
	}
	public double GetDepth()
	{
		return depth;
	}
	public void SetDepth(double a)
	{
		depth = a;
	}
}
