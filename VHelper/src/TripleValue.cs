/*
 * Immutable three-value tuple with value equality. GetFirst, GetSecond and GetThird return the
 * constructor arguments unchanged, and Equals and GetHashCode both use each item's default
 * comparer, so equal tuples hash alike.
 */
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class TripleValue<T0, T1, T2>
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T0 _Item1;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T1 _Item2;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T2 _Item3;

	[DebuggerHidden]
	public TripleValue(T0 item1, T1 item2, T2 item3)
	{
		_Item1 = item1;
		_Item2 = item2;
		_Item3 = item3;
	}

	public T0 GetFirst()
	{
		return _Item1;
	}

	public T1 GetSecond()
	{
		return _Item2;
	}

	public T2 GetThird()
	{
		return _Item3;
	}

	/// <summary>
	/// The same instance is equal; null, a different type or any differing item gives false, with
	/// items checked in order.
	/// </summary>
	[DebuggerHidden]
	public override bool Equals(object obj)
	{
		TripleValue<T0, T1, T2> other = obj as TripleValue<T0, T1, T2>;
		if (this != other && (other == null || !EqualityComparer<T0>.Default.Equals(_Item1, other._Item1) || !EqualityComparer<T1>.Default.Equals(_Item2, other._Item2) || !EqualityComparer<T2>.Default.Equals(_Item3, other._Item3)))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Combines the item hashes in order by multiply-and-add, so swapping two items usually changes
	/// the hash.
	/// </summary>
	[DebuggerHidden]
	public override int GetHashCode()
	{
		return ((759044944 + EqualityComparer<T0>.Default.GetHashCode(_Item1)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(_Item2)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(_Item3);
	}

	/// <summary>
	/// Fills the StringTable template with each item's text; a null item is passed as null.
	/// </summary>
	[DebuggerHidden]
	public override string ToString()
	{
		string text = StringTable.Lookup(114325911);
		object[] obj = new object[3]
		{
			null,
			null,
			null
		};
		T0 val = _Item1;
		obj[0] = ((val != null) ? val.ToString() : null);
		T1 val2 = _Item2;
		obj[1] = ((val2 != null) ? val2.ToString() : null);
		T2 val3 = _Item3;
		obj[2] = ((val3 != null) ? val3.ToString() : null);
		return string.Format(null, text, obj);
	}
}
