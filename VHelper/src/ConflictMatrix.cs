/*
 * Holds a 4 by 16 integer grid plus 16 flags, which the constructor allocates and zeroes; the
 * store reference starts null until SetStore is called.
 */
using System;

public sealed class ConflictMatrix : ResettableBase {
    private int[,] _cells;
    private bool[] _flags;
    private PriceSeries _store;

    public ConflictMatrix() {
        SetCells(new int[RowCount, ColumnCount]);
        SetFlags(new bool[ColumnCount]);
        ResetCells();
    }
    /// <summary>
    /// Static initializers run before the instance constructor, so the arrays are sized from these
    /// values even though they are declared below it.
    /// </summary>
    protected static int RowCount = 4;
    protected static int ColumnCount = 16;

    public int[,] GetCells() {
        return _cells;
    }
    internal void SetCells(int[,] value) {
        _cells = value;
    }
    public bool[] GetFlags() {
        return _flags;
    }
    internal void SetFlags(bool[] value) {
        _flags = value;
    }
    public PriceSeries GetStore() {
        return _store;
    }
    internal void SetStore(PriceSeries value) {
        _store = value;
    }
    public int GetColumnCount() {
        return ColumnCount;
    }
    public int GetRowCount() {
        return RowCount;
    }
    /// <summary>
    /// Loops over the fixed bounds 4 and 16, which match the default sizes.
    /// </summary>
    public void ResetCells() {
        for (int i = 0; i < 4; i++)
            for (int j = 0; j < 16; j++) {
                GetCells()[i, j] = 0;
            }
        Array.Clear(GetFlags(), 0, GetFlags().Length);
    }
}
