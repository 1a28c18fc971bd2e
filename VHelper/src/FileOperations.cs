/*
 * File helpers. Transfer puts a finished temporary file in the place of the file it was written
 * for, in one step, so a failed write never leaves the original half replaced. TryLoadFile reads a
 * project file as the program writes it (XmlSerializer).
 */
using System;
using System.IO;
using System.Xml.Serialization;
using VHelper;

internal static partial class FileOperations
{
    internal static void Transfer(string sourcePath, string destinationPath, string backupPath, bool ignoreMetadataErrors)
    {
        File.Replace(sourcePath, destinationPath, backupPath, ignoreMetadataErrors);
    }

    /// <summary>
    /// A missing file gives false with no error, so callers can tell "no project yet" from "project
    /// unreadable"; a file that can't be read or parsed gives false with the exception.
    /// </summary>
    internal static bool TryLoadFile(string path, out VHelperFile file, out Exception error)
    {
        file = null;
        error = null;
        if (!File.Exists(path))
        {
            return false;
        }

        try
        {
            using (FileStream stream = File.OpenRead(path))
            {
                file = (VHelperFile)new XmlSerializer(typeof(VHelperFile)).Deserialize(stream);
            }
        }
        catch (Exception ex)
        {
            error = ex;
            file = null;
        }

        return file != null;
    }
}
