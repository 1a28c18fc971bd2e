/*
 * Pairs one VISSIMMatrix, which may be null, with its list position and a display label that is
 * fixed when the entry is constructed.
 */
using System;
using System.Globalization;
using VHelper;

/// <summary>
/// Represents one selectable VISSIM Dynamic OD Matrix.
/// </summary>
public sealed class MatrixEntry
{
    private VISSIMMatrix _matrix;

    public MatrixEntry(VISSIMMatrix matrix, int index)
    {
        SetMatrix(matrix);
        Index = index;
        // Index is zero-based for the label: index 0 with a null or blank-named matrix gives
        // "Matrix 1".
        DisplayName = matrix == null || string.IsNullOrWhiteSpace(matrix.Name)
            ? "Matrix " + (index + 1).ToString(CultureInfo.CurrentCulture)
            : matrix.Name;
    }

    public VISSIMMatrix GetMatrix() => _matrix;

    private void SetMatrix(VISSIMMatrix value) => _matrix = value;

    public int Index { get; private set; }

    public string DisplayName { get; private set; }
}
