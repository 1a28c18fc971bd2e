/*
 * Saves network and companion project files, retries clipboard writes, and queues edits for later
 * application to a network, alongside several plain data holders. A Save As writes the network
 * through LinkEvalIterators, copies the companion XML and database from the old location, then
 * refreshes. Project saves check the target path and the project's version before copying behavior
 * capacities and writing. NetworkActionQueue records closures in order and touches no network
 * until Apply runs them.
 */
using System;
using System.Xml.Serialization;
using System.Windows;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Timers;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Xml.Xsl;
using System.Runtime.InteropServices;
using System.Threading;
using VHelper;

internal static partial class ProjectSaver
{
    internal static void SaveNetworkFile(VISSIMNetwork network, string path)
    {
        // Saves in place: the same path is given as source and destination, with no version, plus
        // a second path formed by appending a suffix to it.
        LinkEvalIterators.SaveNetwork(network, path, path, null, path + RuntimeGuard.Lookup(1924531272), true);
    }

    internal static void SaveNetworkAs(VISSIMNetwork network, string oldpath, string newpath, VissimXmlUpgrader.VersionEntry version, bool copyDatabase)
    {
        // The network is written to the new path before its companion files are copied from the
        // old one, and the refresh runs only after both copies.
        LinkEvalIterators.SaveNetwork(network, oldpath, newpath, version, null, false);
        SaveNetworkWithBackup(network, oldpath, newpath, copyDatabase);
        LinkEvalIterators.RefreshSavedNetwork(network, newpath);
    }

    internal static LoadResult SaveVHelperProject(VHelperFile vhelperFile, VISSIMNetwork network, string path, Action beforeSave)
    {
        // Refuses a target whose project path equals the file's UnreadableVHelperFilePath, before
        // any validation runs.
        if (NetworkSession.IsSamePath(vhelperFile.UnreadableVHelperFilePath, path + RuntimeGuard.Lookup(1924531213)))
        {
            return LoadResult.SameFile;
        }

        vhelperFile.ValidateAndInitializeAfterLoad();
        if (!vhelperFile.CanSaveWithThisVHelperVersion)
        {
            return LoadResult.UnsupportedVersion;
        }

        // beforeSave runs only after both checks pass and before capacities are read from the
        // network. A null network skips the capacity copy.
        beforeSave?.Invoke();
        if (network != null)
        {
            UpdateBehaviorCapacities(vhelperFile, network);
        }
        WriteProjectFile(vhelperFile, path);
        return LoadResult.Success;
    }

    internal static void UpdateBehaviorCapacities(VHelperFile vhelperFile, VISSIMNetwork network)
    {
        foreach (KeyValuePair<int, VISSIMDrivingBehavior> behavior in network.DrivingBehaviorTypes)
        {
            // Behaviors whose car-following model matches the looked-up name, ignoring case under
            // the current culture, are skipped and keep any earlier BehaviorCap entry. All others
            // overwrite their entry by key.
            if (!string.Equals(behavior.Value.carFollowModType, RuntimeGuard.Lookup(1924560324), StringComparison.CurrentCultureIgnoreCase))
            {
                vhelperFile.BehaviorCap[behavior.Key] = behavior.Value.Capacity;
            }
        }
    }

    internal static void SaveNetworkWithBackup(VISSIMNetwork network, string oldpath, string newpath, bool copyDatabase)
    {
        // The XML copy runs before the database copy; copyDatabase is passed through unchanged.
        CopyNetworkXml(network, oldpath, newpath);
        NetworkDatabase.CopyDatabase(oldpath, newpath, copyDatabase);
    }

    internal static void CopyNetworkXml(VISSIMNetwork network, string oldpath, string newpath)
    {
        // Only the new XML format has a companion file. Both paths get the same extension, a
        // missing old file is skipped, and an existing target is overwritten.
        if (network.IsNewXMLFormat)
        {
            string oldfile = Path.ChangeExtension(oldpath, RuntimeGuard.Lookup(1924531268));
            string newfile = Path.ChangeExtension(newpath, RuntimeGuard.Lookup(1924531268));
            if (File.Exists(oldfile))
            {
                File.Copy(oldfile, newfile, true);
            }
        }
    }

    internal static void SaveProjectFiles(NetworkImportSettings settings, string oldpath, string newpath, List<OptionEntry> messages)
    {
        VHelperFile vhelperFile = settings.vhelperFile;
        string oldfile = oldpath + RuntimeGuard.Lookup(1924531213);
        // There are three outcomes. Without overwrite or a loaded project, the old project file is
        // copied if present. A project this version cannot save is copied the same way with a
        // different message. Otherwise RebaseProjectPaths runs with both paths before capacities
        // are copied and the file is written. messages must be non-null.
        if (!settings.overwrite || vhelperFile == null)
        {
            if (CopyIfExists(oldfile, newpath + RuntimeGuard.Lookup(1924531213)))
            {
                messages.Add(new OptionEntry(Path.GetFileName(oldfile) + RuntimeGuard.Lookup(1924361909), true));
            }
        }
        else
        {
            vhelperFile.ValidateAndInitializeAfterLoad();
            if (!vhelperFile.CanSaveWithThisVHelperVersion)
            {
                if (CopyIfExists(oldfile, newpath + RuntimeGuard.Lookup(1924531213)))
                {
                    messages.Add(new OptionEntry(Path.GetFileName(oldfile) + RuntimeGuard.Lookup(1924361766), true));
                }
            }
            else
            {
                vhelperFile.RebaseProjectPaths(oldpath, newpath);
                UpdateBehaviorCapacities(vhelperFile, settings.network);
                WriteProjectFile(vhelperFile, newpath);
            }
        }
    }

