/*
 * Groups a key and weight with a getter and setter delegate pair over an int.
 */
using System;

internal sealed class CallbackHolder2
{
	public long Key;
	public double Weight;

	public Func<int> Getter;
	public Action<int> Setter;
}
