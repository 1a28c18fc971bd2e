/*
 * Turns an OSM extract into VISSIM network content and fetches such extracts into files.
 * ImportOsmIntoNetwork reads the file as XML or PBF depending on its suffix and indexes every node
 * by ID. It filters highway ways by excluded access and service values and hands them to
 * VissimLaneBuilder to make link candidates. It can also turn building ways into obstacles, then
 * sets up center lines, connects lanes and marks links and obstacles as changed. The async methods
 * download area data to a file through NetworkGeoService.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using OsmSharp;
using OsmSharp.Streams;

internal sealed class OsmImporter
{
		public static Task ImportFileAsync(string url, string filePath)
		{
			return NetworkGeoService.GetAsync(url, filePath);
		}

		public static List<string> ImportOsmIntoNetwork(VHelper.VISSIMNetwork network, string filePath, HashSet<string> excludedAccess, HashSet<string> excludedService, Dictionary<string, string> typeMap, Dictionary<string, string> attributeMap, Boolean importObstacles, double minHeight, double maxHeight)
		{
			List<string> messages = new List<string>();
			try
			{
				using (FileStream fileStream = File.OpenRead(filePath))
				{
					OsmStreamSource osmStreamSource;
					// The lowercased path suffix chooses the reader: a match with the string-table
					// suffix uses the PBF reader, and anything else uses XML.
					if (!filePath.ToLower().EndsWith(StringTable.Lookup(114456253)))
					{
						osmStreamSource = new XmlOsmStreamSource(fileStream);
					}
					else
					{
						osmStreamSource = new PBFOsmStreamSource(fileStream);
					}
					// Every node is indexed by ID so that ways can resolve their node references;
					// a repeated ID makes ToDictionary throw, which surfaces as the wrapped
					// InvalidDataException below.
					Dictionary<long, Node> nodeMap = (from Node osmNode in osmStreamSource.Where((OsmGeo geo) => geo.Type == OsmGeoType.Node)
					select osmNode).ToDictionary((Node n) => n.Id.Value, (Node n) => n);
					// A way qualifies only if it has a highway tag and neither its access nor its
					// service value is in the exclusion sets; a missing access or service tag does
					// not exclude it.
					IEnumerable<Way> source = from Way way in osmStreamSource.Where(delegate(OsmGeo geo)
					{
						if (geo.Type != OsmGeoType.Way || !geo.Tags.ContainsKey("highway"))
						{
							return false;
						}
						if (geo.Tags.ContainsKey("access"))
						{
							string item = geo.Tags["access"];
							if (excludedAccess.Contains(item))
							{
								return false;
							}
						}
						if (!geo.Tags.ContainsKey("service"))
						{
							return true;
						}
						string item2 = geo.Tags["service"];
						return !excludedService.Contains(item2);
					})
					select way;
					IEnumerable<Way> obstacleWays = from Way way in osmStreamSource.Where((OsmGeo geo) => geo.Type == OsmGeoType.Way && geo.Tags != null && geo.Tags.ContainsKey("building"))
					select way;
					List<VissimLaneBuilder.LinkCandidate> candidates = VissimLaneBuilder.BuildLinkCandidates(network, source.ToList<Way>(), nodeMap, typeMap, attributeMap, messages);
					if (importObstacles)
					{
						Random random = new Random();
						foreach (Way current in obstacleWays)
						{
							List<Point> list = new List<Point>();
							foreach (long nodeId in current.Nodes)
							{
								// Node references absent from the map are skipped, so the polygon
								// can have fewer corners than the way has nodes.
								if (nodeMap.ContainsKey(nodeId))
								{
									Node node = nodeMap[nodeId];
									// The first resolved node sets the reference point while its X
									// is still 0, and later coordinates are projected relative to
									// it.
									if (network.RefPointMap.X == 0.0)
									{
										network.CreateRefPoints(node.Latitude.GetValueOrDefault(), node.Longitude.GetValueOrDefault());
									}
									Point item3 = network.LatLongToVissimXY(node.Latitude.GetValueOrDefault(), node.Longitude.GetValueOrDefault());
									list.Add(item3);
								}
							}
							// A closed ring repeats its first point at the end; with more than
							// three points that duplicate is dropped, so A,B,C,A becomes A,B,C.
							if (list.Count > 3)
							{
								Point point = list[list.Count - 1];
								if (list[0] == point)
								{
									list.RemoveAt(list.Count - 1);
								}
							}
							// When IsClockwise reports true the ring is reversed, so stored
							// polygons share one winding.
							Boolean flag = RoadGeometry.IsClockwise(list);
							if (flag)
							{
								list.Reverse();
							}
							// The name is built from up to three tag values, each prefixed with
							// the same separator string, and is trimmed afterwards.
							string text = string.Empty;
							if (current.Tags.ContainsKey(StringTable.Lookup(114425282)))
							{
								text = text + StringTable.Lookup(114327192) + current.Tags[StringTable.Lookup(114425282)];
							}
							if (current.Tags.ContainsKey(StringTable.Lookup(114456194)))
							{
								text = text + StringTable.Lookup(114327192) + current.Tags[StringTable.Lookup(114456194)];
							}
							if (current.Tags.ContainsKey(StringTable.Lookup(114456219)))
							{
								text = text + StringTable.Lookup(114327192) + current.Tags[StringTable.Lookup(114456219)];
							}
							// The default height is random in [minHeight, maxHeight) after both
							// are truncated to int, so 5.7 and 10 give 5 to 9; Random.Next throws
							// if the minimum exceeds the maximum.
							double num2 = (double)random.Next((int)minHeight, (int)maxHeight);
							// An explicit height tag wins; if it is present but unparsable, the
							// random value stays and the levels tag is not consulted.
							if (current.Tags.ContainsKey(StringTable.Lookup(114456297)))
							{
								double parsedHeight;
								if (double.TryParse(current.Tags[StringTable.Lookup(114456297)], NumberStyles.Float, CultureInfo.InvariantCulture, out parsedHeight))
								{
									num2 = parsedHeight;
								}
							}
							else
							{
								double parsedLevels;
								if (current.Tags.ContainsKey(StringTable.Lookup(114456316)) && double.TryParse(current.Tags[StringTable.Lookup(114456316)], NumberStyles.Float, CultureInfo.InvariantCulture, out parsedLevels))
								{
									// Each level counts as 4 units, so 3 levels give a height of
									// 12.
									num2 = 4.0 * parsedLevels;
								}
							}
							Obstacle obstacle = new Obstacle();
							obstacle.ID = network.GetNextObstacleID(1L);
							obstacle.SetIsVisible(true);
							obstacle.SetPolygon(list);
							obstacle.SetHeight(num2);
							obstacle.Name = AppUtilities.RemoveMatches(text.Trim());
							network.Obstacles.Add(obstacle.ID, obstacle);
						}
					}
					// This runs only after all candidate links and obstacles have been added, and
					// before the candidates' lanes are connected.
					network.SetupLinksCenterLinePoints();
					VissimLaneBuilder.ConnectLaneLinks(network, candidates);
					network.LinksChanged = true;
					network.ObstaclesChanged = true;
				}
			}
			catch (Exception ex)
			{
				// Any failure, including open and parse errors, is rethrown as
				// InvalidDataException with a string-table prefix and the original exception as
				// inner.
				throw new InvalidDataException(StringTable.Lookup(114456278) + ex.Message, ex);
			}
			return messages;
		}

		public static Int32 CompareLinkDirection(Link3 first, Link3 second)
		{
			Int32 result;
			// The sign of the cross product of both links' uqu(1) vectors orders them: positive
			// gives -1, negative gives 1, and zero (parallel) gives 0.
			double num = Vector.CrossProduct(first.uqu(1), second.uqu(1));
			if (num > 0.0)
			{
				result = -1;
			}
			else
			{
				if (num < 0.0)
				{
					result = 1;
				}
				else
				{
					result = 0;
				}
			}
			return result;
		}

		public static long AddLinkConnector(VHelper.VISSIMNetwork network, Int32 numOfLanes, string name, Int32 linkBehaviorTypeId, Int32 displayTypeId, Boolean useCenterLine, List<long> nodeIds, List<Point> points, Boolean reverse)
		{
			Link3 link = new Link3();
			link.ID = network.GetNextLinkConnectorID(1L);
			link.gvu(StringTable.Lookup(114456116));
			link.NumofLanes = numOfLanes;
			link.gvt(nodeIds);
			link.LinkBehaviorTypeID = linkBehaviorTypeId;
			link.DisplayTypeID = displayTypeId;
			// Total width is 3.5 per lane; for example, 3 lanes give 10.5, so the offset polyline
			// lies 5.25 from the input points.
			double num = (double)numOfLanes * 3.5;
			for (Int32 i = 1; i <= numOfLanes; i++)
			{
				link.upf().Add(3.5f);
				link.uqx().Add(1);
			}
			link.Name = name;
			if (useCenterLine)
			{
				network.InsertLinkConnectorCoordinates(link, points);
			}
			else
			{
				// Reverse offsets to the left and flips the point order, so the link runs against
				// the given points on the opposite side.
				if (reverse)
				{
					List<Point> list = new List<Point>();
					RoadGeometry.BuildOffsetPolyline(list, points, num / 2.0, OffsetSide.Left, false, -1.0);
					list.Reverse();
					network.InsertLinkConnectorCoordinates(link, list);
				}
				else
				{
					List<Point> list = new List<Point>();
					RoadGeometry.BuildOffsetPolyline(list, points, num / 2.0, OffsetSide.Right, false, -1.0);
					network.InsertLinkConnectorCoordinates(link, list);
				}
			}
			link.gvt(true);
			network.Links.Add(link.ID, link);
			return link.ID;
		}

		public static Task DownloadAsync(string query, string filePath)
		{
			return NetworkGeoService.PostFormAsync(query, filePath, null);
		}

		public static async Task ImportAreaAsync(double minX, double minY, double maxX, double maxY, string filePath)
		{
			NetworkGeoService.FormatBoundingBox(minX, minY, maxX, maxY);
			// The format receives the coordinates in the order minY, minX, maxY, maxX, not in
			// parameter order.
			string url = string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114455914), new object[]
			{
				minY,
				minX,
				maxY,
				maxX
			});
			await OsmImporter.ImportFileAsync(url, filePath);
		}

		public static Task DownloadAreaAsync(double minX, double minY, double maxX, double maxY, string filePath)
		{
			return OsmImporter.DownloadAsync(NetworkGeoService.BuildBoxQuery(minX, minY, maxX, maxY), filePath);
		}
}
