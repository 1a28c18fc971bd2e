/*
 * Holds a key string together with a timestamp and a boolean flag. The key is a property, while
 * the other two use get and set methods. Nothing here checks or links the three values.
 */
using System;
using System.Diagnostics;
using System.Runtime;

public sealed class KeyEntry
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private string key;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private DateTime timestamp;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool flag;

	public string Key
	{
		get
		{
			return key;
		}
		set
		{
			key = value;
		}
	}

	public DateTime GetTimestamp()
	{
		return timestamp;
	}

	public void SetTimestamp(DateTime value)
	{
		timestamp = value;
	}

	public bool GetFlag()
	{
		return flag;
	}

	public void SetFlag(bool value)
	{
		flag = value;
	}
}
