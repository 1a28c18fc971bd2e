/*
 * Converts between latitude/longitude and network X/Y with a spherical Mercator projection,
 * anchored by a map reference point paired with a net reference point. Instance wrappers pick
 * RefPointNet or OriginalVISSIMRefPointNet as the net point, and the static methods do the
 * arithmetic. It also fills zero lane entries on connectors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using ClosedXML.Excel;
using Microsoft.Win32;
using NLog;
using QuickGraph;
namespace VHelper
{
	public partial class VISSIMNetwork
	{
		public Point LatLongToNormalizedVissimXYBeforeBoundsYFlip(double lat, double lng)
		{
			return LatLongToXY(lat, lng, RefPointMap, RefPointNet);
		}

		public Point LatLongToVHelperXY(double lat, double lng)
		{
			Point pt = LatLongToNormalizedVissimXYBeforeBoundsYFlip(lat, lng);
			return new Point(pt.X, Frame.ToScreenY(pt.Y));
		}

		public Point LatLongToVissimXY(double lat, double lng)
		{
			return LatLongToXY(lat, lng, RefPointMap, OriginalVISSIMRefPointNet);
		}

		public static Point XYToLongLat(double ptx, double pty, Point refPointMap, Point refPointNet)
		{
			double localScaling = GetLocalScaling(refPointMap);
			// Offsets from the net reference point are scaled, then shifted onto the map reference
			// point, giving projected coordinates that the next lines invert.
			double ptx2 = (ptx - refPointNet.X) * localScaling + refPointMap.X;
			double pty2 = (pty - refPointNet.Y) * localScaling + refPointMap.Y;
			double lng = 1.001120232 * ptx2 / 0.017453292519943295 / 6378137.0;
			// Wraps longitude into [-180, 180], so 190 becomes -170.
			while (Math.Abs(lng) > 180.0)
			{
				lng -= Math.Sign(lng) * 360.0;
			}
			// Inverse Mercator, 2·atan(e^(y/R)) − π/2 radians, then converted to degrees; y = 0
			// gives latitude 0.
			double lat = (Math.Atan(Math.Exp(1.001120232 * pty2 / 6378137.0)) * 2.0 - Math.PI / 2.0) / 0.017453292519943295;
			// Longitude is returned as X and latitude as Y, the reverse of the argument order in
			// the LatLong methods.
			return new Point(lng, lat);
		}

		public Point InternalXYToLongLat(double ptx, double pty)
		{
			return XYToLongLat(ptx, pty, RefPointMap, RefPointNet);
		}

		public Point VissimXYToLongLat(double ptx, double pty)
		{
			return XYToLongLat(ptx, pty, RefPointMap, OriginalVISSIMRefPointNet);
		}

		public static Point LatLongToMercator(double lat, double lng)
		{
			double x = lng * 6378137.0 * 0.017453292519943295 / 1.001120232;
			// Forward Mercator, ln(tan(π/4 + φ/2)), so latitude 0 maps to y = 0.
			double y = Math.Log(Math.Tan((lat * Math.PI / 180.0 + Math.PI / 2.0) / 2.0)) * 6378137.0 / 1.001120232;
			return new Point(x, y);
		}

		public Point PointToLongLat(Point pt)
		{
			return InternalXYToLongLat(pt.X, pt.Y);
		}

		public void HandleMergeDivergeConnectors()
		{
			foreach (RoadSegment value2 in Connectors.Values)
			{
				if (NetworkVersion < 1300)
				{
					continue;
				}
				// Each zero entry takes the nearest earlier positive entry, so [2,0,0,3,0] becomes
				// [2,2,2,3,3]. Leading zeros stay zero because no earlier entry exists.
				for (int l = 0; l < value2.GetFromLanes().Count; l++)
				{
					if (value2.GetFromLanes()[l] == 0)
					{
						for (int l2 = l - 1; l2 >= 0; l2--)
						{
							if (value2.GetFromLanes()[l2] > 0)
							{
								value2.GetFromLanes()[l] = value2.GetFromLanes()[l2];
								break;
							}
						}
					}
				}
				for (int l3 = 0; l3 < value2.GetToLanes().Count; l3++)
				{
					if (value2.GetToLanes()[l3] == 0)
					{
						for (int l4 = l3 - 1; l4 >= 0; l4--)
						{
							if (value2.GetToLanes()[l4] > 0)
							{
								value2.GetToLanes()[l3] = value2.GetToLanes()[l4];
								break;
							}
						}
					}
				}
			}
		}
	}
}
