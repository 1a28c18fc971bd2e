/*
 * Tells whether another process holds a file open so that it can't be written, before an import
 * changes the network that would be saved to it.
 */
using System.IO;

internal static partial class LinkEvalIterators
{
    /// <summary>
    /// True when the file exists and can't be opened for writing without sharing; a missing file
    /// is not locked.
    /// </summary>
    internal static bool IsFileLocked(string path)
    {
        if (!File.Exists(path))
            return false;
        try
        {
            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                return false;
            }
        }
        catch (IOException)
        {
            return true;
        }
        catch (System.UnauthorizedAccessException)
        {
            return true;
        }
    }
}
