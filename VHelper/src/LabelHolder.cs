/*
 * Holds one text value behind get and set methods.
 */
using System.Diagnostics;
using System.Runtime;

public sealed class LabelHolder
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private string text;

	public string GetLabel()
	{
		return text;
	}

	public void SetLabel(string value)
	{
		text = value;
	}
}
