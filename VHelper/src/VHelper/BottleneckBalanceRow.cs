/*
 * Builds a read-only grid row from one detector reading, copying its numbers and turning its
 * approach state and validity flag into short display labels.
 */
using System;
using System.Globalization;

namespace VHelper
{
	/// <summary>A row of the bottleneck results grid: one segment's fitted demand per 5-minute interval,
	/// beside its counted share and what the other lanes gave it.</summary>
	internal sealed class BottleneckBalanceRow
	{
		internal BottleneckBalanceRow(DetectorReading row, string hourText)
		{
			var culture = CultureInfo.CurrentCulture;
			Link = row.GetTimestamp();
			Mile = row.GetSpeed();
			Hour = hourText;
			// InQueue reads "queue", Unknown reads "(none)", and any other state reads as its
			// lowercased enum name.
			State = row.GetSource() == DemandKind.InQueue ? "queue" : row.GetSource() == DemandKind.Unknown ? "(none)" : row.GetSource().ToString().ToLowerInvariant();
			Raw = row.GetDemand();
			Balanced = row.GetCapacity();
			Gap = row.GetExcess();
			Growth = row.GetRatio();
			Reading = row.GetLabel();
			// GetValidity has three values: false reads "lane closed", true "reads right", and
			// null "(none)".
			Fits = row.GetValidity() == false ? "lane closed" : row.GetValidity() == true ? "reads right" : "(none)";
		}

		public long Link { get; }
		public double Mile { get; }
		public string Hour { get; }
		public string State { get; }
		public double Raw { get; }
		public double Balanced { get; }
		public double Gap { get; }
		public double Growth { get; }
		public string Reading { get; }
		public string Fits { get; }
	}
}
