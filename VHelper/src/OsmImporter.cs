/*
 * Reads an OSM file into the network. Roads and connectors come from ways that pass the tag
 * filters. When asked, buildings become obstacles, with a height taken from their tags or chosen
 * at random. Element IDs present beforehand are recorded first; if any step throws, the links,
 * connectors and obstacles added since are removed, caches are invalidated and the error is
 * rethrown. Non-fatal problems are gathered in the returned list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using OsmSharp;
using OsmSharp.Streams;
using VHelper;

internal sealed class OsmImporter
{
	 public static List<string> ImportOsmNetwork(VISSIMNetwork container, 
	string osmFilePath, 
	HashSet<string> addlHighwayFilterIncludes, 
	HashSet<string> addlHighwayFilterExcludes, 
	Dictionary<string, string> backFills,
	Dictionary<string, string> backCompare,
	bool includeObstacles, 
	double obstacleHeightMinimum, 
	double obstacleHeightMaximum )
	{
		var errors = new List<string>();
		// Track existing elements so a failed import can be rolled back
		var existingLinkIDs = new HashSet<long>(container.Links.Keys);
		var existingConnectorIDs = new HashSet<long>(container.Connectors.Keys);
		var existingObstacleIDs = new HashSet<long>(container.Obstacles.Keys);
		Random rnd = new Random();

		try
		{
			// --- 1. READ OSM DATA ----------------------------------------
			using(var filestream = File.OpenRead( osmFilePath ))
			{
				// Files ending in .pbf, in any letter case, are read as PBF; anything else is read
				// as XML.
				OsmStreamSource source = osmFilePath.ToLower().EndsWith(".pbf") 
					? new PBFOsmStreamSource(filestream)
                    : new XmlOsmStreamSource(filestream);
				
				// ToDictionary throws on a duplicate node ID, and Id.Value throws when an ID is
				// missing; either case ends in the rollback below.
				var osmNodes = source.Where(o => o is OsmSharp.Node)
									.Cast<OsmSharp.Node>()
									.ToDictionary(n => n.Id.Value, n => n);

				// Filter ways based on include/exclude filters
				var osmWays = source.Where(o => o is OsmSharp.Way w && 
										(
                        // Check include filters if they exist
                        (addlHighwayFilterIncludes == null || 
                         addlHighwayFilterIncludes.Count == 0 || 
                         (w.Tags != null && 
                          w.Tags.Any(tag => 
                              addlHighwayFilterIncludes.Contains(tag.Value))
                         ))
                        
                        && 
                        // Check exclude filters if they exist
                        (addlHighwayFilterExcludes == null || 
                         addlHighwayFilterExcludes.Count == 0 || 
                         (w.Tags == null || 
                          !w.Tags.Any(tag => 
                              addlHighwayFilterExcludes.Contains( tag.Value )))
                         )
                    )
                ).Cast<OsmSharp.Way>();

				// Obstacle ways are chosen by the building tag alone. The include and exclude
				// filters above test every tag value, not just the highway key, and apply only to
				// road ways.
				var obstacleWays = source.Where(o => o is OsmSharp.Way w && w.Tags != null && w.Tags.ContainsKey("building"))
					.Cast<OsmSharp.Way>();

				// --- 2. IMPORT ROADS AND CONNECTORS -----------------------------
				var ConnectorAndRoadData = RoadLaneBuilder.BuildRoadLinks(container, osmWays.ToList(), osmNodes, backFills, backCompare, errors);
				if (includeObstacles)
				{
					foreach (var way in obstacleWays)
					{
						var points = new List<System.Windows.Point>();
						var nodeIDsInOrder = new List<long>();

						foreach (var nodeId in way.Nodes)
						{
							// Way nodes missing from the file are skipped, so an outline may have
							// fewer points than its way.
							if (osmNodes.ContainsKey(nodeId))
							{
								var node = osmNodes[nodeId];
								// Reference points are created from this node's coordinates
								// whenever the network still reports needing them.
								if (container.NeedsRefPoints)
								{
									container.CreateRefPoints( node.Latitude.GetValueOrDefault(), node.Longitude.GetValueOrDefault() );
								}
								System.Windows.Point p = container.Frame.ToGeoPointView(
										node.Latitude.GetValueOrDefault(),
										node.Longitude.GetValueOrDefault());
								points.Add(p);
								nodeIDsInOrder.Add(nodeId);
							}
						}
						// Drops a closing point that repeats the first, so a closed square of five
						// points becomes four. Outlines of three or fewer points keep it.
						if (points.Count > 3 && points[points.Count-1] == points[0])
							points.RemoveAt( points.Count - 1 );

						// Points are reversed when clockwise, so every stored obstacle has the
						// same winding.
						if (RoadGeometry.IsClockwise(points))
							points.Reverse();

						// way.Tags cannot be null here, because obstacle ways were filtered on the
						// building tag. The name joins the building, name and ref values with
						// spaces and is trimmed before use.
						string name = string.Empty;
						if (way.Tags.ContainsKey("building"))
							name = name + " " + way.Tags["building"];
						if (way.Tags.ContainsKey("name"))
							name = name + " " + way.Tags["name"];
						if (way.Tags.ContainsKey("ref"))
							name = name + " " + way.Tags["ref"];

						// Example: min 10.7 and max 30.2 are cast to 10 and 30, and Random.Next
						// excludes the upper bound, so the height is a whole number from 10 to 29.
						// Equal bounds give that bound; min above max throws and rolls back the
						// import.
						double height = GetOsmWidth(way);
						if (height <= 0)
							height = rnd.Next( (int)obstacleHeightMinimum, (int)obstacleHeightMaximum );

						ElevatedObstacle newObstacle = new ElevatedObstacle
						{
							ID = container.GetNextObstacleID( 1 ),
							CreatedFromOSM = true,
							Points = points,
							Height = height,
							Name = AppUtilities.RemoveMatches( name.Trim() )
						};
						newObstacle.SetFlag( true );
						container.Obstacles.Add( newObstacle.ID, newObstacle );
					}
				}
				container.SetupLinksCenterLinePoints();

				// Assign lanes to the connectors
				RoadLaneBuilder.AssignLanesToConnectors(container, ConnectorAndRoadData);
				
				container.GetEditTracker().AddItem( NetworkFeature.Roads );
				container.GetEditTracker().FlushNode( ConflictMarkerRules.VehicleCompositions );
			}
		}
		catch (Exception ex)
		{
			// Cleanup any partially imported elements
			foreach(var linkID in container.Links.Keys.ToList().Where(id => !existingLinkIDs.Contains(id)))
				container.RemoveRoad(linkID);

			// Keys are copied with ToList before removal so the dictionaries are not changed while
			// enumerated. Connectors are removed with the same RemoveRoad call as links.
			foreach(var connectorID in container.Connectors.Keys.ToList().Where(id => !existingConnectorIDs.Contains(id)))
				container.RemoveRoad(connectorID);

			foreach(var obstacleID in container.Obstacles.Keys.ToList().Where(id => !existingObstacleIDs.Contains(id)))
				container.Obstacles.Remove(obstacleID);

			container.InvalidateRoutingAndSpatialCaches();
				
			// Errors gathered so far are discarded; the caller gets an InvalidDataException
			// wrapping the original exception.
			throw new InvalidDataException("Error importing OSM data: " + ex.Message, ex);
		}

		return errors;
	}
	
	/// <summary>
	/// Returns a height, not a width. A positive height tag wins; otherwise building:levels is
	/// multiplied by 4 (for example "3" gives 12); otherwise it returns 0, which makes the caller
	/// pick a random height.
	/// </summary>
	internal static double GetOsmWidth(OsmGeo geo)
	{
		double height;
		if (geo.Tags == null)
			return 0;

		if (geo.Tags.ContainsKey("height"))
		{
			var heightVal = RoadLaneBuilder.ParseLengthMeters( geo.Tags[ "height" ] );
			if (heightVal > 0)
			{
				return heightVal;
			}
		}

		// Levels are parsed with the invariant culture; NaN, infinity, zero and negative values
		// are rejected.
		if (geo.Tags.ContainsKey("building:levels") && double.TryParse(geo.Tags[ "building:levels" ].Trim(), NumberStyles.Float,
			CultureInfo.InvariantCulture, out height) && height > 0 && !double.IsInfinity( height ) )
		{
			return height * 4;
		}

		return 0;
	}

	/// <summary>
	/// Delegates the download to NetworkGeoService.PostFormAsync, passing null as its third argument.
	/// </summary>
	public static Task DownloadOsmAsync( string source, string targetFilePath )
	{
		return NetworkGeoService.PostFormAsync( source, targetFilePath, null );
	}
}
