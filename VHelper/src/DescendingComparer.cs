/*
 * Orders values largest first by swapping the arguments passed to CompareTo.
 */
using System;
using System.Collections.Generic;

public sealed class DescendingComparer<T> : IComparer<T> where T : IComparable<T>
{
	public int Compare(T x, T y)
	{
		return y.CompareTo(x);
	}
}
