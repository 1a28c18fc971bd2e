/*
 * Keeps a count array and a list of boolean rows, which the constructor builds as sixteen entries
 * of sixteen cells, plus a peak that can only rise. Initialize overrides the base class hook; it
 * zeroes the counts and empties the row list, and it leaves the peak as it was.
 */
using System;
using System.Collections.Generic;

public sealed class OccupancyGrid : ComponentBase
{
		public static int GridSize = 16;

		private int[] counts;

		private List<Boolean[]> rows;

		private int peak;

		internal void SetCounts(int[] value)
		{
			this.counts = value;
		}

		public int[] GetCounts()
		{
			return this.counts;
		}

		internal void SetRows(List<Boolean[]> value)
		{
			this.rows = value;
		}

		public List<Boolean[]> GetRows()
		{
			return this.rows;
		}

		/// <summary>
		/// Values at or below the current peak are ignored, so after SetPeak(5), SetPeak(3) leaves
		/// the peak at 5.
		/// </summary>
		public void SetPeak(int value)
		{
			if (value > this.peak)
			{
				this.peak = value;
			}
		}

		public int GetPeak()
		{
			return this.peak;
		}

		internal override void Initialize()
		{
			Array.Clear(this.counts, 0, this.counts.Length);
			this.rows.Clear();
		}

		public OccupancyGrid()
		{
			this.counts = new int[16];
			List<Boolean[]> list;
			int num;
			for (list = new List<Boolean[]>(), num = 0; num < 16; num++)
			{
				list.Add(new Boolean[16]);
			}
			this.rows = list;
			this.peak = 0;
		}
}
