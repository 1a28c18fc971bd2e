/*
 * The program's own data folder: the "VHelper" folder under the user's local application data,
 * where the corridor editor keeps its calibration runs and OSM studies.
 */
using System;
using System.IO;

internal static partial class FileOperations
{
    internal static string GetDefaultDataFolder()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VHelper");
    }
}
