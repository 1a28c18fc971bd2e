/*
 * Keeps a 4 by 16 grid of integer cells plus one occupied flag per column, where occupied columns
 * split every row into segments. TryFindCell scans the rows for a cell whose absolute value
 * matches and reports how many occupied columns lie before it and where its segment starts.
 * FindFreeSlot looks for a zero cell in one row inside the segment around a given column. The
 * constructor allocates both arrays and then clears them through InitMatrix.
 */
using System;

namespace VHelper
{
    /// <summary>
    /// 槽位矩阵：4行16列，按列标记是否已被占用
    /// </summary>
    public sealed class SlotGrid : ComponentBase
    {
        /// <summary>
        /// Indexed [row, column]; a zero value marks an empty cell, which is how FindFreeSlot tests
        /// for a free slot.
        /// </summary>
        protected int[,] slots = null;

        //标记该列是否已被占用
        protected bool[] occupied = null;

        protected SlotTable owner = null;

        public SlotGrid()
        {
            slots = new int[RowCount2, ColumnCount];
            occupied = new bool[ColumnCount];

            InitMatrix();
        }

        /// <summary>
        /// Static initializers run before any instance constructor, so the constructor sizes the
        /// arrays 4 by 16.
        /// </summary>
        protected static int RowCount2 = 4;
        protected static int ColumnCount = 16;

        public int[,] Slots
        {
            get { return slots; }
            internal set { slots = value; }
        }

        public bool[] Occupied
        {
            get { return occupied; }
            internal set { occupied = value; }
        }

        public SlotTable Owner
        {
            get { return owner; }
            internal set { owner = value; }
        }

        /// <summary>
        /// 获取矩阵的列总数
        /// </summary>
        public int GetColumnCount()
        {
            return ColumnCount;
        }

        /// <summary>
        /// 获取矩阵的行总数
        /// </summary>
        public int RowCount()
        {
            return RowCount2;
        }

        /// <summary>
        /// 矩阵清零，并清除占用标记
        /// </summary>
        public void InitMatrix()
        {
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 16; j++)
                    slots[i, j] = 0;
            }
            // Resets every column flag to false.
            Array.Clear(occupied, 0, occupied.Length);
        }

        /// <summary>
        /// 在矩阵中查找绝对值等于value的格子
        /// </summary>
        /// <param name="value">要查找的值</param>
        /// <param name="row">找到的行号</param>
        /// <param name="usedBefore">该格子之前已被占用的列数</param>
        /// <param name="segmentStart">该格子之前最后一个被占用列的下一列</param>
        /// <returns></returns>
        public bool TryFindCell(int value, ref int row, ref int usedBefore, ref int segmentStart)
        {
            // Zero and negative values never match, so an empty cell is never reported as found.
            if (value <= 0)
                return false;
            for (int i = 0; i < RowCount2; i++)
            {
                int start = 0;
                int used = 0;
                for (int j = 0; j < ColumnCount; j++)
                {
                    // Comparing absolute values lets a negative cell match its positive value;
                    // with columns 2 and 5 occupied, a hit at column 7 gives usedBefore 2 and
                    // segmentStart 6.
                    if (Math.Abs(slots[i, j]) == value)
                    {
                        row = i;
                        usedBefore = used;
                        segmentStart = start;
                        return true;
                    }
                    // The flag is checked after the match test, so a matching cell's own column is
                    // not counted in usedBefore.
                    if (occupied[j])
                    {
                        start = j + 1;
                        used++;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 在column所在的区段内寻找row行中空闲的列，先向后再从区段开头找
        /// </summary>
        public int FindFreeSlot(int column, int row)
        {
            if (row < 0 || row >= RowCount2 || column < 0 || column >= ColumnCount)
                return -1;
            // A free requested column is returned as is, before any segment search.
            if (slots[row, column] == 0)
                return column;
            int lastStart = 0;
            int first_null_index = -1;
            int to = -1;
            // Finds the segment around column. With columns 3 and 9 occupied and column 5: the
            // start becomes 4 and the end becomes 9.
            for (int i = 0; i < ColumnCount; i++)
            {
                if (i == column)
                    first_null_index = lastStart;
                if (occupied[i])
                {
                    // An occupied requested column does not end its own segment.
                    if (first_null_index >= 0 && i != column)
                    {
                        to = i;
                        break;
                    }
                    lastStart = i + 1;
                }
            }
            if (first_null_index < 0)
                first_null_index = 0;
            // With no occupied column after the requested one, the end stays -1 and the search
            // runs to column 15.
            if (to < first_null_index)
                to = ColumnCount - 1;
            int k;
            for (k = column + 1; k <= to; k++)
            {
                if (slots[row, k] == 0)
                {
                    return k;
                }
            }
            // Wraps to the segment start and scans up to, but not including, the requested column.
            for (k = first_null_index; k < column; k++)
            {
                if (slots[row, k] == 0)
                {
                    return k;
                }
            }
            // Also reached when the row and column are out of range, or when no zero cell is
            // found.
            return -1;
        }
    }
}
