/*
 * Immutable record of seven values whose types are given as generic parameters. The field names
 * point to a node, a from-link and position, a to-link and position, and a start and end time. The
 * values are fixed at construction and exposed through read-only properties. Equality, hashing and
 * text output all walk the seven fields in the same order, so two records with equal fields
 * compare equal and hash alike, and can serve as dictionary keys.
 */
using System.Collections.Generic;

internal sealed class LinkRecord5<TNodeID, TFromLink, TFromPosition, TToLink, TToPosition, TStartTime, TEndTime>
{
	private readonly TNodeID data0;
	private readonly TFromLink data1;
	private readonly TFromPosition data2;
	private readonly TToLink data3;
	private readonly TToPosition data4;
	private readonly TStartTime data5;
	private readonly TEndTime data6;

	public LinkRecord5(TNodeID nodeId, TFromLink fromLink, TFromPosition fromPosition, TToLink toLink, TToPosition toPosition, TStartTime startTime, TEndTime endTime)
	{
		data0 = nodeId;
		data1 = fromLink;
		data2 = fromPosition;
		data3 = toLink;
		data4 = toPosition;
		data5 = startTime;
		data6 = endTime;
	}

	public TNodeID NodeID => data0;
	public TFromLink FromLink => data1;
	public TFromPosition FromPosition => data2;
	public TToLink ToLink => data3;
	public TToPosition ToPosition => data4;
	public TStartTime StartTime => data5;
	public TEndTime EndTime => data6;

	public override bool Equals(object obj)
	{
		// A null argument or one of another type gives null here, so Equals returns false; the
		// same reference returns true before any field is compared.
		var other = obj as LinkRecord5<TNodeID, TFromLink, TFromPosition, TToLink, TToPosition, TStartTime, TEndTime>;
		// Each field uses its type's default comparer, so two null fields count as equal.
		return ReferenceEquals(this, other) || other != null &&
			EqualityComparer<TNodeID>.Default.Equals(data0, other.data0) &&
			EqualityComparer<TFromLink>.Default.Equals(data1, other.data1) &&
			EqualityComparer<TFromPosition>.Default.Equals(data2, other.data2) &&
			EqualityComparer<TToLink>.Default.Equals(data3, other.data3) &&
			EqualityComparer<TToPosition>.Default.Equals(data4, other.data4) &&
			EqualityComparer<TStartTime>.Default.Equals(data5, other.data5) &&
			EqualityComparer<TEndTime>.Default.Equals(data6, other.data6);
	}

	/// <summary>
	/// Starts from a seed, then multiplies and adds each field's hash in turn. The unchecked block
	/// lets overflow wrap instead of throwing. A null field contributes 0.
	/// </summary>
	public override int GetHashCode() =>
		unchecked(((((((370142644 + EqualityComparer<TNodeID>.Default.GetHashCode(data0)) * -1521134295 + EqualityComparer<TFromLink>.Default.GetHashCode(data1)) * -1521134295 + EqualityComparer<TFromPosition>.Default.GetHashCode(data2)) * -1521134295 + EqualityComparer<TToLink>.Default.GetHashCode(data3)) * -1521134295 + EqualityComparer<TToPosition>.Default.GetHashCode(data4)) * -1521134295 + EqualityComparer<TStartTime>.Default.GetHashCode(data5)) * -1521134295 + EqualityComparer<TEndTime>.Default.GetHashCode(data6));

	/// <summary>
	/// The doubled braces print literal braces. A null field becomes an empty value, giving for
	/// example "{ NodeID = 3 FromLink =  ... }".
	/// </summary>
	public override string ToString() =>
		string.Format(null, "{{ NodeID = {0} FromLink = {1} FromPosition = {2} ToLink = {3} ToPosition = {4} StartTime = {5} EndTime = {6} }}", new object[] { data0 != null ? data0.ToString() : null, data1 != null ? data1.ToString() : null, data2 != null ? data2.ToString() : null, data3 != null ? data3.ToString() : null, data4 != null ? data4.ToString() : null, data5 != null ? data5.ToString() : null, data6 != null ? data6.ToString() : null });
}
