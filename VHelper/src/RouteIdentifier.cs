/*
 * Builds a number, label and name from a zone definition, a series entry and a ring style. All
 * three must be set first, because the derived properties read them without null checks.
 */
using System.Diagnostics;
using System.Runtime;

internal sealed class RouteIdentifier
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private ZoneDefinition parentGroup;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private SeriesEntry capacity;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private RingStyle detail;

	public RouteIdentifier()
	{
	}

	/// <summary>
	/// Takes the detail and the capacity entry; the parent group is set afterwards.
	/// </summary>
	public RouteIdentifier(RingStyle detail, SeriesEntry capacity)
	{
		this.detail = detail;
		this.capacity = capacity;
	}

	public ZoneDefinition GetParentGroup()
	{
		return parentGroup;
	}

	public void SetParentGroup(ZoneDefinition value)
	{
		parentGroup = value;
	}

	public SeriesEntry Capacity
	{
		get
		{
			return capacity;
		}
		set
		{
			capacity = value;
		}
	}

	public RingStyle GetDetail()
	{
		return detail;
	}

	public void SetDetail(RingStyle value)
	{
		detail = value;
	}

	/// <summary>
	/// For example, priority 3, capacity index 2 and detail index 5 give 325.
	/// </summary>
	public int Number => GetParentGroup().GetPriority() * 100 + Capacity.GetIndex() * 10 + GetDetail().GetIndex();

	public string Label => Capacity.Label + RuntimeGuard.Lookup(1924540373) + GetDetail().Label;

	public string Name => GetParentGroup().Name + RuntimeGuard.Lookup(1924540373) + Label;
}