    /// <summary>
    /// Writes the project next to the network (network path plus the project suffix); a project
    /// file already there is kept as the backup that loading falls back to.
    /// </summary>
    private static void WriteProjectFile(VHelperFile vhelperFile, string path)
    {
        string projectPath = path + RuntimeGuard.Lookup(1924531213);
        if (File.Exists(projectPath))
        {
            File.Copy(projectPath, projectPath + RuntimeGuard.Lookup(1924531272), true);
        }
        XmlSerializer serializer = new XmlSerializer(typeof(VHelperFile));
        using (StreamWriter writer = new StreamWriter(projectPath))
        {
            serializer.Serialize(writer, vhelperFile);
        }
    }

    private static bool CopyIfExists(string source, string target)
    {
        // Returns false without copying when the source is missing; an existing target is
        // overwritten.
        if (!File.Exists(source))
        {
            return false;
        }
        File.Copy(source, target, true);
        return true;
    }
}

public sealed class NameCodeMap
{
    private long _version;

    public long Version
    {
        get { return _version; }
        set { _version = value; }
    }

    private Dictionary<string, int> _codes;

    public Dictionary<string, int> Codes
    {
        get { return _codes; }
        private set { _codes = value; }
    }

    /// <summary>
    /// Both dictionaries compare keys with OrdinalIgnoreCase, so ABC and abc are one key. Codes can
    /// be replaced only inside this class, which does so once in the constructor.
    /// </summary>
    private readonly Dictionary<string, int> _ignoreCaseCodes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

    public NameCodeMap()
    {
        Codes = new Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);
    }

    public Dictionary<string, int> IgnoreCaseCodes
    {
        get { return _ignoreCaseCodes; }
    }
}
public static class ClipboardHelper
{
    // Setting the clipboard sometimes transiently fails, depending on what other
    // processes are concurrently interacting with the clipboard (opening the
    // clipboard causes locking conflicts).
    // This function tries up to 5 times, with a 50-ms pause after each failed attempt.
    public static bool TrySetClipboardText(string text)
    {
        // Null becomes empty, so both SetDataObject and the later comparison get a real string.
        text = text ?? string.Empty;

        for (int numTries = 0; numTries < 5; numTries++)
        {
            try
            {
                // copy is false, so the data is not kept on the clipboard after the application
                // exits. Only ExternalException is caught; any other exception leaves the method
                // at once.
                Clipboard.SetDataObject(text, false);
                return true;
            }
            catch (ExternalException) // CLIPBRD_E_CANT_OPEN
            {
                // The failure is ignored if the clipboard already holds the text.
                if (CLIPBEmptyOrEmptish(text))
                    return true;
                Thread.Sleep(50); // Pause for 50 ms.
                                  // Retry...
            }
        }

        return false;
    }

    private static bool CLIPBEmptyOrEmptish(string textThatShouldHaveBeenSet)
    {
        try
        {
            // True only when the clipboard already holds exactly this text. A failure to read it
            // counts as false, so the retry loop keeps going.
            return Clipboard.ContainsText() && Clipboard.GetText() == textThatShouldHaveBeenSet;
        }
        catch (ExternalException) // CLIPBRD_E_CANT_OPEN
        {
            return false;
        }
    }
}

internal sealed class CalibrationSettings
{
    private double _firstfactor;
    private double _secondfactor;
    private double _thirdfactor;
    private double _fourthfactor;

    /// <summary>
    /// Both dictionaries start empty and the four factors start at 0. The setters accept
    /// replacements, null included.
    /// </summary>
    private Dictionary<long, double> _primaryvalues = new Dictionary<long, double>();
    private Dictionary<long, double> _secondaryvalues = new Dictionary<long, double>();

    public double FirstFactor
    {
        get { return _firstfactor; }
        set { _firstfactor = value; }
    }
    public double SecondFactor
    {
        get { return _secondfactor; }
        set { _secondfactor = value; }
    }

    public double ThirdFactor
    {
        get { return _thirdfactor; }
        set { _thirdfactor = value; }
    }
    public double FourthFactor
    {
        get { return _fourthfactor; }
        set { _fourthfactor = value; }
    }

    public Dictionary<long, double> PrimaryValues
    {
        get { return _primaryvalues; }
        set { _primaryvalues = value; }
    }
    public Dictionary<long, double> SecondaryValues
    {
        get { return _secondaryvalues; }
        set { _secondaryvalues = value; }
    }

}




