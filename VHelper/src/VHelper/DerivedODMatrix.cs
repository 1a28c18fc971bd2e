/*
 * Holds an origin-destination matrix with maps from row and column indices to zone numbers, prints
 * it to the console, and builds a smaller copy with chosen origin and destination zones removed.
 * RemoveZones copies each kept cell and adds back trips that went to a removed origin's zone,
 * spreading them over kept destinations in the proportions of that zone's own row. RowSum supplies
 * those row totals.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Data;
using System.Collections.Generic;
using CsvHelper;
using ClosedXML.Excel;

namespace VHelper
{
    public class DerivedODMatrix
    {
        /// <summary>
        /// Keys of both maps are matrix indices and values are zone numbers; the constructor stores
        /// the given references without copying.
        /// </summary>
        private double[,] matrix;
        private Dictionary<int, int> originZoneMap;
        private Dictionary<int, int> destinationZoneMap;

        public DerivedODMatrix(double[,] matrix, Dictionary<int, int> originZoneMap, Dictionary<int, int> destinationZoneMap)
        {
            this.matrix = matrix;
            this.originZoneMap = originZoneMap;
            this.destinationZoneMap = destinationZoneMap;
        }

        public void PrintMatrix()
        {
            Console.Write("   ");
            foreach (int zone in destinationZoneMap.Values)
            {
                Console.Write($" {zone,4}");
            }
            Console.WriteLine();

            for (int i = 0; i < matrix.GetLength(0); i++)
            {
                // originZoneMap needs a key for every row index, or the indexer throws
                // KeyNotFoundException.
                Console.Write($"{originZoneMap[i],2} ");
                for (int j = 0; j < matrix.GetLength(1); j++)
                {
                    Console.Write($" {matrix[i, j],4}");
                }
                Console.WriteLine();
            }
        }

        public DerivedODMatrix RemoveZones(int[] originZonesToRemove, int[] destinationZonesToRemove)
        {
            // Zone numbers are turned into indices by searching map values; First throws
            // InvalidOperationException for a zone not in the map, and a zone listed twice
            // collapses in the set.
            var originIndicesToRemove = new HashSet<int>(originZonesToRemove.Select(z => originZoneMap.First(kvp => kvp.Value == z).Key));
            var destinationIndicesToRemove = new HashSet<int>(destinationZonesToRemove.Select(z => destinationZoneMap.First(kvp => kvp.Value == z).Key));

            // Sizes come from the map counts, so each map must have exactly one entry per row or
            // column.
            var newRowCount = originZoneMap.Count - originIndicesToRemove.Count;
            var newColCount = destinationZoneMap.Count - destinationIndicesToRemove.Count;
            var newMatrix = new double[newRowCount, newColCount];

            var newOriginZoneMap = new Dictionary<int, int>();
            var newDestinationZoneMap = new Dictionary<int, int>();

            int newRow = 0;
            for (int i = 0; i < matrix.GetLength(0); i++)
            {
                if (originIndicesToRemove.Contains(i))
                {
                    continue;
                }

                int newCol = 0;
                for (int j = 0; j < matrix.GetLength(1); j++)
                {
                    if (destinationIndicesToRemove.Contains(j))
                    {
                        continue;
                    }

                    newMatrix[newRow, newCol] = matrix[i, j];

                    // Distribute trips from removed origins
                    foreach (int removedOriginIdx in originIndicesToRemove)
                    {
                        // Example: zones 10, 20, 30 on both axes, removing zone 20 (index 1). Row
                        // 1 is [2, 0, 4], so rowSum is 6; if cell (0,1) holds 6 and (0,2) holds 5,
                        // the new cell for origin 10 to zone 30 becomes 5 + 6 × 4 / 6 = 9.
                        double rowSum = RowSum(matrix, removedOriginIdx);
                        int? removedDestCol = destinationZoneMap.Where(kvp => kvp.Value == originZoneMap[removedOriginIdx]).Select(kvp => (int?)kvp.Key).FirstOrDefault();
                        // RowSum never returns 0, so this test only skips a negative total; an
                        // all-zero row passes but adds nothing.
                        if (rowSum > 0 && removedDestCol.HasValue)
                        {
                            newMatrix[newRow, newCol] += (matrix[i, removedDestCol.Value] * (matrix[removedOriginIdx, j] / rowSum));
                        }
                    }
                    newCol++;
                }
                newOriginZoneMap[newRow] = originZoneMap[i];
                newRow++;
            }

            int newCol2 = 0;
            // destinationZoneMap[k] is read for each k from 0 to Count - 1, so its keys must be
            // exactly those indices; kept columns are renumbered from 0 in the same order as the
            // matrix.
            for (int k = 0; k < destinationZoneMap.Count; k++)
            {
                if (!destinationIndicesToRemove.Contains(k))
                {
                    newDestinationZoneMap[newCol2] = destinationZoneMap[k];
                    newCol2++;
                }
            }

            return new DerivedODMatrix(newMatrix, newOriginZoneMap, newDestinationZoneMap);
        }


        private double RowSum(double[,] matrix, int rowIndex)
        {
            double sum = 0;
            for (int j = 0; j < matrix.GetLength(1); j++)
            {
                sum += matrix[rowIndex, j];
            }
            // Returning 1 for a zero total keeps the division in RemoveZones from producing NaN.
            return sum == 0 ? 1 : sum;
        }
    }
}
