/*
 * Backs up the supply files of ring-barrier signal controllers in two plan-then-execute passes
 * that touch only the file system and the live network. BuildSupplyPlan turns each controller's
 * supply file into a de-duplicated list of source/backup pairs plus not-found messages, and
 * CopySupplyFiles takes that ImportBatch to copy the files and build a summary.
 * FindRelocatableSupplies gathers per-controller redirect items for chosen IDs. RelocateSupplies
 * then copies each source once and rewrites those controllers' supply paths. ResolveSupplyPath is
 * the shared step that turns stored path text into an absolute path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VHelper;

/// <summary>
/// Backs up VISSIM supply signal-controller (.sig) files referenced by the
/// current network, then redirects the network to point at the backups.
/// </summary>
internal static partial class SupplyFileService
{
    /// <summary>
    /// A null controller counts as unsupported, and any of the three ring-barrier type values is
    /// accepted; other signal types are left out of the plan.
    /// </summary>
    internal static bool IsRingBarrierController(VISSIMSignalController controller)
    {
        return controller != null &&
            (controller.SignalType == VISSIMSignalControllerType.RBC
            || controller.SignalType == VISSIMSignalControllerType.LEGACYRINGBARRIERCONTROLLER
            || controller.SignalType == VISSIMSignalControllerType.RINGBARRIERCONTROLLER);
    }

    /// <summary>
    /// Returns null for blank input, or for a relative path when no network directory is given;
    /// otherwise it returns an absolute, normalized path. Path.GetFullPath can throw on malformed
    /// paths, so callers wrap this call in try/catch.
    /// </summary>
    internal static string ResolveSupplyPath(string supplyFilePath,
        string networkDirectoryPath)
    {
        string resolvedPath;

        bool isValueMissing = string.IsNullOrWhiteSpace(supplyFilePath);
        if (isValueMissing)
        {
            resolvedPath = null;
            return resolvedPath;
        }

        // The stored text first goes through RbcControllerMapper.ResolveControllerPath, and the
        // rooted/relative test below applies to its result.
        string maskedPath = RbcControllerMapper
            .ResolveControllerPath(supplyFilePath, networkDirectoryPath);

        bool isAbsolutePath = Path.IsPathRooted(maskedPath);
        if (isAbsolutePath)
        {
            resolvedPath = Path.GetFullPath(maskedPath);
        }
        else
        {
            // Example: the relative value sig\a.sig with directory C:\net becomes
            // C:\net\sig\a.sig; GetFullPath also folds any .. segments.
            resolvedPath = string.IsNullOrEmpty(networkDirectoryPath) ? null :
                Path.GetFullPath(Path.Combine(networkDirectoryPath, maskedPath));
        }

        return resolvedPath;
    }

    internal static ImportBatch BuildSupplyPlan(VISSIMNetwork liveNetwork,
        string networkDirectoryPath, string targetName)
    {
        ImportBatch discoveryResult =
            new ImportBatch();
        // The set is case-insensitive, so controllers that reference the same file, even with
        // different case, yield a single copy pair.
        HashSet<string> resolvedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Ordering by ID keeps the not-found messages in a stable order.
        IOrderedEnumerable<VISSIMSignalController> orderedCandidateControllers =
            liveNetwork.SignalControllers.Values
                .Where(IsRingBarrierController)
                .OrderBy(controller => controller.ID);

        foreach (VISSIMSignalController candidateController in orderedCandidateControllers)
        {
            string[] candidateSupplyFilePaths = new[]
            {
                candidateController.SupplyFile1,
                candidateController.SupplyFile2,
            };

            string resolvedSourcePath = null;
            List<string> missingSupplyFilePaths = new List<string>();

            // Null and empty fields are dropped, and a path that appears in both fields is tried
            // only once.
            IEnumerable<string> nonEmptySupplyFilePaths = candidateSupplyFilePaths
                .Where(supplyFilePath => !string.IsNullOrEmpty(supplyFilePath))
                .Distinct(StringComparer.OrdinalIgnoreCase);

            foreach (string supplyFilePath in nonEmptySupplyFilePaths)
            {
                try
                {
                    string candidatePath = ResolveSupplyPath(
                        supplyFilePath, networkDirectoryPath);
                    bool candidateExists = !string.IsNullOrEmpty(candidatePath)
                        && File.Exists(candidatePath);

                    // The first candidate that resolves and exists wins, so SupplyFile2 is tried
                    // only when SupplyFile1 is empty, unresolvable or absent on disk.
                    if (candidateExists)
                    {
                        resolvedSourcePath = candidatePath;
                        break;
                    }
                    missingSupplyFilePaths.Add(supplyFilePath);
                }
                catch (Exception)
                {
                    // A path that makes resolution throw is reported as missing instead of
                    // aborting the whole plan.
                    missingSupplyFilePaths.Add(supplyFilePath);
                }
            }

            bool isSourceMissing = resolvedSourcePath == null;
            if (isSourceMissing)
            {
                // An empty list can only mean both fields were null or empty, because every path
                // that was tried and failed was added to it.
                string missingPathsDesc = missingSupplyFilePaths.Count == 0
                    ? "(both SupplyFile fields empty)"
                    : string.Join(", ", missingSupplyFilePaths);

                discoveryResult.names.Add(
                    string.Format("SC {0}: source file not found ({1})",
                        candidateController.ID, missingPathsDesc));
                continue;
            }

            resolvedPaths.Add(resolvedSourcePath);
        }

        // Each group holds distinct absolute paths that share one file name, for example
        // C:\a\x.sig and C:\b\x.sig; groups with a single path are dropped.
        discoveryResult.groups = resolvedPaths
            .GroupBy(Path.GetFileName, StringComparer.OrdinalIgnoreCase)
            .Where(fileNameGroup => fileNameGroup.Count() > 1)
            .ToList();

        // Holds every full path that belongs to a same-name group, and those paths are excluded
        // from the copy list below.
        HashSet<string> uniqueSupplyNames = new HashSet<string>(discoveryResult.groups
            .SelectMany(g => g), StringComparer.OrdinalIgnoreCase);

        // Each remaining source maps to a target in its own directory, with the file name passed
        // through RbcControllerMapper.ReplaceFileStem using targetName.
        discoveryResult.items = resolvedPaths
            .Where(path => !uniqueSupplyNames.Contains(path))
            .Select(path => new TextPair
            {
                sourcePath = path,
                targetPath = Path.Combine(Path.GetDirectoryName(path),
                    RbcControllerMapper.ReplaceFileStem(Path.GetFileName(path), targetName)),
            })
            .ToList();

        // Counts only pairs whose target differs from the source; a file that already carries the
        // target name maps to itself. With three pairs and one self-mapped, the count is 2.
        discoveryResult.batchId = discoveryResult.items
            .Count(copyPair => !string.Equals(copyPair.sourcePath, copyPair.targetPath, StringComparison.OrdinalIgnoreCase));

        return discoveryResult;
    }

    /// <summary>
    /// Copies each pair from a BuildSupplyPlan result and returns a multi-line summary in Name.
    /// IsSet is true when a source was missing, a same-name group was set aside or a copy failed.
    /// Already-backed-up files and no-overwrite skips do not set it.
    /// </summary>
    internal static RouteOption CopySupplyFiles(
        ImportBatch discoveryResult, bool isOverwrite)
    {
        int copiedCount = 0;
        int alreadyInBackupCount = 0;
        int skippedNoOverwriteCount = 0;
        List<string> failedCopies = new List<string>();

        foreach (TextPair copyPair in discoveryResult.items)
        {
            try
            {
                // Comparing full paths catches sources that already sit at their backup name;
                // these are counted and never copied onto themselves.
                bool isSourceEqualsTarget = string.Equals(Path.GetFullPath(copyPair.sourcePath),
                    Path.GetFullPath(copyPair.targetPath), StringComparison.OrdinalIgnoreCase);

                if (isSourceEqualsTarget)
                {
                    alreadyInBackupCount++;
                    continue;
                }

                // When overwrite is off, an existing target is left untouched, and checking first
                // turns what File.Copy would throw into a counted skip.
                bool isTargetPresentAndNoOverwrite = File.Exists(copyPair.targetPath) && !isOverwrite;
                if (isTargetPresentAndNoOverwrite)
                {
                    skippedNoOverwriteCount++;
                    continue;
                }

                File.Copy(copyPair.sourcePath, copyPair.targetPath, isOverwrite);
                copiedCount++;
            }
            catch (Exception copyException)
            {
                // A failing copy does not stop the loop; the error is kept as the file name plus
                // the exception message.
                failedCopies.Add(
                    Path.GetFileName(copyPair.sourcePath) + ": " + copyException.Message);
            }
        }

        List<string> skippedSources = discoveryResult.names;
        List<IGrouping<string, string>> duplicateNameGroups = discoveryResult.groups;

        System.Text.StringBuilder messageBuilder = new System.Text.StringBuilder();
        messageBuilder.AppendFormat("Backed up {0} .sig {1}.",
            copiedCount, copiedCount == 1 ? "file" : "files");

        bool hasAlreadyInBackupCount = alreadyInBackupCount > 0;
        if (hasAlreadyInBackupCount)
        {
            messageBuilder.AppendFormat("\n{0} already in backup folder.", alreadyInBackupCount);
        }

        bool hasSkippedCount = skippedNoOverwriteCount > 0;
        if (hasSkippedCount)
        {
            messageBuilder.AppendFormat("\n{0} already present (no overwrite).", skippedNoOverwriteCount);
        }

        bool hasSkippedSources = skippedSources.Count > 0;
        if (hasSkippedSources)
        {
            messageBuilder.AppendFormat("\n{0} skipped (source file not found).", skippedSources.Count);
        }

        bool hasDuplicateNames = duplicateNameGroups.Count > 0;
        if (hasDuplicateNames)
        {
            // The format text comes from RuntimeGuard.Lookup and takes the number of same-name
            // groups as its argument.
            messageBuilder.AppendFormat(RuntimeGuard.Lookup(1924357526), duplicateNameGroups.Count);
        }

        bool hasFailedCopies = failedCopies.Count > 0;
        if (hasFailedCopies)
        {
            messageBuilder.AppendFormat("\n{0} failed.", failedCopies.Count);
        }

        // At most ten detail lines are listed, in this order: not-found messages, then the first
        // full path of each same-name group, then copy errors.
        IEnumerable<string> summaryEntries = skippedSources
            .Concat(duplicateNameGroups.Select(g => g.First()))
            .Concat(failedCopies)
            .Take(10);

        bool hasSummaryEntries = summaryEntries.Any();
        if (hasSummaryEntries)
        {
            messageBuilder.Append("\n\n").Append(string.Join("\n", summaryEntries));
        }

        return new RouteOption
        {
            Name = messageBuilder.ToString(),
            IsSet = hasSkippedSources || hasDuplicateNames || hasFailedCopies,
        };
    }

    /// <summary>
    /// For each distinct requested ID that names a ring-barrier controller with an existing supply
    /// file, records the controller, its stored path text (Title), the resolved source (Category)
    /// and the backup target (Identifier). Label carries versionKey for RelocateSupplies. Unknown
    /// IDs and other signal types are skipped silently.
    /// </summary>
    internal static TurnRecord FindRelocatableSupplies(VISSIMNetwork liveNetwork,
        string networkDirectoryPath, IEnumerable<long> signalControllerIds,
        string versionKey)
    {
        TurnRecord redirectResult =
            new TurnRecord { Label = versionKey };
        VISSIMSignalController targetController;

        IEnumerable<long> distinctIds = signalControllerIds.Distinct();
        foreach (long scId in distinctIds)
        {
            bool isNotFound = !liveNetwork.SignalControllers.TryGetValue(scId, out targetController);
            if (isNotFound) { continue; }

            // Uses the same three type values as IsRingBarrierController; no null test is needed
            // because TryGetValue succeeded.
            bool isNotRbc = targetController.SignalType != VISSIMSignalControllerType.RINGBARRIERCONTROLLER                     && targetController.SignalType != VISSIMSignalControllerType.LEGACYRINGBARRIERCONTROLLER                     && targetController.SignalType != VISSIMSignalControllerType.RBC;
            if (isNotRbc) { continue; }

            // Unlike BuildSupplyPlan, this uses SupplyFile2 only when SupplyFile1 is null or
            // empty, not when SupplyFile1 points to a missing file.
            string originalPathText = targetController.SupplyFile1;
            bool useSecondPath = string.IsNullOrEmpty(originalPathText);
            if (useSecondPath) { originalPathText = targetController.SupplyFile2; }

            string resolvedPath;
            try
            {
                resolvedPath = ResolveSupplyPath(originalPathText,
                    networkDirectoryPath);
            }
            catch (Exception)
            {
                continue;
            }

            // A null result from ResolveSupplyPath also ends up here, because File.Exists returns
            // false for null.
            bool isFileMissing = !File.Exists(resolvedPath);
            if (isFileMissing) { continue; }

            string backupPathAbsolute = Path.Combine(Path.GetDirectoryName(resolvedPath),
                RbcControllerMapper.ReplaceFileStem(Path.GetFileName(resolvedPath), versionKey));

            // A controller that already points at its backup name needs neither a copy nor a
            // redirect.
            bool alreadyBackupPath = string.Equals(
                Path.GetFullPath(backupPathAbsolute),
                Path.GetFullPath(resolvedPath),
                StringComparison.OrdinalIgnoreCase);
            if (alreadyBackupPath) { continue; }

            redirectResult.Items.Add(new SignalControlInfo
            {
                SignalController = targetController,
                Title = originalPathText,
                Category = resolvedPath,
                Identifier = backupPathAbsolute,
            });
        }
        // Count is the number of distinct backup targets that already exist on disk, which are the
        // files an overwrite choice would affect.
        redirectResult.Count = redirectResult.Items
            .Select(item => item.Identifier)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Count(File.Exists);

        return redirectResult;
    }

    /// <summary>
    /// Applies the items from FindRelocatableSupplies and copies each distinct source at most once.
    /// A controller is redirected only after its source was copied during this call. IsSet reports
    /// copy failures, and Index holds the number of redirected controllers.
    /// </summary>
    internal static RouteOption RelocateSupplies(VISSIMNetwork liveNetwork,
        TurnRecord redirectResult, bool isOverwrite)
    {
        int redirectedCount = 0;
        int skippedNoOverwriteCount = 0;
        List<string> failedCopies = new List<string>();
        HashSet<string> copiedSourcePaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        HashSet<string> failedSourcePaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (SignalControlInfo redirectItem in redirectResult.Items)
        {
            // Once a source fails to copy, later controllers that share it are skipped without a
            // retry, so none of them is redirected.
            bool hasFailedBefore = failedSourcePaths.Contains(redirectItem.Category);
            if (hasFailedBefore) { continue; }

            bool isNotCopiedYet = !copiedSourcePaths.Contains(redirectItem.Category);
            if (isNotCopiedYet)
            {
                // When the backup exists and overwrite is off, the controller keeps its old path.
                // The source is not marked as copied, so each controller sharing it adds one to
                // the skip count.
                bool isTargetPresentAndNoOverwrite = File.Exists(redirectItem.Identifier) && !isOverwrite;
                if (isTargetPresentAndNoOverwrite)
                {
                    skippedNoOverwriteCount++;
                    continue;
                }

                try
                {
                    File.Copy(redirectItem.Category, redirectItem.Identifier, isOverwrite);
                    copiedSourcePaths.Add(redirectItem.Category);
                }
                catch (Exception copyException)
                {
                    failedSourcePaths.Add(redirectItem.Category);
                    failedCopies.Add(
                        Path.GetFileName(redirectItem.Category) + ": " + copyException.Message);
                    continue;
                }
            }

            // The new value is built from the stored text (Title), not the resolved path, through
            // ReplaceFileStem with Label. Clearing SupplyFile2 leaves the backup as the only
            // reference.
            redirectItem.SignalController.SupplyFile1 =
                RbcControllerMapper.ReplaceFileStem(redirectItem.Title, redirectResult.Label);
            redirectItem.SignalController.SupplyFile2 = string.Empty;
            MarkControllerChanged(liveNetwork, redirectItem);
            redirectedCount++;
        }

        System.Text.StringBuilder messageBuilder = new System.Text.StringBuilder();
        // The format strings and singular/plural words come from RuntimeGuard.Lookup, and each
        // choice depends on whether redirectedCount equals 1.
        messageBuilder.AppendFormat(RuntimeGuard.Lookup(1924357572), redirectedCount,
            redirectedCount == 1 ? RuntimeGuard.Lookup(1924288064) : RuntimeGuard.Lookup(1924288435),
            redirectedCount == 1 ? RuntimeGuard.Lookup(1924357393) : RuntimeGuard.Lookup(1924357423));

        bool hasSkippedCount = skippedNoOverwriteCount > 0;
        if (hasSkippedCount)
        {
            messageBuilder.AppendFormat(RuntimeGuard.Lookup(1924357402), skippedNoOverwriteCount,
                skippedNoOverwriteCount == 1 ? RuntimeGuard.Lookup(1924311940) : RuntimeGuard.Lookup(1924311952),
                skippedNoOverwriteCount == 1 ? "file" : "files");
        }

        bool hasFailedCopies = failedCopies.Count > 0;
        if (hasFailedCopies)
        {
            // Lists at most the first ten copy errors, one per line.
            messageBuilder.AppendFormat(RuntimeGuard.Lookup(1924357445), failedCopies.Count,
                string.Join("\n", failedCopies.Take(10)));
        }

        return new RouteOption
        {
            Name = messageBuilder.ToString(),
            IsSet = hasFailedCopies,
            Index = redirectedCount,
        };
    }

    /// <summary>
    /// Marks a redirected controller as changed in the network's edit tracker; the body stands in
    /// SupplyFileService.EditTracker.cs, out of the build, until the tracker's MarkChanged is known.
    /// </summary>
    static partial void MarkControllerChanged(VISSIMNetwork liveNetwork, SignalControlInfo redirectItem);
}
