/*
 * Holds the data of one zone connector, mostly as private fields behind get and set methods, with
 * some auto-properties. DisplayName and DirectionLabel are derived from the stored values when
 * read. AcceptsOrigin, AcceptsDestination, IsInternalTransfer and IsRoutable read the Type and
 * Kind properties. Only the two derived labels and LegacySpeed carry XmlIgnore.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using VHelper;
using Views;

public sealed class NetworkElement
{
	private string name;
	private int? order;
	private string label;
	private bool isFixed;
	private bool isExternal;
	private int? capacityLimit;
	private string routeName;
	private int? sortKey;
	private int? startIndex;
	private string endLabel;
	private int? laneCount;
	private long? startNodeId;
	private string zoneName;
	private long? parentId;
	private long? targetId;
	private long linkNumber;
	/// <summary>
	/// Readonly and created with the object, so GetMembers never returns null.
	/// </summary>
	private readonly List<long> members = new List<long>();
	private long? distance;
	private TurnDirection? pathMode;
	private int? direction;
	private int? lanes;
	private string tag;
	private CorridorODZoneConnectorEndpoint endpoint;
	private double? volume;
	private string comment;
	private string unit;
	private List<int> viaIds;
	private double? speed;
	private double? demand;
	private bool isOneWay;

	public string GetName()
	{
		return name;
	}

	public void SetName(string value)
	{
		name = value;
	}

	/// <summary>
	/// Defaults to true, so a new element counts as enabled until it is switched off.
	/// </summary>
	public bool IsEnabled { get; set; } = true;

	/// <summary>
	/// Gives the same answer as IsRoutable: true only when the element is neither an internal
	/// transfer nor external.
	/// </summary>
	public bool IsStandardConnector
	{
		get
		{
			return !IsInternalTransfer() && !GetIsExternal();
		}
	}

	/// <summary>
	/// Checks run in a fixed order. A disabled element wins first. Next comes a volume within 1E-06
	/// of zero, inclusive. Next, a unit together with any volume gives a prefix plus the unit. Then
	/// a comment with a set prefix, matched case-insensitively, has its trailing periods trimmed
	/// and a suffix added. Otherwise the comment is returned as it is, which may be null.
	/// </summary>
	public string DisplayName
	{
		get
		{
			if (!IsEnabled)
			{
				return RuntimeGuard.Lookup(1924647413);
			}
			if (GetVolume().HasValue && FloatingPointExtensions.IsNearInclusive(GetVolume().Value, 0.0, 1E-06, false))
			{
				return RuntimeGuard.Lookup(1924647404);
			}
			if (!string.IsNullOrWhiteSpace(GetUnit()) && GetVolume().HasValue)
			{
				return RuntimeGuard.Lookup(1924647226) + GetUnit();
			}
			if (!string.IsNullOrWhiteSpace(GetComment()) && GetComment().StartsWith(RuntimeGuard.Lookup(1924536926), StringComparison.OrdinalIgnoreCase))
			{
				return GetComment().TrimEnd('.') + RuntimeGuard.Lookup(1924647187);
			}
			return GetComment();
		}
	}

	public int? GetOrder()
	{
		return order;
	}

	public void SetOrder(int? value)
	{
		order = value;
	}

	public long? NodeId { get; set; }

	public string GetLabel()
	{
		return label;
	}

	public void SetLabel(string value)
	{
		label = value;
	}

	public bool GetIsFixed()
	{
		return isFixed;
	}

	public void SetIsFixed(bool value)
	{
		isFixed = value;
	}

	public bool GetIsExternal()
	{
		return isExternal;
	}

	public void SetIsExternal(bool value)
	{
		isExternal = value;
	}

	public int? GetCapacityLimit()
	{
		return capacityLimit;
	}

	public void SetCapacityLimit(int? value)
	{
		capacityLimit = value;
	}

	public string GetRouteName()
	{
		return routeName;
	}

	public void SetRouteName(string value)
	{
		routeName = value;
	}

	public int? GetSortKey()
	{
		return sortKey;
	}

	public void SetDemand(int? value)
	{
		sortKey = value;
	}

	public int? GetStartIndex()
	{
		return startIndex;
	}

	public void SetDistance(int? value)
	{
		startIndex = value;
	}

	public string GetEndLabel()
	{
		return endLabel;
	}

	public void SetEndLabel(string value)
	{
		endLabel = value;
	}

	public int? GetLaneCount()
	{
		return laneCount;
	}

	public void SetLaneCount(int? value)
	{
		laneCount = value;
	}

	public long? GetStartNodeId()
	{
		return startNodeId;
	}

	public void SetOrder(long? value)
	{
		startNodeId = value;
	}

	public string GetZoneName()
	{
		return zoneName;
	}

	public void SetZoneName(string value)
	{
		zoneName = value;
	}

	public long? GetParentId()
	{
		return parentId;
	}

	public void SetCapacityLimit(long? value)
	{
		parentId = value;
	}

	public long? GetTargetId()
	{
		return targetId;
	}

	public void SetDemand(long? value)
	{
		targetId = value;
	}

	public string Code { get; set; }

	public string Alias { get; set; }

	public int ZoneId { get; set; }

	public string Description { get; set; }

	public ConnectionEnd Type { get; set; }

	public TransferScope Kind { get; set; }

	public long LinkId { get; set; }

	public long GetLinkNumber()
	{
		return linkNumber;
	}

	public void SetLinkNumber(long value)
	{
		linkNumber = value;
	}

	/// <summary>
	/// Returns the live list, so changes made by callers change this element.
	/// </summary>
	public List<long> GetMembers()
	{
		return members;
	}

	public long? GetDistance()
	{
		return distance;
	}

	public void SetDistance(long? value)
	{
		distance = value;
	}

	public TurnDirection? GetPathMode()
	{
		return pathMode;
	}

	public void SetOrder(TurnDirection? value)
	{
		pathMode = value;
	}

	public int? GetDirection()
	{
		return direction;
	}

	public void SetDirection(int? value)
	{
		direction = value;
	}

	public int? GetLanes()
	{
		return lanes;
	}

	public void SetLanes(int? value)
	{
		lanes = value;
	}

	public string GetTag()
	{
		return tag;
	}

	public void SetTag(string value)
	{
		tag = value;
	}

	public CorridorODZoneConnectorEndpoint GetEndpoint()
	{
		return endpoint;
	}

	public void SetEndpoint(CorridorODZoneConnectorEndpoint value)
	{
		endpoint = value;
	}

	public FreewayPathType PathType { get; set; }

	public string StreetLightZoneId { get; set; }

	public double? GetVolume()
	{
		return volume;
	}

	public void SetOrder(double? value)
	{
		volume = value;
	}

	public string GetComment()
	{
		return comment;
	}

	public void SetComment(string value)
	{
		comment = value;
	}

	public string GetUnit()
	{
		return unit;
	}

	public void SetUnit(string value)
	{
		unit = value;
	}

	public List<int> GetViaIds()
	{
		return viaIds;
	}

	public void SetViaIds(List<int> value)
	{
		viaIds = value;
	}

	public double? GetSpeed()
	{
		return speed;
	}

	public void SetCapacityLimit(double? value)
	{
		speed = value;
	}

	public double? GetDemand()
	{
		return demand;
	}

	public void SetDemand(double? value)
	{
		demand = value;
	}

	public bool GetIsOneWay()
	{
		return isOneWay;
	}

	public void SetIsOneWay(bool value)
	{
		isOneWay = value;
	}

	/// <summary>
	/// Empty while no speed is set; otherwise one of two labels, chosen by the one-way flag.
	/// </summary>
	[XmlIgnore]
	public string DirectionLabel
	{
		get
		{
			return !GetSpeed().HasValue ? string.Empty : (GetIsOneWay() ? RuntimeGuard.Lookup(1924555982) : RuntimeGuard.Lookup(1924535807));
		}
	}

	[XmlIgnore]
	public double? LegacySpeed
	{
		get
		{
			return GetSpeed();
		}
		set
		{
		}
	}

	public double? MinSpeed { get; set; }

	public double? MaxSpeed { get; set; }

	/// <summary>
	/// Both counts as an origin and as a destination, so such an element passes both this check and
	/// AcceptsDestination.
	/// </summary>
	public bool AcceptsOrigin()
	{
		return Type == ConnectionEnd.Origin || Type == ConnectionEnd.Both;
	}

	public bool AcceptsDestination()
	{
		return Type == ConnectionEnd.Destination || Type == ConnectionEnd.Both;
	}

	/// <summary>
	/// The only check on Kind; every other TransferScope value counts as not internal.
	/// </summary>
	public bool IsInternalTransfer()
	{
		return Kind == TransferScope.InternalTransfer;
	}

	public bool IsRoutable()
	{
		return !IsInternalTransfer() && !GetIsExternal();
	}
}
