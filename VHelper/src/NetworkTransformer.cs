/*
 * Moves a whole network from one pair of reference points to another. TransformNetworkFile opens
 * the file and runs TransformNetwork on the in-memory model. It then saves to a uniquely named
 * temporary file and checks that this file loads as XML. Only after that does it back up the
 * original and move the temporary file over it. TransformNetwork reprojects every link, node,
 * obstacle and section point, scales connector distances, and stores the scale, the original link
 * lengths and the point transform on the network.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Xml;
using VHelper;

internal static partial class NetworkTransformer
{
	/// <summary>
	/// Returns null without touching the file when the network cannot be opened, though backupPath
	/// is still set. A failed save or an unreadable result throws before the backup copy, which
	/// overwrites any earlier backup, and before the replace, so the original stays intact. The
	/// temporary file is removed in every case, and failures of that cleanup are ignored.
	/// </summary>
	internal static VISSIMNetwork TransformNetworkFile(string path, Point sourceStart, Point sourceEnd, Point targetStart, Point targetEnd, out string backupPath)
	{
		backupPath = path + RuntimeGuard.Lookup(1924531272);
		// The GUID gives each call its own temporary name beside the target file, so two runs
		// cannot overwrite each other's output.
		string tempPath = Path.Combine(Path.GetDirectoryName(path), Path.GetFileName(path) + RuntimeGuard.Lookup(1924545334) + Guid.NewGuid().ToString(RuntimeGuard.Lookup(1924406796)) + RuntimeGuard.Lookup(1924515683));
		try
		{
			VISSIMNetwork network = NetworkLoader.LoadNetwork(path, null);
			if (network == null)
			{
				return null;
			}
			TransformNetwork(network, sourceStart, sourceEnd, targetStart, targetEnd);
			LinkEvalIterators.SaveNetwork(network, path, tempPath, null, null, true);
			XmlDocument document = new XmlDocument();
			// With DTDs prohibited and no resolver, the check only parses the saved text;
			// malformed output throws here, before the original is backed up or replaced.
			using (XmlReader reader = XmlReader.Create(tempPath, new XmlReaderSettings
			{
				DtdProcessing = DtdProcessing.Prohibit,
				XmlResolver = null
			}))
			{
				document.Load(reader);
			}
			File.Copy(path, backupPath, true);
			FileOperations.Transfer(tempPath, path, null, false);
			return network;
		}
		finally
		{
			try
			{
				if (File.Exists(tempPath))
				{
					File.Delete(tempPath);
				}
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
		}
	}

	/// <summary>
	/// Link lengths are measured in source coordinates before any point is moved, so the stored
	/// lengths describe the original geometry; connectors are scaled rather than reprojected.
	/// </summary>
	internal static void TransformNetwork(VISSIMNetwork network, Point sourceStart, Point sourceEnd, Point targetStart, Point targetEnd)
	{
		TransformPoints points = new TransformPoints
		{
			SourceStart = sourceStart,
			SourceEnd = sourceEnd,
			TargetStart = targetStart,
			TargetEnd = targetEnd
		};
		double scale = MercatorViewport.GetScaleRatio(points.SourceStart, points.TargetStart);
		Dictionary<long, double> sourceLengths = new Dictionary<long, double>();

		foreach (LinkModel link in network.LinkConnectorsDict.Values)
		{
			if (link?.GetPoints3D() == null)
			{
				continue;
			}
			var points3D = link.GetPoints3D();
			// Planar polyline length from consecutive X/Y distances, ignoring elevation: points
			// (0,0), (3,4), (3,10) give 5 + 6 = 11, and a link with fewer than two points gets 0.
			double length = 0d;
			for (int i = 1; i < points3D.Count; i++)
			{
				Coordinate current = points3D[i];
				Coordinate previous = points3D[i - 1];
				length += (new Point(current.X, current.GetY()) - new Point(previous.X, previous.GetY())).Length;
			}
			sourceLengths[link.ID] = length;
			for (int i = 0; i < points3D.Count; i++)
			{
				Coordinate coordinate = points3D[i];
				Point moved = MercatorViewport.ReprojectPoint(new Point(coordinate.X, coordinate.GetY()), points.SourceStart, points.SourceEnd, points.TargetStart, points.TargetEnd);
				coordinate.X = moved.X;
				coordinate.SetY(moved.Y);
				// Writing the element back makes the change stick whether Coordinate is a struct
				// or a class.
				points3D[i] = coordinate;
			}
			link.SetFlagged(true);
		}

		foreach (SegmentProfile connector in network.Connectors.Values)
		{
			// Connector distances are scalars, so they are multiplied by the scale instead: with
			// scale 2, a value of 10 becomes 20.
			connector.StartDistance(connector.StartDistance() * scale);
			connector.EndDistance(connector.EndDistance() * scale);
		}

		network.CopiedAlongLinkPositionScale = scale;
		network.CopiedAlongLinkSourceLengths = sourceLengths;
		// The stored delegate is bound to this call's TransformPoints instance and keeps its four
		// points.
		network.CopiedPointTransform = new Func<Point, Point>(points.Transform);

		foreach (Intersection node in network.Nodes.Values)
		{
			for (int i = 0; i < node.Points.Count; i++)
			{
				node.Points[i] = MercatorViewport.ReprojectPoint(node.Points[i], points.SourceStart, points.SourceEnd, points.TargetStart, points.TargetEnd);
			}
			node.SetIsSelected(true);
		}

		foreach (ElevatedObstacle obstacle in network.Obstacles.Values)
		{
			for (int i = 0; i < obstacle.Points.Count; i++)
			{
				obstacle.Points[i] = MercatorViewport.ReprojectPoint(obstacle.Points[i], points.SourceStart, points.SourceEnd, points.TargetStart, points.TargetEnd);
			}
			obstacle.SetFlag(true);
		}

		foreach (MapElement section in network.Sections.Values)
		{
			for (int i = 0; i < section.Points.Count; i++)
			{
				section.Points[i] = MercatorViewport.ReprojectPoint(section.Points[i], points.SourceStart, points.SourceEnd, points.TargetStart, points.TargetEnd);
			}
			section.SetVisible(true);
		}

		// Geometry is signalled before the conflict rechecks and layout after them; the view frame
		// is then reset to the target points.
		network.GetEditTracker().AddItem(NetworkFeature.Geometry);
		network.GetEditTracker().FlushNode(ConflictMarkerRules.Streets);
		network.GetEditTracker().FlushNode(ConflictMarkerRules.Lanes);
		network.GetEditTracker().FlushNode(ConflictMarkerRules.VehicleCompositions);
		network.GetEditTracker().AddItem(NetworkFeature.Layout);
		network.SetReferenceFrame(network.Frame.WithView(points.TargetStart, points.TargetEnd, false));
	}

	/// <summary>
	/// Null becomes empty and whitespace is trimmed before an invariant-culture parse, so "1.5"
	/// parses but "1,5" fails whatever the machine's locale.
	/// </summary>
	internal static bool TryParseDouble(string text, out double value)
	{
		text = (text ?? string.Empty).Trim();
		return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}

	private sealed partial class TransformPoints
	{
		public Point SourceStart;

		public Point SourceEnd;

		public Point TargetStart;

		public Point TargetEnd;

		public Point Transform(Point point)
		{
			return MercatorViewport.ReprojectPoint(point, SourceStart, SourceEnd, TargetStart, TargetEnd);
		}
	}
}
