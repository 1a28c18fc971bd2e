/*
 * The main window's access to the database kept beside a network file (NetworkDatabase): copying
 * it from a shared project file, clearing it when the network is reset, and storing the imported
 * data kinds the save dialog selects. Failures reach the caller as HelperException, which the main
 * window reports.
 */
using System;
using System.IO;
using VHelper;

internal static partial class NetworkStore
{
    /// <summary>
    /// Copies the database of the network a shared project file belongs to (the file's path with
    /// its last suffix, such as ".vhe", removed) over the current network's database. Nothing is
    /// copied when that network has no database.
    /// </summary>
    internal static void CopyDatabaseStrippingSuffix(string projectFilePath, string currentFilePath)
    {
        string sourceNetwork = Path.Combine(Path.GetDirectoryName(projectFilePath) ?? string.Empty, Path.GetFileNameWithoutExtension(projectFilePath));
        try
        {
            NetworkDatabase.CopyDatabase(sourceNetwork, currentFilePath, true);
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
        {
            throw new HelperException("The project database could not be copied: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Deletes the database stored beside the network, so nothing stored for the network before
    /// the reset is loaded again; a network without a database is left as it is.
    /// </summary>
    internal static void ResetDatabase(string filePath)
    {
        string path = NetworkDatabase.ResolveDatabasePath(filePath);
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    /// <summary>
    /// Stores the selected count kinds (link counts with their 15-minute distributions, turning
    /// counts, the StreetLight OD snapshot) in the network's database. Corridor ODME results and
    /// crossing evidence have no table in the database, so asking for them is refused.
    /// </summary>
    internal static void SaveNetworkData(string filePath, VISSIMNetwork network, VHelperFile data, SavedDataKinds kinds)
    {
        if ((kinds & (SavedDataKinds.ODMEResults | SavedDataKinds.CrossingEvidence)) != 0)
        {
            throw new HelperException("Corridor ODME results and crossing evidence can't be stored in the project database.", null);
        }

        try
        {
            NetworkDatabase.SaveImportedCounts(filePath, network, data?.StreetLightODData,
                (kinds & SavedDataKinds.StreetLightOD) != 0,
                (kinds & SavedDataKinds.LinkCounts) != 0,
                (kinds & SavedDataKinds.FifteenMinuteDistributions) != 0,
                (kinds & SavedDataKinds.TurningCounts) != 0);
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is System.Data.SQLite.SQLiteException)
        {
            throw new HelperException("The project data could not be written: " + ex.Message, ex);
        }
    }
}
