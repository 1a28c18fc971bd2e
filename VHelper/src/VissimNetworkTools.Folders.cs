/*
 * Removes the temporary run folders of the capacity calculation.
 */
using System.IO;

internal static partial class VissimNetworkTools
{
    /// <summary>
    /// Deletes the folder with everything in it; a missing folder is nothing to do.
    /// </summary>
    private static void DeleteDirectory(string path)
    {
        if (Directory.Exists(path))
        {
            Directory.Delete(path, true);
        }
    }
}
