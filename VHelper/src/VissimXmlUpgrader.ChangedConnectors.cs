/*
 * VissimXmlUpgrader.ListChangedConnectors, moved aside unchanged from VissimXmlUpgrader.cs: it reads a
 * lane grid (SegmentProfile.matrix) that no type holds and no loader fills, and its only caller
 * (Views/MainWindow.SaveRoutesSignals.xaml.cs) is not built. Left out of the build (see README).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using VHelper;

internal static partial class VissimXmlUpgrader
{
	/// <summary>
	/// Returns connector IDs, in ascending ID order and formatted with the invariant culture, whose
	/// mapping is uneven. A connector is listed when its counts of distinct non-negative from-lanes
	/// and to-lanes differ. For example, from {0,1,1,-1} counts 2 and to {0} counts 1, so it is
	/// listed.
	/// </summary>
	internal static List<string> ListChangedConnectors(VISSIMNetwork net)
	{
		List<string> list = new List<string>();
		using (IEnumerator<SegmentProfile> enumerator = (from c in net.Connectors.Values
		orderby c.ID
		select c).GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				SegmentProfile conn = enumerator.Current;
				int maxFrom = conn.GetFromLanes().Where((int l) => l >= 0).Distinct<int>().Count<int>();
				int maxTo = conn.GetToLanes().Where((int l) => l >= 0).Distinct<int>().Count<int>();
				// Also flags a connector when any lane row has a positive value in grid column
				// NumofLanes, the column just past the last lane index.
				bool hasOutside = Enumerable.Range(0, conn.NumofLanes).Any((int i) => conn.matrix.grid[i, conn.NumofLanes] > 0.0);
				if (maxFrom != maxTo || hasOutside)
				{
					list.Add(conn.ID.ToString(CultureInfo.InvariantCulture));
				}
			}
		}
		return list;
	}
}
