/// <summary>
/// Base for objects with a settable name; ToString returns that name, or an empty string while none
/// is set.
/// </summary>
public abstract class NamedItem
{
	// Fields
	[global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private string name;

	// Constructors
	protected NamedItem()
	{
	}

	// Methods
	public string GetName()
	{
		return this.name;
	}

	public void SetName(string value)
	{
		this.name = value;
	}

	public override string ToString()
	{
		return this.GetName() ?? string.Empty;
	}
}
