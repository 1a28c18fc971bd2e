/*
 * Stores a demand matrix for a time window and derives row totals, column totals and the extreme
 * cell values from it. Demand must be assigned before any Set method runs.
 */
using System;
using System.Linq;

namespace VHelper
{
    public class VISSIMMatrix
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int FromTime { get; set; }
        public int ToTime { get; set; }
        public double[,] Demand { get; set; }
        public double[] RowSum { get; set; }
        public double[] ColumnSum { get; set; }
        public double MaxValue { get; set; }
        public double MinValue { get; set; }
        public void SetColumnSum(int numZone)
        {
            var range = Enumerable.Range(0, numZone);

            // Entry j sums column j over the first numZone rows; rows {1,2} and {3,4} with numZone
            // 2 give {4,6}.
            this.ColumnSum = range.Select(id => {
                return range.Select(x => Demand[x, id]).Sum();
            }).ToArray();
        }
        public void SetRowSum(int numZone)
        {
            var range = Enumerable.Range(0, numZone);
            // The same matrix gives {3,7}.
            this.RowSum = range.Select(id => { return Enumerable.Range(0, numZone).Select(x => Demand[id, x]).Sum(); }).ToArray();
        }
        public void SetMinMaxValue()
        {
            // Cast flattens every cell, not only the first numZone; an empty matrix makes Max
            // throw.
            var seq = Demand.Cast<double>();
            this.MaxValue = seq.Max();
            this.MinValue = seq.Min();
        }
    }
}
