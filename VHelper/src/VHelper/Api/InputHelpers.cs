/*
 * Checks the network path that every VHelper.Api entry point receives, and turns a network point
 * into the rounded coordinates the API reports.
 */
using System;
using System.IO;
using System.Windows;
using VHelper;

internal static class InputHelpers
{
    /// <summary>
    /// Returns the full path of an existing .inpx or .inp file. A blank path or another extension
    /// throws ArgumentException; a missing file throws FileNotFoundException naming the full path,
    /// which the command line reports as a missing network.
    /// </summary>
    internal static string ValidateFilePath(string networkPath)
    {
        if (string.IsNullOrWhiteSpace(networkPath))
            throw new ArgumentException("network_path is required: the full path of a .inpx or .inp file.");
        string fullPath;
        try
        {
            fullPath = Path.GetFullPath(networkPath.Trim());
        }
        catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException)
        {
            throw new ArgumentException("network_path is not a valid path: " + networkPath, ex);
        }
        if (!fullPath.EndsWith(".inpx", StringComparison.OrdinalIgnoreCase) && !fullPath.EndsWith(".inp", StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("network_path must name a Vissim network (.inpx, or legacy .inp): " + networkPath);
        if (!File.Exists(fullPath))
            throw new FileNotFoundException("The network file does not exist.", fullPath);
        return fullPath;
    }

    /// <summary>
    /// The point rounded to three decimals as [x, y], or null when it has no finite position.
    /// </summary>
    internal static double[] ToRoundedCoordinates(VISSIMNetwork network, Point point)
    {
        if (double.IsNaN(point.X) || double.IsNaN(point.Y) || double.IsInfinity(point.X) || double.IsInfinity(point.Y))
            return null;
        return new[] { Math.Round(point.X, 3), Math.Round(point.Y, 3) };
    }
}