internal static class PairGrouping
{
    /// <summary>
    /// Keys compare with OrdinalIgnoreCase, so lookups ignore case.
    /// </summary>
    private static readonly Dictionary<string, List<KeyValuePair<string, string>>>
       _parameterDescriptions = new Dictionary<string, List<KeyValuePair<string, string>>>(StringComparer.OrdinalIgnoreCase);

}
public sealed class TrackPoint
{
    private DateTime _timestamp;

    public DateTime Timestamp
    {
        get { return _timestamp; }
        set { _timestamp = value; }
    }

    private double _positionx;

    public double PositionX
    {
        get { return _positionx; }
        set { _positionx = value; }
    }

    private double _positiony;

    public double PositionY
    {
        get { return _positiony; }
        set { _positiony = value; }
    }

    /// <summary>
    /// Position defaults to 0 when unset. Elevation, speed, acceleration and heading are nullable,
    /// so a missing value stays distinct from zero.
    /// </summary>
    private double? _elevation;

    public double? Elevation
    {
        get { return _elevation; }
        set { _elevation = value; }
    }

    private double? _speed;

    public double? Speed
    {
        get { return _speed; }
        set { _speed = value; }
    }

    private double? _acceleration;

    public double? Acceleration
    {
        get { return _acceleration; }
        set { _acceleration = value; }
    }

    private double? _heading;

    public double? Heading
    {
        get { return _heading; }
        set { _heading = value; }
    }
}

/// <summary>
/// Each method appends a closure and returns the same queue for chaining. The two sets only record
/// what was queued, so that ContainsVehicleType and ContainsObject can answer. A repeated vehicle
/// type or object is stored once in its set, but its action is queued again each time. Apply hands
/// each queued change to the network's edit tracker.
/// </summary>
internal sealed class NetworkActionQueue
{
    private readonly List<Action<VISSIMNetwork>> _additionalWorkList = new List<Action<VISSIMNetwork>>();

    private readonly HashSet<RuleBase> _vehicleTypes = new HashSet<RuleBase>();
    private readonly HashSet<NetworkFeature> _objects = new HashSet<NetworkFeature>();

    public bool ContainsVehicleType(RuleBase vehicleType)
    {
        return _vehicleTypes.Contains(vehicleType);
    }

    public bool ContainsObject(NetworkFeature networkObject)
    {
        return _objects.Contains(networkObject);
    }

    public NetworkActionQueue AddVehicleTypeFilter(RuleBase vehicleType, IEnumerable<long> ids)
    {
        _vehicleTypes.Add(vehicleType);
        // vehicleType and ids are captured, not read now, so changes made to the ids collection
        // before Apply are seen.
        return AddAction(network => network.GetEditTracker().AddNodeIds(vehicleType, ids));
    }

    public NetworkActionQueue SelectIds(IEnumerable<long> ids)
    {
        return AddAction(network => network.GetEditTracker().AddRoadIds(ids));
    }

    public NetworkActionQueue ExcludeIds(IEnumerable<long> excludedIds)
    {
        return AddAction(network => network.GetEditTracker().RemoveIds(excludedIds));
    }

    public NetworkActionQueue IncludeIds(IEnumerable<long> includedIds)
    {
        return AddAction(network => network.GetEditTracker().InvalidateIds(includedIds));
    }

    public NetworkActionQueue SelectIds(IEnumerable<LinkModel> items)
    {
        return AddAction(network => { foreach (LinkModel item in items) network.GetEditTracker().AddRow(item); });
    }

    public NetworkActionQueue ExcludeIds(IEnumerable<LinkModel> excludedItems)
    {
        return AddAction(network => { foreach (LinkModel item in excludedItems) network.GetEditTracker().AddExtraRow(item); });
    }

    public NetworkActionQueue AddObject(NetworkFeature target)
    {
        _objects.Add(target);
        return AddAction(network => network.GetEditTracker().AddItem(target));
    }

    public NetworkActionQueue AddAction(Action<VISSIMNetwork> additionalWork)
    {
        // The list order is the order in which Apply runs the actions.
        _additionalWorkList.Add(additionalWork);
        return this;
    }

    internal void Apply(VISSIMNetwork network)
    {
        // Runs every action once in insertion order. The list is never cleared, so a second Apply
        // repeats them all. An exception stops the remaining actions, and an action that adds to
        // this queue during Apply makes the foreach throw.
        foreach (Action<VISSIMNetwork> additionalWork in _additionalWorkList)
        {
            additionalWork(network);
        }
    }
}

internal sealed class ExportEntry
{
    public int sequence = 0;
    public int rank = 0;
    public string label;
    public int priority = 0;
    public long startTime = 0;
    public long endTime = 0;

    /// <summary>
    /// Both lists start empty; nothing here ties their lengths together.
    /// </summary>
    public List<long> linkIds = new List<long>();
    public List<int> laneIndices = new List<int>();
}
