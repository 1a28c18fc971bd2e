/*
 * Holds four independent integer values, each read by a parameterless method and replaced by a
 * same-named overload that takes the new value; any int, including negative ones, is stored as
 * given.
 */
using System.Diagnostics;

public sealed class CounterSet
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int _FirstValue;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int _SecondValue;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int _ThirdValue;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int _FourthValue;

	public int FirstValue()
	{
		return _FirstValue;
	}

	public void FirstValue(int value)
	{
		_FirstValue = value;
	}

	public int SecondValue()
	{
		return _SecondValue;
	}

	public void SecondValue(int value)
	{
		_SecondValue = value;
	}

	public int ThirdValue()
	{
		return _ThirdValue;
	}

	public void ThirdValue(int value)
	{
		_ThirdValue = value;
	}

	public int FourthValue()
	{
		return _FourthValue;
	}

	public void FourthValue(int value)
	{
		_FourthValue = value;
	}
}
