/*
 * The corridor analysis window's estimation runner: it is made for the network, helper file and
 * corridor selected when the window asks for it (with the window's whole corridor list), and
 * gives the selected corridor's export lines (CorridorAnalyzer.cs). The members here need nothing
 * but the run's own values: TrimResult cuts a result down to the corridor zones, DescribeImport
 * and DescribeResult give the two tails of the run's status text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

internal sealed partial class CorridorAnalyzer
{
    internal CorridorAnalyzer(VHelper.VISSIMNetwork network, VHelper.VHelperFile file, VHelper.FreewayCorridorDefinition corridor, IEnumerable<VHelper.FreewayCorridorDefinition> corridors)
    {
        Network = network;
        File = file;
        Corridor = corridor;
        Corridors = corridors != null ? corridors.ToList() : new List<VHelper.FreewayCorridorDefinition>();
    }

    internal VHelper.VISSIMNetwork Network { get; }

    internal VHelper.VHelperFile File { get; }

    internal VHelper.FreewayCorridorDefinition Corridor { get; }

    internal List<VHelper.FreewayCorridorDefinition> Corridors { get; }

    /// <summary>
    /// A copy of the result that keeps only the first zoneCount rows and columns: the scenario
    /// lists the corridor zones first, and the rows after them carry counts, not zones. The
    /// status values and errors are copied as they are; a count larger than the matrix keeps it
    /// whole.
    /// </summary>
    internal static AnalysisResult TrimResult(AnalysisResult result, int zoneCount)
    {
        if (result == null)
            return null;
        AnalysisResult trimmed = new AnalysisResult();
        trimmed.SetHasErrors(result.GetHasErrors());
        trimmed.SetIsComplete(result.GetIsComplete());
        trimmed.SetCount(result.GetCount());
        trimmed.SetMinimum(result.GetMinimum());
        trimmed.SetMaximum(result.GetMaximum());
        trimmed.GetErrors().AddRange(result.GetErrors());
        double[,] values = result.Values;
        if (values != null)
        {
            int rows = Math.Min(Math.Max(zoneCount, 0), values.GetLength(0));
            int columns = Math.Min(Math.Max(zoneCount, 0), values.GetLength(1));
            double[,] cut = new double[rows, columns];
            bool[,] mask = result.GetValidMask();
            bool[,] cutMask = mask != null ? new bool[rows, columns] : null;
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    cut[row, column] = values[row, column];
                    if (cutMask != null && row < mask.GetLength(0) && column < mask.GetLength(1))
                        cutMask[row, column] = mask[row, column];
                }
            }
            trimmed.Values = cut;
            trimmed.SetValidMask(cutMask);
        }
        trimmed.SetWeights(result.GetWeights()?.Take(Math.Max(zoneCount, 0)).ToArray());
        trimmed.SetOffsets(result.GetOffsets()?.Take(Math.Max(zoneCount, 0)).ToArray());
        return trimmed;
    }

    /// <summary>
    /// The import part of the status text: how many counts the run left out and how many
    /// warnings it gave. A run without an import context (a HOT run) adds nothing.
    /// </summary>
    internal static string DescribeImport(ImportContext context)
    {
        if (context == null)
            return string.Empty;
        string text = string.Empty;
        if (context.SeenNames.Count > 0)
            text += " " + context.SeenNames.Count.ToString(CultureInfo.CurrentCulture) + (context.SeenNames.Count == 1 ? " count left out." : " counts left out.");
        if (context.Warnings.Count > 0)
            text += " " + context.Warnings.Count.ToString(CultureInfo.CurrentCulture) + (context.Warnings.Count == 1 ? " warning." : " warnings.");
        return text;
    }

    /// <summary>
    /// The result part of the status text: the iteration count and the largest absolute and
    /// relative count difference the run ended with (Run keeps them as the result's minimum and
    /// maximum), then its first error when it has one.
    /// </summary>
    internal static string DescribeResult(AnalysisResult result)
    {
        if (result == null)
            return string.Empty;
        string text = " " + result.GetCount().ToString(CultureInfo.CurrentCulture) + (result.GetCount() == 1 ? " iteration" : " iterations")
                      + ", largest count difference " + result.GetMinimum().ToString("N2", CultureInfo.CurrentCulture) + " (relative " + result.GetMaximum().ToString("P1", CultureInfo.CurrentCulture) + ").";
        if (!result.IsValid)
            text += " " + result.GetErrors()[0];
        return text;
    }
}
