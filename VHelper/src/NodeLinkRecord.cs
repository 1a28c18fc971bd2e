/*
 * Immutable record of seven generic values with value equality, a matching hash and a formatted
 * string. The constructor stores each argument once and the read-only properties hand them back
 * unchanged. Two records built from equal arguments therefore compare equal and hash the same, so
 * the type can serve as a dictionary key or set member.
 */
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class NodeLinkRecord<T0, T1, T2, T3, T4, T5, T6>
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T0 nodeID;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T1 fromLink;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T2 fromPosition;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T3 toLink;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T4 toPosition;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T5 startTime;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T6 endTime;

	/// <summary>
	/// Arguments are stored as given; null reference-typed values are allowed and are handled by
	/// Equals, GetHashCode and ToString.
	/// </summary>
	[DebuggerHidden]
	public NodeLinkRecord(T0 nodeID, T1 fromLink, T2 fromPosition, T3 toLink, T4 toPosition, T5 startTime, T6 endTime)
	{
		this.nodeID = nodeID;
		this.fromLink = fromLink;
		this.fromPosition = fromPosition;
		this.toLink = toLink;
		this.toPosition = toPosition;
		this.startTime = startTime;
		this.endTime = endTime;
	}

	public T0 NodeID
	{
		get
		{
			return nodeID;
		}
	}

	public T1 FromLink
	{
		get
		{
			return fromLink;
		}
	}

	public T2 FromPosition
	{
		get
		{
			return fromPosition;
		}
	}

	public T3 ToLink
	{
		get
		{
			return toLink;
		}
	}

	public T4 ToPosition
	{
		get
		{
			return toPosition;
		}
	}

	public T5 StartTime
	{
		get
		{
			return startTime;
		}
	}

	public T6 EndTime
	{
		get
		{
			return endTime;
		}
	}

	/// <summary>
	/// Returns true for the same instance. Returns false when obj is null or not this exact generic
	/// type, or when any field differs under its type's default equality comparer; fields are
	/// checked in declaration order and the check stops at the first mismatch.
	/// </summary>
	[DebuggerHidden]
	public override bool Equals(object obj)
	{
		NodeLinkRecord<T0, T1, T2, T3, T4, T5, T6> other = obj as NodeLinkRecord<T0, T1, T2, T3, T4, T5, T6>;
		if (this != other && (other == null || !EqualityComparer<T0>.Default.Equals(nodeID, other.nodeID) || !EqualityComparer<T1>.Default.Equals(fromLink, other.fromLink) || !EqualityComparer<T2>.Default.Equals(fromPosition, other.fromPosition) || !EqualityComparer<T3>.Default.Equals(toLink, other.toLink) || !EqualityComparer<T4>.Default.Equals(toPosition, other.toPosition) || !EqualityComparer<T5>.Default.Equals(startTime, other.startTime) || !EqualityComparer<T6>.Default.Equals(endTime, other.endTime)))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Folds each field's default-comparer hash into a running value by multiplying by a fixed
	/// constant and adding, in declaration order, so swapping two field values usually changes the
	/// result.
	/// </summary>
	[DebuggerHidden]
	public override int GetHashCode()
	{
		return ((((((370142644 + EqualityComparer<T0>.Default.GetHashCode(nodeID)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(fromLink)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(fromPosition)) * -1521134295 + EqualityComparer<T3>.Default.GetHashCode(toLink)) * -1521134295 + EqualityComparer<T4>.Default.GetHashCode(toPosition)) * -1521134295 + EqualityComparer<T5>.Default.GetHashCode(startTime)) * -1521134295 + EqualityComparer<T6>.Default.GetHashCode(endTime);
	}

	/// <summary>
	/// Fills the StringTable template with the seven fields' ToString results in declaration order;
	/// a null field is passed as null.
	/// </summary>
	[DebuggerHidden]
	public override string ToString()
	{
		string text = StringTable.Lookup(114326018);
		object[] obj = new object[7]
		{
			null,
			null,
			null,
			null,
			null,
			null,
			null
		};
		T0 val = nodeID;
		obj[0] = ((val != null) ? val.ToString() : null);
		T1 val2 = fromLink;
		obj[1] = ((val2 != null) ? val2.ToString() : null);
		T2 val3 = fromPosition;
		obj[2] = ((val3 != null) ? val3.ToString() : null);
		T3 val4 = toLink;
		obj[3] = ((val4 != null) ? val4.ToString() : null);
		T4 val5 = toPosition;
		obj[4] = ((val5 != null) ? val5.ToString() : null);
		T5 val6 = startTime;
		obj[5] = ((val6 != null) ? val6.ToString() : null);
		T6 val7 = endTime;
		obj[6] = ((val7 != null) ? val7.ToString() : null);
		return string.Format(null, text, obj);
	}
}
