/*
 * The controller loader of RbcControllerMapper: LoadControllerCached reads a controller's timing
 * file once per controller and path, keeps the parse in a weak per-controller cache, and writes
 * the scheduled pattern's cycle length, offset and coordination flag onto the controller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using VHelper;

public static partial class RbcControllerMapper
{
    /// <summary>
    /// Keyed by controller reference. The weak table lets a controller and its cached parse be
    /// collected together, and GetValue creates the entry on first use.
    /// </summary>
    private static readonly ConditionalWeakTable<VISSIMSignalController, ControllerCacheEntry> controllerCache = new ConditionalWeakTable<VISSIMSignalController, ControllerCacheEntry>();

    /// <summary>
    /// Picks the pattern of the first schedule item that starts at time 0. A null Pattern on that
    /// item gives 0. With no schedule, or no item at time 0, the result is also 0.
    /// </summary>
    public static int GetInitialPattern(VisualSource rbc)
    {
        if (rbc.Controller.PatternSchedule?.PatternScheduleItems != null)
        {
            foreach (PatternScheduleItem patternScheduleItem in rbc.Controller.PatternSchedule.PatternScheduleItems)
            {
                if (patternScheduleItem.StartTime == 0)
                {
                    return patternScheduleItem.Pattern.GetValueOrDefault();
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Projects each schedule item to a (start time, pattern) pair and lets
    /// SignalTimingPlan.LookupScheduleValue pick the value in force at the given time. A null
    /// controller or schedule becomes an empty list. Every item's Pattern must have a value,
    /// because the explicit cast throws on null.
    /// </summary>
    public static int FindPatternScheduleIndex(VisualSource rbc, int time)
    {
        return SignalTimingPlan.LookupScheduleValue((rbc?.Controller?.PatternSchedule?.PatternScheduleItems ?? new List<PatternScheduleItem>()).Select((PatternScheduleItem i) => (i.StartTime, (int)i.Pattern)), time);
    }

    /// <summary>
    /// Returns (cycle length, offset, coordinated) for the pattern scheduled at time 0. A null
    /// source gives (0, 0, false).
    /// </summary>
    public static Tuple<double, double, bool> GetInitialPatternTiming(VisualSource rbc)
    {
        if (rbc == null)
        {
            return Tuple.Create(0.0, 0.0, item3: false);
        }

        return GetPatternTiming(rbc, GetInitialPattern(rbc));
    }

    /// <summary>
    /// Matches the first pattern with the requested number. An unknown number, or a null controller
    /// or pattern list, gives (0, 0, false).
    /// </summary>
    public static Tuple<double, double, bool> GetPatternTiming(VisualSource rbc, int pattern)
    {
        Pattern pattern2 = rbc?.Controller?.Patterns?.FirstOrDefault((Pattern p) => p.PatternNumber == pattern);
        if (pattern2 == null)
        {
            return Tuple.Create(0.0, 0.0, item3: false);
        }

        // Stored values are divided by ten, so a stored cycle of 900 becomes 90.0 and an offset of
        // 125 becomes 12.5. A controller counts as coordinated only when this cycle is positive.
        double num = pattern2.CycleLength / 10.0;
        return Tuple.Create(num, pattern2.Offset / 10.0, num > 0.0);
    }

    /// <summary>
    /// Scans the columns of the two-row forecast grid. It returns the row-0 value of the first
    /// column whose row-1 value is 0, and returns 0 when there is no such column or the data is
    /// missing.
    /// </summary>
    public static int GetDefaultPatternNumber(GridCellIndex majorTiming)
    {
        int[,] intervalPatterns = majorTiming?.Forecasts?.GetGrid();
        if (intervalPatterns == null)
        {
            return 0;
        }

        for (int i = 0; i < intervalPatterns.GetLength(1); i++)
        {
            if (intervalPatterns[1, i] == 0)
            {
                return intervalPatterns[0, i];
            }
        }

        return 0;
    }

    /// <summary>
    /// Unlike the JSON path, these values are used unscaled. Only patterns 1 to 8 are read. Any
    /// other default pattern gives a zero cycle and offset, and the flag is then false.
    /// </summary>
    public static Tuple<double, double, bool> GetLegacyPatternTiming(GridCellIndex majorTiming)
    {
        double cycleLength = 0.0;
        double offset = 0.0;
        Tuple<double, double, bool> tuple = Tuple.Create(cycleLength, offset, item3: false);
        if (majorTiming != null)
        {
            int num = GetDefaultPatternNumber(majorTiming);
            if (num > 0 && num <= 8)
            {
                VHelper.LegacyRbc.PatternSettings patternSettings = majorTiming.GetPattern(num).Pattern;
                cycleLength = patternSettings.cyLen;
                offset = patternSettings.OffsetValue;
            }

            tuple = Tuple.Create(cycleLength, offset, cycleLength > 0.0);
        }

        return tuple;
    }

    /// <summary>
    /// Normalises the stored controller file reference into a path to combine with the simulation
    /// folder. A null input throws from Trim.
    /// </summary>
    internal static string ResolveControllerPath(string detectorPathValue, string simFileFolder)
    {
        string text = detectorPathValue.Trim();
        string result;
        // For this prefix, the first ten characters are dropped. Then the longest text shared with
        // simFileFolder is removed everywhere it appears, and leading slashes and backslashes are
        // trimmed.
        if (text.StartsWith("\\\\Repository\\", StringComparison.OrdinalIgnoreCase))
        {
            text = text.Substring(10);
            string text2 = AppUtilities.LongestCommonSubstring(text, simFileFolder ?? string.Empty);
            if (!string.IsNullOrEmpty(text2))
            {
                text = text.Replace(text2, string.Empty);
            }

            result = text.TrimStart('\\', '/');
        }
        else if (text.StartsWith("#1", StringComparison.Ordinal))
        {
            // For "#1" references, every brace-delimited segment is removed. For example
            // "#1{x}/a.json" becomes "#1/a.json". The leading '#' means TrimStart changes nothing
            // here.
            result = Regex.Replace(text, "\\{[^\\}]*\\}", string.Empty).TrimStart('\\', '/');
        }
        else
        {
            result = text;
        }

        return result;
    }

    /// <summary>
    /// The controller's file reference as stored, normalised by ResolveControllerPath: SupplyFile1,
    /// or SupplyFile2 when SupplyFile1 is empty. Null when neither is set; the result may still be
    /// relative to simFileFolder.
    /// </summary>
    internal static string GetControllerFilePath(VISSIMSignalController controller, string simFileFolder)
    {
        string reference = string.IsNullOrWhiteSpace(controller.SupplyFile1) ? controller.SupplyFile2 : controller.SupplyFile1;
        return string.IsNullOrWhiteSpace(reference) ? null : ResolveControllerPath(reference, simFileFolder);
    }

    /// <summary>
    /// Resolves the controller file to an absolute path and returns the cached parse when the path
    /// and signal type are unchanged. Otherwise it reads and parses the file and applies pattern
    /// timing to the controller. The whole check-and-load runs under the controller's cache-entry
    /// lock, so concurrent calls for one controller parse the file only once.
    /// </summary>
    internal static ConversionContext LoadControllerCached(VISSIMSignalController controller, string simFileFolder, int? resolvedPatternNumber)
    {
        string text = GetControllerFilePath(controller, simFileFolder);
        if (string.IsNullOrWhiteSpace(text))
        {
            throw new InvalidDataException(LanguageManager.GetString("GetVapData.NotFind"));
        }

        // Relative paths need a simulation folder to resolve against. Rooted paths are used as
        // they are.
        if (!Path.IsPathRooted(text))
        {
            if (string.IsNullOrWhiteSpace(simFileFolder))
            {
                throw new InvalidDataException(LanguageManager.GetString("XMLFileNoAssign"));
            }

            text = Path.Combine(simFileFolder, text);
        }

        // Normalising to a full path lets different spellings of the same file, such as
        // "a\..\b.json" and "b.json", hit the same cache entry.
        text = Path.GetFullPath(text);
        ControllerCacheEntry cacheEntry = controllerCache.GetValue(controller, (VISSIMSignalController signalController) => new ControllerCacheEntry());

        lock (cacheEntry)
        {
            // A cache hit needs loaded data, the same signal type and the same path, with path
            // case ignored. Changing the controller type therefore forces a reparse even for the
            // same file.
            if (cacheEntry.LoadedData != null && cacheEntry.SignalType == controller.SignalType && string.Equals(cacheEntry.FilePath, text, StringComparison.OrdinalIgnoreCase))
            {
                // Timing is reapplied only when a pattern value is given and differs from the one
                // last applied. A null request on a hit leaves the controller's current timing as
                // it is.
                bool flag = resolvedPatternNumber.HasValue && cacheEntry.LoadedOffset != resolvedPatternNumber;
                if (flag)
                {
                    ApplyLoadedTiming(controller, cacheEntry, cacheEntry.LoadedData, resolvedPatternNumber);
                }

                return cacheEntry.LoadedData;
            }

            // Cleared before parsing so that a load which throws leaves the controller marked as
            // having no loaded timing.
            controller.HasLoadedTiming = false;
            logSink?.Invoke(string.Format(LanguageManager.GetString("AppTimingContext.LoadingFileFormat"), controller.ID, Path.GetFileName(text)));
            ConversionContext loadedControllerData = new ConversionContext();
            switch (controller.SignalType)
            {
                default:
                    throw new InvalidDataException(LanguageManager.GetString("GetVapData.NotSupportController"));
                case VISSIMSignalControllerType.RINGBARRIERCONTROLLER:
                    // The raw JSON tree is kept alongside the typed model in the returned context.
                    loadedControllerData.JsonRoot = JObject.Parse(File.ReadAllText(text));
                    loadedControllerData.ControllerConfig = loadedControllerData.JsonRoot.ToObject<VisualSource>();
                    // A JSON file that parses but has no Controller section is rejected, so a
                    // later BuildRbcPhases call never sees a null Controller from this path.
                    if (loadedControllerData.ControllerConfig?.Controller == null)
                    {
                        throw new InvalidDataException(LanguageManager.GetString("ValidFile") + text + LanguageManager.GetString("GetVapData.NotSupportPRBC"));
                    }

                    break;
                case VISSIMSignalControllerType.RBC:
                case VISSIMSignalControllerType.LEGACYRINGBARRIERCONTROLLER:
                    loadedControllerData.ControllerData = CorridorFileLoader.LoadFromFile(text);
                    break;
            }

            // Cache fields are written only after timing is applied successfully. A failed load
            // leaves the entry's previous path and data, so the next call with the new path misses
            // again and retries.
            ApplyLoadedTiming(controller, cacheEntry, loadedControllerData, resolvedPatternNumber);
            cacheEntry.FilePath = text;
            cacheEntry.SignalType = controller.SignalType;
            cacheEntry.LoadedData = loadedControllerData;
            return loadedControllerData;
        }
    }

    /// <summary>
    /// Writes cycle length, offset and coordination onto the controller. For JSON controllers, a
    /// requested value is looked up as a time in the pattern schedule and the resulting pattern's
    /// timing is used. With no request, the time-0 pattern is used. Legacy controllers always use
    /// their default pattern and ignore the request.
    /// </summary>
    private static void ApplyLoadedTiming(VISSIMSignalController controller, ControllerCacheEntry context, ConversionContext loadedData, int? resolvedPatternNumber)
    {
        Tuple<double, double, bool> tuple = ((loadedData.ControllerConfig != null) ? (resolvedPatternNumber.HasValue ? GetPatternTiming(loadedData.ControllerConfig, FindPatternScheduleIndex(loadedData.ControllerConfig, resolvedPatternNumber.Value)) : GetInitialPatternTiming(loadedData.ControllerConfig)) : GetLegacyPatternTiming(loadedData.ControllerData));
        controller.CycleLength = tuple.Item1;
        controller.OffSet = tuple.Item2;
        controller.IsCoordinated = tuple.Item3;
        controller.HasLoadedTiming = true;
        // Records the request, or null when none was given, so LoadControllerCached can tell
        // whether a cache hit needs this step again.
        context.LoadedOffset = resolvedPatternNumber;
    }

    /// <summary>
    /// Dropping the entry forces the next LoadControllerCached call to reread and reparse the file.
    /// </summary>
    internal static void ClearLoadedTiming(VISSIMSignalController controller)
    {
        controllerCache.Remove(controller);
        controller.HasLoadedTiming = false;
    }

    /// <summary>
    /// Per-controller cache state, guarded by locking the entry itself in LoadControllerCached.
    /// </summary>
    private sealed class ControllerCacheEntry
    {
        /// <summary>
        /// Full, normalised path of the parsed file, compared case-insensitively.
        /// </summary>
        internal string FilePath;

        /// <summary>
        /// Signal type at parse time. A change forces a reparse because JSON and legacy files load
        /// into different models.
        /// </summary>
        internal VISSIMSignalControllerType SignalType;

        internal ConversionContext LoadedData;

        /// <summary>
        /// The pattern value last applied to the controller. Null means the default pattern was
        /// applied.
        /// </summary>
        internal int? LoadedOffset;
    }
}
