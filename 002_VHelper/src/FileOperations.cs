/*
 * File helpers. Transfer puts a finished temporary file in the place of the file it was written
 * for, in one step, so a failed write never leaves the original half replaced.
 */
using System.IO;

internal static partial class FileOperations
{
    internal static void Transfer(string sourcePath, string destinationPath, string backupPath, bool ignoreMetadataErrors)
    {
        File.Replace(sourcePath, destinationPath, backupPath, ignoreMetadataErrors);
    }
}
