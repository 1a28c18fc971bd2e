/*
 * Writes an edited network back into its network file: the edits are patched into the source file
 * by NetworkXmlWriter (which keeps the file's layout) and written to the target, which may be the
 * same file. A backup of an overwritten target is kept when a backup path is given, and a target
 * version converts the written file. Once written, the network's pending edits count as saved.
 */
using System;
using System.IO;
using VHelper;

internal static partial class LinkEvalIterators
{
    internal static void SaveNetwork(VISSIMNetwork network, string sourcePath, string targetPath, VissimXmlUpgrader.VersionEntry version, string backupPath, bool markSaved)
    {
        if (backupPath != null && File.Exists(targetPath))
        {
            File.Copy(targetPath, backupPath, true);
        }

        // With nothing to patch the file is carried over unchanged, so a Save As still writes the
        // target.
        if (!NetworkXmlWriter.PatchNetworkFile(network, sourcePath, targetPath) && !string.Equals(Path.GetFullPath(sourcePath), Path.GetFullPath(targetPath), StringComparison.OrdinalIgnoreCase))
        {
            File.Copy(sourcePath, targetPath, true);
        }

        if (version != null)
        {
            VissimXmlUpgrader.UpgradeFile(targetPath, version);
        }

        if (markSaved)
        {
            RefreshSavedNetwork(network, targetPath);
        }
    }

    /// <summary>
    /// The network now matches the file at path, so its pending edits are applied and cleared.
    /// </summary>
    internal static void RefreshSavedNetwork(VISSIMNetwork network, string path)
    {
        network.ApplyPendingEdits();
    }
}
