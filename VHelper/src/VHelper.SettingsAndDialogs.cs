/*
 * Holds link and filter records, shows the app's message boxes, and loads per-user settings.
 * LinkInfo and FilterOptions only hold state: values come in through the constructor or setters
 * and are read back through getter methods. MessageDialogs sends every box through ShowMessage, so
 * all boxes share one title and an optional owner window. AppSettings builds itself from the
 * persisted application settings and decrypts one field on the way. RunLocked guards work with a
 * named mutex that is shared across processes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using VHelper;

/// <summary>
/// Apart from the hidden flag, every value is fixed by the constructor, because the other setters
/// are private.
/// </summary>
internal sealed class LinkInfo
{
    private ConstraintKind _linkType;
    private bool _isEnabled;
    private bool _isHidden;
    private List<int> _connectorIds;

    /// <summary>
    /// The element ID defaults to 0 and the enabled flag defaults to false when the caller leaves
    /// them out.
    /// </summary>
    public LinkInfo(string name, ConstraintKind linkType, double target, long elementId = 0, bool isEnabled = false)
    {
        // A null name becomes an empty string, so Name is never null.
        Name = name ?? string.Empty;
        SetLinkType(linkType);
        Target = target;
        ElementId = elementId;
        SetEnabled(isEnabled);
        // Each instance starts with its own empty connector list, so GetConnectorIds never returns
        // null.
        SetConnectorIds(new List<int>());
    }

    /// <summary>Gets the name.</summary>
    public string Name { get; private set; }

    public ConstraintKind GetLinkType()
    {
        return _linkType;
    }

    private void SetLinkType(ConstraintKind value)
    {
        _linkType = value;
    }

    /// <summary>Gets the target.</summary>
    public double Target { get; private set; }

    /// <summary>Gets the element ID.</summary>
    public long ElementId { get; private set; }

    public bool IsEnabled()
    {
        return _isEnabled;
    }

    private void SetEnabled(bool value)
    {
        _isEnabled = value;
    }

    public bool IsHidden()
    {
        return _isHidden;
    }

    /// <summary>
    /// The hidden flag is the only state that callers can change after construction.
    /// </summary>
    public void SetHidden(bool value)
    {
        _isHidden = value;
    }

    /// <summary>
    /// Returns the stored list itself rather than a copy, so callers that add or remove IDs change
    /// this object's list.
    /// </summary>
    public List<int> GetConnectorIds()
    {
        return _connectorIds;
    }

    private void SetConnectorIds(List<int> value)
    {
        _connectorIds = value;
    }
}

/// <summary>
/// Holds an order value, two flags and nullable minimum and maximum values. Each getter returns its
/// field exactly as stored, and nothing here checks that a minimum stays at or below its maximum.
/// </summary>
internal sealed class FilterOptions
{
    private int _order;
    private bool _isReversed;
    private bool _isSorted;
    private int? _minLanes;
    private int? _maxLanes;
    private int? _minSpeed;
    private int? _maxSpeed;
    private int? _minVolume;
    private int? _maxVolume;
    private double? _minDensity;
    private int? _minGap;
    private int? _maxGap;
    private double? _minLength;
    private double? _maxLength;
    private double? _minWidth;
    private double? _maxWidth;
    private double? _minHeight;
    private double? _maxHeight;
    private double? _minWeight;
    private double? _maxWeight;

    internal int GetOrder()
    {
        return _order;
    }

    internal void SetOrder(int value)
    {
        _order = value;
    }

    internal bool GetIsReversed()
    {
        return _isReversed;
    }

    internal void SetIsReversed(bool value)
    {
        _isReversed = value;
    }

    internal bool GetIsSorted()
    {
        return _isSorted;
    }

    internal void SetIsSorted(bool value)
    {
        _isSorted = value;
    }

    internal int? GetMinLanes()
    {
        return _minLanes;
    }

    internal void SetMinLanes(int? value)
    {
        _minLanes = value;
    }

    internal int? GetMaxLanes()
    {
        return _maxLanes;
    }

    internal void SetMaxLanes(int? value)
    {
        _maxLanes = value;
    }

    internal int? GetMinSpeed()
    {
        return _minSpeed;
    }

    internal void SetMinSpeed(int? value)
    {
        _minSpeed = value;
    }

    internal int? GetMaxSpeed()
    {
        return _maxSpeed;
    }

    internal void SetMaxSpeed(int? value)
    {
        _maxSpeed = value;
    }

    internal int? GetMinVolume()
    {
        return _minVolume;
    }

    internal void SetMinVolume(int? value)
    {
        _minVolume = value;
    }

    internal int? GetMaxVolume()
    {
        return _maxVolume;
    }

    internal void SetMaxVolume(int? value)
    {
        _maxVolume = value;
    }

    internal double? GetMinDensity()
    {
        return _minDensity;
    }

    internal void SetMinDensity(double? value)
    {
        _minDensity = value;
    }

    internal int? GetMinGap()
    {
        return _minGap;
    }

    internal void SetMinGap(int? value)
    {
        _minGap = value;
    }

    internal int? GetMaxGap()
    {
        return _maxGap;
    }

    internal void SetMaxGap(int? value)
    {
        _maxGap = value;
    }

    internal double? GetMinLength()
    {
        return _minLength;
    }

    internal void SetMinLength(double? value)
    {
        _minLength = value;
    }

    internal double? GetMaxLength()
    {
        return _maxLength;
    }

    internal void SetMaxLength(double? value)
    {
        _maxLength = value;
    }

    internal double? GetMinWidth()
    {
        return _minWidth;
    }

    internal void SetMinWidth(double? value)
    {
        _minWidth = value;
    }

    internal double? GetMaxWidth()
    {
        return _maxWidth;
    }

    internal void SetMaxWidth(double? value)
    {
        _maxWidth = value;
    }

    internal double? GetMinHeight()
    {
        return _minHeight;
    }

    internal void SetMinHeight(double? value)
    {
        _minHeight = value;
    }

    internal double? GetMaxHeight()
    {
        return _maxHeight;
    }

    internal void SetMaxHeight(double? value)
    {
        _maxHeight = value;
    }

    internal double? GetMinWeight()
    {
        return _minWeight;
    }

    internal void SetMinWeight(double? value)
    {
        _minWeight = value;
    }

    internal double? GetMaxWeight()
    {
        return _maxWeight;
    }

    internal void SetMaxWeight(double? value)
    {
        _maxWeight = value;
    }
}

/// <summary>
/// Every helper uses ServiceLocator.VersionLabel as the caption, so all boxes in the app share the
/// same title.
/// </summary>
internal static class MessageDialogs
{
    /// <summary>
    /// Shows a message box. Uses the given window as owner if provided.
    /// </summary>
    internal static MessageBoxResult ShowMessage(
        Window owner,
        string text,
        MessageBoxButton buttons,
        MessageBoxImage image,
        MessageBoxResult defaultResult)
    {
        // A null owner selects the MessageBox.Show overload without an owner window, so the box is
        // not tied to any window.
        return owner != null
            ? MessageBox.Show(owner, text, ServiceLocator.VersionLabel, buttons, image, defaultResult)
            : MessageBox.Show(text, ServiceLocator.VersionLabel, buttons, image, defaultResult);
    }

    internal static void ShowInfo(Window owner, string text)
    {
        ShowMessage(owner, text, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None);
    }

    internal static void ShowWarning(Window owner, string text)
    {
        ShowMessage(owner, text, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None);
    }

    internal static void ShowError(Window owner, string text)
    {
        ShowMessage(owner, text, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
    }

    /// <summary>
    /// Shows a Yes/No question using the shared app title.
    /// </summary>
    internal static bool ConfirmYesNo(Window owner, string text)
    {
        // Returns true only when the user picks Yes; any other result counts as false.
        return ShowMessage(owner, text, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.None) == MessageBoxResult.Yes;
    }

    /// <summary>
    /// Shows a "no network loaded" message and returns false when the
    /// network is null, so callers can use it as an early-exit guard.
    /// </summary>
    internal static bool EnsureNetworkLoaded(Window owner, VISSIMNetwork network)
    {
        if (network != null)
        {
            return true;
        }

        ShowInfo(owner, "Please load the network first.");
        return false;
    }
}

internal sealed partial class AppSettings
{
    /// <summary>
    /// Each field starts as an empty string, so a settings object never holds null here unless a
    /// caller assigns one.
    /// </summary>
    internal string linkUrl = string.Empty;
    internal string linkKey = string.Empty;
    internal string licenseUser = string.Empty;
    internal string accessToken = string.Empty;

    /// <summary>
    /// One cipher instance is shared by every AppSettings call in the process.
    /// </summary>
    private static readonly RijndaelStringCipher Cipher = new RijndaelStringCipher();

    /// <summary>
    /// The path sits under the user's local application data folder, with the assembly version as
    /// one folder level. Each assembly version therefore reads and writes its own separate settings
    /// location.
    /// </summary>
    internal static string GetStoragePath()
    {
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            RuntimeGuard.Lookup(1924638391),
            typeof(AppSettings).Assembly.GetName().Version.ToString(),
            RuntimeGuard.Lookup(1924496663));
    }

    internal static AppSettings LoadCurrent()
    {
        // Passes CreateFromSettings as the factory, so the loaded object is built from the
        // persisted application settings.
        return Load(GetStoragePath(), CreateFromSettings);
    }

    internal static bool Load(Action<AppSettings> configure, bool isLocked)
    {
        // Hands the caller's configure action and lock flag on to the overload, together with the
        // storage path and the same factory.
        return Load(GetStoragePath(), CreateFromSettings, configure, isLocked);
    }

    /// <summary>
    /// The values live in the application settings, whose user file lies at path; they are read
    /// again from there before the factory builds the object.
    /// </summary>
    private static AppSettings Load(string path, Func<AppSettings> factory)
    {
        VHelper.Properties.Settings.Default.Reload();
        return factory();
    }

    /// <summary>
    /// Loads the settings, lets configure change them and writes the link values and the
    /// encrypted user back to the application settings; with isLocked the whole round runs under
    /// the shared mutex. A failure to write gives false.
    /// </summary>
    private static bool Load(string path, Func<AppSettings> factory, Action<AppSettings> configure, bool isLocked)
    {
        Func<bool> save = () =>
        {
            AppSettings settings = Load(path, factory);
            configure(settings);
            VHelper.Properties.Settings.Default.LinkU = settings.linkUrl;
            VHelper.Properties.Settings.Default.LinkK = settings.linkKey;
            VHelper.Properties.Settings.Default.LU = string.IsNullOrEmpty(settings.licenseUser) ? string.Empty : Cipher.EncryptString(settings.licenseUser);
            VHelper.Properties.Settings.Default.Save();
            return true;
        };
        try
        {
            return isLocked ? RunLocked(save) : save();
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is System.Configuration.ConfigurationException)
        {
            AppUtilities.Log.Warn(ex, ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Creates settings from the persisted application settings, treating
    /// missing values as empty strings and decrypting the user when present.
    /// </summary>
    private static AppSettings CreateFromSettings()
    {
        // The link values are copied with null turned into an empty string; licenseUser stays
        // empty unless the decryption below succeeds.
        var settings = new AppSettings
        {
            linkUrl = VHelper.Properties.Settings.Default.LinkU ?? string.Empty,
            linkKey = VHelper.Properties.Settings.Default.LinkK ?? string.Empty
        };
        // A decryption failure is logged as a warning rather than thrown, so loading still returns
        // an object with an empty licenseUser.
        try
        {
            if (!string.IsNullOrEmpty(VHelper.Properties.Settings.Default.LU))
            {
                settings.licenseUser = Cipher.DecryptString(VHelper.Properties.Settings.Default.LU);
            }
        }
        catch (Exception ex)
        {
            AppUtilities.Log.Warn(ex, RuntimeGuard.Lookup(1924497047));
        }
        return settings;
    }

    /// <summary>
    /// Runs the action while holding a named mutex, so that threads and processes using the same
    /// name take turns.
    /// </summary>
    private static T RunLocked<T>(Func<T> action)
    {
        // The mutex starts unowned and the using block disposes the handle even when the action
        // throws.
        using (var mutex = new Mutex(false, RuntimeGuard.Lookup(1924497096)))
        {
            bool acquired;
            try
            {
                // Waits at most 5000 milliseconds; after that the wait gives up instead of
                // blocking forever.
                acquired = mutex.WaitOne(5000);
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex passes ownership to this thread, so it is treated as acquired
                // and still has to be released below.
                acquired = true;
            }

            if (!acquired)
            {
                // When the wait times out, an IOException is thrown and the action never runs.
                throw new IOException(RuntimeGuard.Lookup(1924496939));
            }

            try
            {
                return action();
            }
            finally
            {
                // The release sits in finally, so the mutex is freed even when the action throws.
                // It is only reached after the mutex was acquired.
                mutex.ReleaseMutex();
            }
        }
    }
}
