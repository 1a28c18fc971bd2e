/*
 * Turns the collections of a VISSIMNetwork into lazily produced sequences of NetworkObject, with
 * one exporter per kind of network element. Each exporter walks its collection in a fixed order,
 * builds the object through the private wrappers around NetworkFilterCatalog, then fills the
 * object's Attributes dictionary under keys fetched from ResourceStrings. Every exporter except
 * the one for vehicle inputs orders by ID. The exporters share no state and only read the network.
 * Because they are iterators, nothing runs and no exception surfaces until the caller enumerates,
 * so changes made to the network before enumeration are reflected in the output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using VHelper;
using VHelper.Api;

internal static partial class NetworkObjectExporter
{
	// Objects are built the catalog's way: invariant ids, positions rounded to three decimals and
	// coordinates from the point on the link.
	private static NetworkObject CreateNetworkObject(VISSIMNetwork network, string type, string id, string name, Point point) => NetworkFilterCatalog.CreateObject(network, type, id, name, point);

	/// <summary>
	/// A long argument binds here and becomes the catalog's id string, while a double binds to the
	/// overload below and stays numeric. Object ids therefore come out as text and positions as
	/// numbers.
	/// </summary>
	private static string FormatValue(long id) => NetworkFilterCatalog.FormatId(id);

	/// <summary>
	/// Rounds, but keeps the double type, so the attributes below that store positions and lengths
	/// hold numbers rather than strings.
	/// </summary>
	private static double FormatValue(double position) => NetworkFilterCatalog.RoundPosition(position);

	/// <summary>
	/// Every exporter that places an object along a link goes through this wrapper, so all of them
	/// share the same link-position-to-point lookup.
	/// </summary>
	private static Point GetPointOnLink(VISSIMNetwork network, long linkId, double position) => NetworkFilterCatalog.GetPoint(network, linkId, position);

	internal static IEnumerable<NetworkObject> ExportDetectors(VISSIMNetwork network)
	{
		foreach (Detector detector in network.Detectors.Values.OrderBy((Detector d) => d.ID))
		{
			// The detector is positioned from its link and offset. Its ID is formatted as a
			// string, while the LinkID attribute on the next line keeps the raw numeric id.
			NetworkObject obj = CreateNetworkObject(network, ResourceStrings.GetString(752224938), FormatValue(detector.ID), detector.Name, GetPointOnLink(network, detector.LinkID, detector.Position));
			obj.Attributes[ResourceStrings.GetString(752231751)] = detector.LinkID;
			obj.Attributes[ResourceStrings.GetString(752225401)] = detector.LaneID;
			obj.Attributes[ResourceStrings.GetString(752225388)] = FormatValue(detector.Position);
			obj.Attributes[ResourceStrings.GetString(752225596)] = FormatValue(detector.Length);
			obj.Attributes[ResourceStrings.GetString(752226781)] = detector.SCID;
			obj.Attributes[ResourceStrings.GetString(752226613)] = detector.PortNumber;
			// The enum is stored by its name, not its underlying number.
			obj.Attributes[ResourceStrings.GetString(752226616)] = detector.DetectorType.ToString();
			yield return obj;
		}
	}

	internal static IEnumerable<NetworkObject> ExportVehicleInputs(VISSIMNetwork network)
	{
		// Unlike the other exporters, inputs are grouped by link and then by start time, so two
		// inputs on one link appear in time order whatever their IDs are.
		foreach (VehicleInput input in network.VehicleInputs.Values.OrderBy((VehicleInput v) => v.LinkID).ThenBy((VehicleInput v) => v.StartTime))
		{
			// Vehicle inputs get default(Point), so they carry the origin (0,0) instead of a
			// computed location.
			NetworkObject obj = CreateNetworkObject(network, ResourceStrings.GetString(752228228), FormatValue(input.ID), input.Name, default(Point));
			obj.Attributes[ResourceStrings.GetString(752231751)] = input.LinkID;
			obj.Attributes[ResourceStrings.GetString(752226969)] = input.StartTime;
			obj.Attributes[ResourceStrings.GetString(752226692)] = input.EndTime;
			obj.Attributes[ResourceStrings.GetString(752228337)] = input.Volume;
			// A null VolType is stored as an empty string, so the attribute is never null. The
			// same pattern is used for the other nullable strings below.
			obj.Attributes[ResourceStrings.GetString(752228326)] = input.VolType ?? string.Empty;
			obj.Attributes[ResourceStrings.GetString(752228304)] = input.Composition;
			yield return obj;
		}
	}

	internal static IEnumerable<NetworkObject> ExportLinks(VISSIMNetwork network)
	{
		foreach (VISSIMLink link in network.Links.Values.OrderBy((VISSIMLink l) => l.ID))
		{
			// Links are placed at their own midpoint rather than through GetPointOnLink.
			NetworkObject obj = CreateNetworkObject(network, ResourceStrings.GetString(752231763), FormatValue(link.ID), link.Name, link.GetMidpoint());
			// The lane count is taken as the number of entries in the link's lane width list.
			obj.Attributes[ResourceStrings.GetString(752226580)] = link.GetLanewidths().Count;
			obj.Attributes[ResourceStrings.GetString(752225596)] = FormatValue(link.Length);
			obj.Attributes[ResourceStrings.GetString(752226381)] = link.LinkBehaviorTypeID;
			obj.Attributes[ResourceStrings.GetString(752226584)] = link.DisplayTypeID;
			// ToList materializes the connector ids, so the attribute holds a fixed list rather
			// than a deferred query over the link.
			obj.Attributes[ResourceStrings.GetString(752226571)] = link.GetStartConnectorIds().ToList<long>();
			obj.Attributes[ResourceStrings.GetString(752226669)] = link.GetEndConnectorIds().ToList<long>();
			yield return obj;
		}
	}

	internal static IEnumerable<NetworkObject> ExportReducedSpeedAreas(VISSIMNetwork network)
	{
		foreach (VISSIMReducedSpeedArea area in network.RSAs.Values.OrderBy((VISSIMReducedSpeedArea r) => r.ID))
		{
			NetworkObject obj = CreateNetworkObject(network, ResourceStrings.GetString(752226631), FormatValue(area.ID), area.Name, GetPointOnLink(network, area.LinkID, area.Position));
			obj.Attributes[ResourceStrings.GetString(752231751)] = area.LinkID;
			obj.Attributes[ResourceStrings.GetString(752225401)] = area.LaneID;
			obj.Attributes[ResourceStrings.GetString(752225388)] = FormatValue(area.Position);
			obj.Attributes[ResourceStrings.GetString(752225596)] = FormatValue(area.Length);
			obj.Attributes[ResourceStrings.GetString(752226969)] = area.StartTime;
			obj.Attributes[ResourceStrings.GetString(752226692)] = area.EndTime;
			// The vehicle class keys are int values turned into strings, so the attribute is a
			// string-keyed dictionary. Distinct int keys give distinct strings, so ToDictionary
			// does not hit duplicates here.
			obj.Attributes[ResourceStrings.GetString(752226699)] = area.GetVehicleClassCounts().ToDictionary((KeyValuePair<int, int> kv) => kv.Key.ToString(), (KeyValuePair<int, int> kv) => kv.Value);
			yield return obj;
		}
	}

	internal static IEnumerable<NetworkObject> ExportConflictAreas(VISSIMNetwork network)
	{
		foreach (ConflictArea area in network.ConflictAreas.Values.OrderBy((ConflictArea c) => c.ID))
		{
			// Conflict areas have no name and no location, so they get an empty name and the
			// origin point.
			NetworkObject obj = CreateNetworkObject(network, ResourceStrings.GetString(752224999), FormatValue(area.ID), string.Empty, default(Point));
			obj.Attributes[ResourceStrings.GetString(752226451)] = area.Link1;
			obj.Attributes[ResourceStrings.GetString(752226439)] = area.Link2;
			obj.Attributes[ResourceStrings.GetString(752226443)] = area.Status ?? string.Empty;
			obj.Attributes[ResourceStrings.GetString(752226552)] = area.VisibLink1;
			obj.Attributes[ResourceStrings.GetString(752226519)] = area.VisibLink2;
			yield return obj;
		}
	}

	/// <summary>
	/// The decision set and the prefix come from the caller, so this one routine can export any
	/// dictionary of routing decisions under a type prefixed by typePrefix.
	/// </summary>
	internal static IEnumerable<NetworkObject> ExportRoutingDecisions(VISSIMNetwork network, Dictionary<long, RoutingDecision> decisions, string typePrefix)
	{
		foreach (RoutingDecision decision in decisions.Values.OrderBy((RoutingDecision d) => d.ID))
		{
			NetworkObject obj = CreateNetworkObject(network, typePrefix + ResourceStrings.GetString(752228058), FormatValue(decision.ID), decision.Name, GetPointOnLink(network, decision.StartLinkID, decision.StartDistance));
			obj.Attributes[ResourceStrings.GetString(752228015)] = decision.StartLinkID;
			obj.Attributes[ResourceStrings.GetString(752225388)] = FormatValue(decision.StartDistance);
			// Route ids are sorted ascending, giving a stable list regardless of the dictionary's
			// internal order.
			obj.Attributes[ResourceStrings.GetString(752231742)] = decision.Routes.Keys.OrderBy((long key) => key).ToList<long>();
			yield return obj;
		}
	}

	internal static IEnumerable<NetworkObject> ExportRoutes(VISSIMNetwork network, Dictionary<long, RoutingDecision> decisions, string typePrefix)
	{
		// Routes are emitted decision by decision, and by route ID within each decision. With
		// decisions 1 and 2 each holding routes 1 and 2, the output order is 1/1, 1/2, 2/1, 2/2.
		foreach (RoutingDecision decision in decisions.Values.OrderBy((RoutingDecision d) => d.ID))
		{
			foreach (LinkEnd route in decision.Routes.Values.OrderBy((LinkEnd r) => r.ID))
			{
				// The route id is composite: for decision 3 and route 2, it is the formatted 3,
				// then the separator string, then the formatted 2. Each route is placed at its
				// decision's start point, not at its end.
				NetworkObject obj = CreateNetworkObject(network, typePrefix + ResourceStrings.GetString(752228025), FormatValue(decision.ID) + ResourceStrings.GetString(752231661) + FormatValue(route.ID), route.Name, GetPointOnLink(network, decision.StartLinkID, decision.StartDistance));
				obj.Attributes[ResourceStrings.GetString(752231902)] = decision.ID;
				obj.Attributes[ResourceStrings.GetString(752231715)] = route.ID;
				obj.Attributes[ResourceStrings.GetString(752228015)] = decision.StartLinkID;
				obj.Attributes[ResourceStrings.GetString(752227992)] = route.EndLinkID;
				obj.Attributes[ResourceStrings.GetString(752227983)] = FormatValue(route.EndDistance);
				// The link sequence is rebuilt from the start link, the route's connector
				// component and the end link, using the static helper on VISSIMNetwork.
				obj.Attributes[ResourceStrings.GetString(752231763)] = VISSIMNetwork.GetStaticRouteSequence(decision.StartLinkID, route.ComponentLinkConnector, route.EndLinkID);
				// When Fractions is null, the next line substitutes an empty dictionary, so
				// consumers always receive a dictionary.
				Dictionary<string, double> fractions = (route.Fractions == null) ? null : route.Fractions.ToDictionary((KeyValuePair<int, double> kv) => kv.Key.ToString(), (KeyValuePair<int, double> kv) => kv.Value);
				obj.Attributes[ResourceStrings.GetString(752228090)] = fractions ?? new Dictionary<string, double>();
				yield return obj;
			}
		}
	}

	internal static IEnumerable<NetworkObject> ExportConnectors(VISSIMNetwork network)
	{
		foreach (VISSIMConnector connector in network.Connectors.Values.OrderBy((VISSIMConnector c) => c.ID))
		{
			// Connectors, like links, are placed at their own midpoint.
			NetworkObject obj = CreateNetworkObject(network, ResourceStrings.GetString(752224953), FormatValue(connector.ID), connector.Name, connector.GetMidpoint());
			obj.Attributes[ResourceStrings.GetString(752226510)] = connector.StartTick();
			obj.Attributes[ResourceStrings.GetString(752226366)] = connector.GetFromLanes().ToList<int>();
			obj.Attributes[ResourceStrings.GetString(752226351)] = FormatValue(connector.StartDistance());
			obj.Attributes[ResourceStrings.GetString(752226331)] = connector.EndTick();
			obj.Attributes[ResourceStrings.GetString(752226313)] = connector.GetToLanes().ToList<int>();
			obj.Attributes[ResourceStrings.GetString(752226424)] = FormatValue(connector.EndDistance());
			obj.Attributes[ResourceStrings.GetString(752225596)] = FormatValue(connector.Length);
			obj.Attributes[ResourceStrings.GetString(752226410)] = FormatValue(connector.LaneChangeDistance);
			obj.Attributes[ResourceStrings.GetString(752226381)] = connector.LinkBehaviorTypeID;
			// The connector's link attribute is a two-element list holding its start and end link
			// ids in that order, the same values already stored separately above.
			obj.Attributes[ResourceStrings.GetString(752231763)] = new List<long>
			{
				connector.StartTick(),
				connector.EndTick()
			};
			yield return obj;
		}
	}

	internal static IEnumerable<NetworkObject> ExportSignalControllers(VISSIMNetwork network)
	{
		foreach (VISSIMSignalController controller in network.SignalControllers.Values.OrderBy((VISSIMSignalController s) => s.ID))
		{
			NetworkObject obj = CreateNetworkObject(network, ResourceStrings.GetString(752227891), FormatValue(controller.ID), controller.Name, default(Point));
			obj.Attributes[ResourceStrings.GetString(752227860)] = controller.SignalType.ToString();
			obj.Attributes[ResourceStrings.GetString(752227871)] = controller.SupplyFile1 ?? string.Empty;
			obj.Attributes[ResourceStrings.GetString(752227851)] = controller.SupplyFile2 ?? string.Empty;
			obj.Attributes[ResourceStrings.GetString(752227943)] = controller.CycleLength;
			obj.Attributes[ResourceStrings.GetString(752227922)] = controller.OffSet;
			// Signal group ids are sorted ascending before storing.
			obj.Attributes[ResourceStrings.GetString(752227911)] = controller.SignalGroups.Keys.OrderBy((long key) => key).ToList<long>();
			yield return obj;
		}
	}

	internal static IEnumerable<NetworkObject> ExportDesiredSpeedDecisions(VISSIMNetwork network)
	{
		foreach (VISSIMDesiredSpeedDecision decision in network.DesiredSpeedDecisions.Values.OrderBy((VISSIMDesiredSpeedDecision d) => d.ID))
		{
			// The cast makes the double overloads bind. If Distance were an integral type,
			// FormatValue on it would otherwise pick the long overload and store an id string
			// instead of a rounded number.
			NetworkObject obj = CreateNetworkObject(network, ResourceStrings.GetString(752226726), FormatValue(decision.ID), decision.Name, GetPointOnLink(network, decision.LinkID, (double)decision.Distance));
			obj.Attributes[ResourceStrings.GetString(752231751)] = decision.LinkID;
			obj.Attributes[ResourceStrings.GetString(752225401)] = decision.LaneID;
			obj.Attributes[ResourceStrings.GetString(752225388)] = FormatValue((double)decision.Distance);
			obj.Attributes[ResourceStrings.GetString(752226969)] = decision.StartTime;
			obj.Attributes[ResourceStrings.GetString(752226692)] = decision.EndTime;
			obj.Attributes[ResourceStrings.GetString(752226699)] = decision.SpeedDistributionDict.ToDictionary((KeyValuePair<int, int> kv) => kv.Key.ToString(), (KeyValuePair<int, int> kv) => kv.Value);
			yield return obj;
		}
	}

	internal static IEnumerable<NetworkObject> ExportSignalHeads(VISSIMNetwork network)
	{
		// Heads come from AllSignalHeads, a flat sequence rather than a dictionary's Values, and
		// are ordered by ID.
		foreach (VISSIMSignalHead head in network.AllSignalHeads.OrderBy((VISSIMSignalHead h) => h.ID))
		{
			// LinkConnectorID is passed as the link argument of the point lookup, and it is also
			// stored under the same key the other exporters use for their link id.
			NetworkObject obj = CreateNetworkObject(network, ResourceStrings.GetString(752223566), FormatValue(head.ID), head.Name, GetPointOnLink(network, head.LinkConnectorID, head.Distance));
			obj.Attributes[ResourceStrings.GetString(752231751)] = head.LinkConnectorID;
			obj.Attributes[ResourceStrings.GetString(752225401)] = head.LaneID;
			obj.Attributes[ResourceStrings.GetString(752225388)] = FormatValue(head.Distance);
			obj.Attributes[ResourceStrings.GetString(752228275)] = head.SignalGroup ?? string.Empty;
			obj.Attributes[ResourceStrings.GetString(752228270)] = head.OrSignalGroup ?? string.Empty;
			obj.Attributes[ResourceStrings.GetString(752227860)] = head.Type ?? string.Empty;
			yield return obj;
		}
	}
}
