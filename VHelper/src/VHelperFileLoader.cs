/*
 * Loads a simulation network file together with its companion project file, which sits next to it
 * under a suffixed path and has a backup copy. LoadProject checks that the network file exists and
 * parses it. It then loads the project file, from the backup if the main file can't be read or
 * from scratch if neither can. After that it applies the network to the project, stamps versions,
 * loads stored packages, and returns everything in NetworkImportSettings. Only a missing or
 * unparsable network file throws. Other problems become OptionEntry messages, and loading carries
 * on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VHelper;

internal static partial class VHelperFileLoader
{
    internal static NetworkImportSettings LoadProject(string inpxFilePath, Action<string> log, List<OptionEntry> messages) {
        if (!File.Exists(inpxFilePath)) {
            throw new FileNotFoundException(RuntimeGuard.GetString(1924544465), inpxFilePath);
        }
        // A null log becomes IgnoreLogMessage for the parser, while the later log call uses ?. and
        // simply skips.
        VHelper.VISSIMNetwork network = ParseNetworkFile(inpxFilePath, log ?? new Action<string>(IgnoreLogMessage), null);
        if (network == null) {
            throw new InvalidDataException(RuntimeGuard.GetString(1924360457) + Path.GetFileName(inpxFilePath) + RuntimeGuard.GetString(1924545334));
        }
        log?.Invoke(RuntimeGuard.GetString(1924486814));

        bool vhelperFileFound;
        VHelper.VHelperFile vhelperFile = LoadVHelperFile(inpxFilePath, messages, out vhelperFileFound);
        ApplyNetworkToFile(inpxFilePath, network, vhelperFile, ParameterTable.FromDefaultSettings(), messages);
        StampFileVersions(vhelperFile, network);
        LoadSupplementalData(inpxFilePath, network, messages);
        // overwrite is true only when the main or backup project file was actually read, not when
        // a new empty one was created.
        return new NetworkImportSettings() { network = network, vhelperFile = vhelperFile, fileName = inpxFilePath, overwrite = vhelperFileFound };
    }

    /// <summary>
    /// Stands in for a missing log callback, so the parser can always call one.
    /// </summary>
    private static void IgnoreLogMessage(string message) {
    }

    internal static VHelper.VISSIMNetwork ParseNetworkFile(string inpxFilePath, Action<string> log, IAnalysisCommand command) {
        return NetworkLoader.LoadNetwork(inpxFilePath, log);
    }

    /// <summary>
    /// Time periods come from the project file and defaults are applied before the stored network
    /// data is loaded, and the project settings are read back last. The result of
    /// SaveNetworkWithRollback is not used here, since a failure has already cleared the state.
    /// </summary>
    internal static void ApplyNetworkToFile(string inpxFilePath, VHelper.VISSIMNetwork network, VHelper.VHelperFile vhelperFile, ParameterTable parameters, List<OptionEntry> messages) {
        network.PopulateAvailableTimePeriods(vhelperFile);
        network.ApplyNetworkDefaults(parameters);
        SaveNetworkWithRollback(inpxFilePath, network, vhelperFile, messages);
        network.ReadFromVHelperFile(vhelperFile);
    }

    internal static void StampFileVersions(VHelper.VHelperFile vhelperFile, VHelper.VISSIMNetwork network) {
        vhelperFile.VISSIMVersion = network.VissimVersion + RuntimeGuard.GetString(1924544902) + network.NetworkVersion.ToString();
        vhelperFile.VHelperVersion = RuntimeGuard.GetString(1924360528) + AppInfo2.assemblyVersion.ToString(3);
    }

    /// <summary>
    /// Runs the same steps as ApplyNetworkToFile without loading the stored network data.
    /// </summary>
    internal static void PrepareNetwork(VHelper.VISSIMNetwork network, VHelper.VHelperFile vhelperFile, ParameterTable parameters) {
        network.PopulateAvailableTimePeriods(vhelperFile);
        network.ApplyNetworkDefaults(parameters);
        network.ReadFromVHelperFile(vhelperFile);
    }

    internal static VHelper.VHelperFile LoadVHelperFile(string inpxFilePath, List<OptionEntry> messages) {
        bool vhelperFileFound;
        return LoadVHelperFile(inpxFilePath, messages, out vhelperFileFound);
    }

    private static VHelper.VHelperFile LoadVHelperFile(string inpxFilePath, List<OptionEntry> messages, out bool vhelperFileFound) {
        string vhelperFilePath = inpxFilePath + RuntimeGuard.GetString(1924531213);
        Exception readError = null;
        Exception backupError = null;
        // The backup is tried only when reading the main file yields null. Both errors are kept so
        // that the message can report the one belonging to the file that exists.
        VHelper.VHelperFile vhelperFile = TryReadVHelperFile(vhelperFilePath, messages, out readError) ?? TryReadBackupFile(vhelperFilePath, messages, out backupError);
        vhelperFileFound = vhelperFile != null;
        if (vhelperFile == null) {
            vhelperFile = new VHelper.VHelperFile();
            string backupFilePath = vhelperFilePath + RuntimeGuard.GetString(1924531272);
            // The main path wins when both files exist. For example, if the main file is missing
            // and the backup exists but can't be read, the message names the backup and uses
            // backupError. When neither file exists, a new empty project is returned without a
            // message.
            string unreadableFilePath = File.Exists(vhelperFilePath) ? vhelperFilePath : File.Exists(backupFilePath) ? backupFilePath : null;
            if (unreadableFilePath != null) {
                vhelperFile.UnreadableVHelperFilePath = unreadableFilePath;
                messages.Add(new OptionEntry(FormatUnreadableFileMessage(unreadableFilePath, unreadableFilePath == vhelperFilePath ? readError : backupError), true));
            }
        }
        return vhelperFile;
    }

    private static string FormatUnreadableFileMessage(string filePath, Exception error) {
        // Uses a fixed text when there is no exception, and joins the outer and inner messages
        // when an inner exception exists. Trailing periods are trimmed before the closing text is
        // appended.
        string reason = error == null
            ? RuntimeGuard.GetString(1924360513)
            : error.InnerException != null ? error.Message + RuntimeGuard.GetString(1924540373) + error.InnerException.Message : error.Message;
        return RuntimeGuard.GetString(1924360849) + Path.GetFileName(filePath) + RuntimeGuard.GetString(1924360945) + reason.TrimEnd(new char[] { '.' }) + RuntimeGuard.GetString(1924545334)
            + Environment.NewLine + Environment.NewLine + RuntimeGuard.GetString(1924360938);
    }

    /// <summary>
    /// Returns true only when LoadNetworkData succeeds. A false result or a HelperException clears
    /// the network state, while other exception types propagate to the caller.
    /// </summary>
    internal static bool SaveNetworkWithRollback(string inpxFilePath, VHelper.VISSIMNetwork network, VHelper.VHelperFile vhelperFile, List<OptionEntry> messages) {
        try {
            bool succeeded = NetworkDatabase.LoadNetworkData(inpxFilePath, network, vhelperFile);
            if (!succeeded) {
                NetworkDatabase.ClearNetworkResults(network, vhelperFile);
            }
            return succeeded;
        } catch (HelperException ex) {
            NetworkDatabase.ClearNetworkResults(network, vhelperFile);
            AppUtilities.Log.Error(ex, RuntimeGuard.GetString(1924361116) + inpxFilePath);
            messages.Add(new OptionEntry(ex.Message, true));
            return false;
        }
    }

    internal static void LoadSupplementalData(string inpxFilePath, VHelper.VISSIMNetwork network, List<OptionEntry> messages) {
        // The defaults are set before the try, so a failure in LoadProjectRecords leaves an empty list
        // and a null interface. A failure in LoadFromSources keeps the packages already assigned.
        network.StoredPackages = new List<CompressedPackage>();
        network.TargetInterface = null;
        try {
            List<CompressedPackage> packages = NetworkDatabase.LoadProjectRecords(inpxFilePath);
            network.StoredPackages = packages;
            network.TargetInterface = OsmFileSource.LoadFromSources(network, packages, false);
        } catch (Exception ex) {
            AppUtilities.Log.Error(ex, RuntimeGuard.GetString(1924361199) + inpxFilePath);
            messages.Add(new OptionEntry(RuntimeGuard.GetString(1924361023) + ex.Message, true));
        }
    }

    private static VHelper.VHelperFile TryReadVHelperFile(string vhelperFilePath, List<OptionEntry> messages, out Exception error) {
        VHelper.VHelperFile vhelperFile;
        // A failure is logged only when an exception was returned, and the caller then gets null.
        if (!FileOperations.TryLoadFile(vhelperFilePath, out vhelperFile, out error)) {
            if (error != null) {
                DiagnosticLog.Error(error, RuntimeGuard.GetString(1924361395) + vhelperFilePath);
            }
            return null;
        }
        vhelperFile.ValidateAndInitializeAfterLoad();
        // A file in a newer format is still returned, read-only, with a warning message added.
        if (vhelperFile.IsReadOnlyBecauseVHelperFileFormatIsNewer) {
            messages.Add(new OptionEntry(RuntimeGuard.GetString(1924361375), true));
        }
        return vhelperFile;
    }

    private static VHelper.VHelperFile TryReadBackupFile(string vhelperFilePath, List<OptionEntry> messages, out Exception error) {
        error = null;
        // A blank path returns null with a null error, before any file access.
        if (string.IsNullOrWhiteSpace(vhelperFilePath)) {
            return null;
        }
        string backupFilePath = vhelperFilePath + RuntimeGuard.GetString(1924531272);
        if (!File.Exists(backupFilePath)) {
            return null;
        }
        VHelper.VHelperFile vhelperFile;
        if (!FileOperations.TryLoadFile(backupFilePath, out vhelperFile, out error)) {
            if (error != null) {
                DiagnosticLog.Error(error, RuntimeGuard.GetString(1924361226) + backupFilePath);
            }
            return null;
        }
        vhelperFile.ValidateAndInitializeAfterLoad();
        // Reading from the backup always adds a message, flagged true for a newer format and false
        // otherwise.
        if (vhelperFile.IsReadOnlyBecauseVHelperFileFormatIsNewer) {
            messages.Add(new OptionEntry(RuntimeGuard.GetString(1924361311), true));
        } else {
            messages.Add(new OptionEntry(RuntimeGuard.GetString(1924361513), false));
        }
        return vhelperFile;
    }
}
