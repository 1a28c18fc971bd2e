/*
 * The folder a file dialog starts in, taken from a path the user typed or chose before (the same
 * rule as the corridor editor's runs window uses for its own browse buttons).
 */
using System;
using System.IO;

internal static partial class FileOperations
{
    /// <summary>
    /// The path itself when it is a directory on disk, otherwise its parent directory when that
    /// exists; an empty string when neither exists or the path is not a valid one.
    /// </summary>
    internal static string GetExistingDirectory(string path)
    {
        try
        {
            string candidate = Directory.Exists(path) ? path : Path.GetDirectoryName(path);
            return Directory.Exists(candidate) ? candidate : string.Empty;
        }
        catch (ArgumentException)
        {
            return string.Empty;
        }
        catch (NotSupportedException)
        {
            return string.Empty;
        }
        catch (PathTooLongException)
        {
            return string.Empty;
        }
    }
}
