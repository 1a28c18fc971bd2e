/*
 * Bundles a corridor with its demand items and a square matrix of values between them. The
 * constructor checks that the matrix has one row and one column per item.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class CorridorDemandMatrix
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly VHelper.CorridorDemandClass corridor;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly IList<NetworkElement> demandItems;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly double[,] matrix;

    internal CorridorDemandMatrix(VHelper.CorridorDemandClass corridor, IList<NetworkElement> demandItems, double[,] matrix)
    {
        bool noItems = demandItems == null;
        if (noItems)
        {
            throw new ArgumentNullException("5b4ce0e1-baaa-4d43-8f8f-ce0a5041181e");
        }
        bool noMatrix = matrix == null;
        if (noMatrix)
        {
            throw new ArgumentNullException("89a91e1b-0e99-4217-af01-2226e1246100");
        }
        // Rows and columns must both equal the item count, so 3 items require a 3 by 3 matrix. The
        // corridor itself is not checked and may be null.
        bool sizeMismatch = matrix.GetLength(0) != demandItems.Count || !(matrix.GetLength(1) == demandItems.Count);
        if (sizeMismatch)
        {
            throw new ArgumentException("4ac629c9-6b22-4b89-ac4f-3edef6ed74f6", "67388f21-cc65-42eb-9169-d568d0dd8c34");
        }
        this.corridor = corridor;
        this.demandItems = demandItems;
        // The caller's list and array are kept as given, not copied, so later changes to them show
        // here.
        this.matrix = matrix;
    }

    internal VHelper.CorridorDemandClass GetCorridor() =>
        this.corridor;

    internal IList<NetworkElement> GetDemandItems() =>
        this.demandItems;

    internal double[,] GetMatrix() =>
        this.matrix;
}
