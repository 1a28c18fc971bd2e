/*
 * Immutable three-part key of QCID, start and end, with value equality for dictionary and set
 * lookups; each part is compared with its type's default comparer.
 */
using System.Collections.Generic;

internal sealed class TimeRangeKey<T0, T1, T2>
{
	private readonly T0 qcid;

	private readonly T1 startTime;

	private readonly T2 endTime;

	public T0 QCID => qcid;

	public T1 StartTime => startTime;

	public T2 EndTime => endTime;

	public TimeRangeKey(T0 qcid, T1 startTime, T2 endTime)
	{
		this.qcid = qcid;
		this.startTime = startTime;
		this.endTime = endTime;
	}

	public override bool Equals(object obj)
	{
		return this == obj || (obj is TimeRangeKey<T0, T1, T2> other && EqualityComparer<T0>.Default.Equals(qcid, other.qcid) && EqualityComparer<T1>.Default.Equals(startTime, other.startTime) && EqualityComparer<T2>.Default.Equals(endTime, other.endTime));
	}

	public override int GetHashCode()
	{
		// The three hashes are combined in order, so swapping start and end usually changes the
		// result.
		return ((1672179558 + EqualityComparer<T0>.Default.GetHashCode(qcid)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(startTime)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(endTime);
	}

	public override string ToString()
	{
		// A null part prints as empty text, because string.Format writes a null argument as
		// nothing.
		return string.Format(null, "QCID: {0}, Time: {1} ~ {2}", new object[3]
		{
			qcid?.ToString(),
			startTime?.ToString(),
			endTime?.ToString()
		});
	}
}
