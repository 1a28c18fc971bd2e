/*
 * Holds the data that the import, charting and error paths pass around. ImportBuffer collects one
 * import's file path, parsed elements, id sets and export, search and result lists. ItemClassifier
 * sorts import settings into groups once, at construction. LegendItem ties a chart series to its
 * render options by handing each option a back-reference. ModelSettings gathers a model's period,
 * flags, measurements and profiles, with internal setters so only this assembly fills it, and
 * ProcessError, OptionEntry and SeriesEntry are small value holders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;

/// <summary>
/// Every collection starts empty rather than null, so readers can add or iterate without a check;
/// the setters replace the whole instance.
/// </summary>
internal sealed class ImportBuffer
{
    string? _inputFilePath;
    internal string? GetInputFilePath() { return _inputFilePath; }
    internal void SetInputFilePath(string? value) { _inputFilePath = value; }

    List<NetworkElement> _elements = new();
    internal List<NetworkElement> GetElements() { return _elements; }
    internal void SetElements(List<NetworkElement> value) { _elements = value; }

    /// <summary>
    /// Hash sets keep each id once, however often it is added.
    /// </summary>
    HashSet<long> _originIds = new();
    internal HashSet<long> GetOriginIds() { return _originIds; }
    internal void SetOriginIds(HashSet<long> value) { _originIds = value; }

    HashSet<long> _terminalIds = new();
    internal HashSet<long> GetTerminalIds() { return _terminalIds; }
    internal void SetTerminalIds(HashSet<long> value) { _terminalIds = value; }

    HashSet<long> _destinationIds = new();
    internal HashSet<long> GetDestinationIds() { return _destinationIds; }
    internal void SetDestinationIds(HashSet<long> value) { _destinationIds = value; }

    List<ExportEntry> _exportEntries = new();
    internal List<ExportEntry> GetExportEntries() { return _exportEntries; }
    internal void SetExportEntries(List<ExportEntry> value) { _exportEntries = value; }

    List<SearchCriteria> _searchCriteria = new();
    internal List<SearchCriteria> GetSearchCriteria() { return _searchCriteria; }
    internal void SetSearchCriteria(List<SearchCriteria> value) { _searchCriteria = value; }

    List<ResultBuffer> _resultBuffers = new();
    internal List<ResultBuffer> GetResultBuffers() { return _resultBuffers; }
    internal void SetResultBuffers(List<ResultBuffer> value) { _resultBuffers = value; }
}

internal sealed class LegendItem
{
    /// <summary>
    /// The params array is stored as given, so an array passed in directly stays shared with the
    /// caller. Each option gets SetModel(this) so it can reach its legend entry.
    /// </summary>
    public LegendItem(string key, string lineLabel, string yAxisLabel, params ChartRenderOptions[] alloCollections) { _key = key; _seriesLabel = lineLabel; _yAxisLabel = yAxisLabel; _models = alloCollections; foreach (var item in alloCollections) { item.SetModel(this); } }
    readonly IReadOnlyList<ChartRenderOptions> _models;
    readonly string _key;
    readonly string _seriesLabel;
    readonly string _yAxisLabel;

    public string Key { get { return _key; } }
    public string GetSeriesLabel() { return _seriesLabel; }
    public string GetYAxisLabel() { return _yAxisLabel; }

    System.Windows.Media.Color _defaultColor;
    string? _link;
    public System.Windows.Media.Color GetLineColor() { return _defaultColor; }
    public void SetLineColor(System.Windows.Media.Color value) { _defaultColor = value; }
    public string? GetLinkPattern() { return _link; }
    public void SetLinkPattern(string? value) { _link = value; }

    System.Windows.Media.Color? _labelColor;
    /// <summary>
    /// Falls back to the line color until a label color is set; assigning null restores the
    /// fallback.
    /// </summary>
    public System.Windows.Media.Color LabelColor { get => _labelColor ?? GetLineColor(); set => _labelColor = value; }

    public string? GetAuxiliaryText() { return _auxTxt; }
    public void SetAuxiliaryText(string? value) { _auxTxt = value; }

    public RuleBase Kind { get; set; }

    public bool IsShownAsCurrent() { return _isCurrent; }
    public void SetShownAsCurrent(bool value) { _isCurrent = value; }

    bool _isCurrent;

    public Action<VISSIMVisualBuilder>? GetSeriesFeatureBuilder() { return _chartTuner; }
    public void SetSeriesFeatureBuilder(Action<VISSIMVisualBuilder>? value) { _chartTuner = value; }

    Action<VISSIMVisualBuilder>? _chartTuner;
    string? _auxTxt;

    public IReadOnlyList<ChartRenderOptions> GetModels() { return _models; }

    /// <summary>
    /// Returning Key makes the entry show by its key wherever it is turned into text.
    /// </summary>
    public override string ToString()
    {
        return Key;
    }
}

internal sealed partial class ItemClassifier
{
    readonly IReadOnlyList<ImportSettingsModel> _firstGroup;
    readonly IReadOnlyList<ImportSettingsModel> _links;
    readonly IReadOnlyList<ImportSettingsModel> _thirdGroup;
    readonly IReadOnlyList<ImportSettingsModel> _streetLightCounts;

    /// <summary>
    /// The settings are copied into a list once, so the source is enumerated only once. Each group
    /// is then filtered separately, so one setting can fall into several groups or none.
    /// </summary>
    public ItemClassifier(IEnumerable<ImportSettingsModel> settings)
    {
        List<ImportSettingsModel> all = settings.ToList();
        _firstGroup = all.Where(MatchesFirstGroup).ToList();
        _links = all.Where(MatchesLink).ToList();
        _thirdGroup = all.Where(MatchesThirdGroup).ToList();
        _streetLightCounts = all.Where(CountDataImporter.IsStreetLightCount).ToList();
    }

    /// <summary>Turning-movement counts (node sheets).</summary>
    private static bool MatchesFirstGroup(ImportSettingsModel setting) { return setting != null && setting.CountType == VHelper.CountImportType.TurningMovement; }

    private static bool MatchesLink(ImportSettingsModel setting) { return setting != null && setting.CountType == VHelper.CountImportType.Link; }

    /// <summary>Fifteen-minute distributions (profile sheets).</summary>
    private static bool MatchesThirdGroup(ImportSettingsModel setting) { return setting != null && setting.CountType == VHelper.CountImportType.FifteenMinuteDistribution; }

    public IReadOnlyList<ImportSettingsModel> GetFirstGroup() { return _firstGroup; }
    public IReadOnlyList<ImportSettingsModel> Link { get { return _links; } }
    public IReadOnlyList<ImportSettingsModel> GetThirdGroup() { return _thirdGroup; }
    public IReadOnlyList<ImportSettingsModel> GetStreetLightCounts() { return _streetLightCounts; }

    /// <summary>
    /// These report whether a group has at least one setting; the groups are fixed at construction.
    /// </summary>
    public bool HasFirstGroup() { return GetFirstGroup().Count > 0; }
    public bool HasLinks() { return Link.Count > 0; }
    public bool HasStreetLightCounts() { return GetStreetLightCounts().Count > 0; }
    public bool HasThirdGroup() { return GetThirdGroup().Count > 0; }
}

internal sealed class ProcessError
{
    internal readonly LogSeverity source;
    internal readonly string message;
    internal readonly Exception exception;

    /// <summary>
    /// exception defaults to null, which makes ToString show message alone.
    /// </summary>
    internal ProcessError(LogSeverity source, string message, Exception exception = null)
    {
        this.source = source;
        this.message = message;
        this.exception = exception;
    }

    public override string ToString()
    {
        // With no exception, or one whose message is blank, only message is returned, possibly
        // null. Otherwise trailing periods are trimmed from message, a null message counts as
        // empty, and the text from RuntimeGuard.Lookup is placed between it and the exception
        // message. Example: "Load failed." with exception message "x" gives "Load failed", then
        // that text, then "x".
        return exception == null || string.IsNullOrWhiteSpace(exception.Message)
            ? message
            : (message ?? string.Empty).TrimEnd('.') + RuntimeGuard.Lookup(1924562068) + exception.Message;
    }
}

/// <summary>
/// Pairs an option name with whether it is enabled; both fields are set once and never change.
/// </summary>
internal sealed class OptionEntry
{
    internal readonly string name;
    internal readonly bool isEnabled;

    internal OptionEntry(string name, bool isEnabled)
    {
        this.name = name;
        this.isEnabled = isEnabled;
    }
}

public sealed class ModelSettings
{
    string _startSecond;
    long _periodStart;
    long _periodEnd;
    bool _isParsed;
    bool _hasNodes;
    bool _hasLinks;
    bool _hasDataCollections;
    bool _hasTravelTimes;
    double _resolution;
    string _version;
    double[] _weights;
    /// <summary>
    /// Ordinal comparison matches keys character by character, so "A" and "a" are different keys.
    /// </summary>
    readonly Dictionary<string, Measurement> _measurements = new Dictionary<string, Measurement>(StringComparer.Ordinal);
    readonly List<QuarterHourProfile> _quarterHourProfiles = new List<QuarterHourProfile>();
    /// <summary>
    /// NaN marks a scale that was never set, which a real 0 can't do; test for it with
    /// double.IsNaN, since NaN == NaN is false.
    /// </summary>
    double _scale = double.NaN;
    readonly HashSet<string> _attributeNames = new HashSet<string>(StringComparer.Ordinal);
    readonly List<(int, int)> _intervals = new List<(int, int)>();

    /// <summary>
    /// FilePath reads and writes the _startSecond field.
    /// </summary>
    public string FilePath { get { return _startSecond; } internal set { _startSecond = value; } }

    public long GetPeriodStart() { return _periodStart; }
    internal void SetPeriodStart(long value) { _periodStart = value; }

    public long GetPeriodEnd() { return _periodEnd; }
    internal void SetPeriodEnd(long value) { _periodEnd = value; }

    public bool IsParsed() { return _isParsed; }
    internal void SetParsed(bool value) { _isParsed = value; }

    public bool HasNodes() { return _hasNodes; }
    internal void SetHasNodes(bool value) { _hasNodes = value; }

    public bool HasLinks() { return _hasLinks; }
    internal void SetHasLinks(bool value) { _hasLinks = value; }

    public bool HasDataCollections() { return _hasDataCollections; }
    internal void SetHasDataCollections(bool value) { _hasDataCollections = value; }

    public bool HasTravelTimes() { return _hasTravelTimes; }
    internal void SetHasTravelTimes(bool value) { _hasTravelTimes = value; }

    /// <summary>
    /// The getters here hand out the live collections, so callers change the settings in place;
    /// only the references themselves are fixed.
    /// </summary>
    public Dictionary<string, Measurement> GetMeasurements() { return _measurements; }

    public List<QuarterHourProfile> GetQuarterHourProfiles() { return _quarterHourProfiles; }

    public double GetResolution() { return _resolution; }
    internal void SetResolution(double value) { _resolution = value; }

    public double GetScale() { return _scale; }
    internal void SetScale(double value) { _scale = value; }

    public HashSet<string> GetAttributeNames() { return _attributeNames; }

    public string GetVersion() { return _version; }
    internal void SetVersion(string value) { _version = value; }

    public List<(int, int)> Intervals { get { return _intervals; } }

    /// <summary>
    /// Weights, version and file path stay null until set.
    /// </summary>
    public double[] GetWeights() { return _weights; }
    internal void SetWeights(double[] value) { _weights = value; }
}

/// <summary>
/// A plain holder whose numeric fields start at 0 and whose Label and Ring stay null until set;
/// nothing here checks ranges or relations between start, end and gap.
/// </summary>
internal sealed partial class SeriesEntry
{
    int _index;
    double _start;
    double _end;
    double _gap;
    double _part;
    double _figure;
    double _barplot;

    public string? Label { get; set; }
    public int GetIndex() { return _index; }
    public void SetIndex(int value) { _index = value; }
    public double GetStart() { return _start; }
    public void SetStart(double value) { _start = value; }
    public double GetEnd() { return _end; }
    public void SetEnd(double value) { _end = value; }
    public double GetGap() { return _gap; }
    public void SetGap(double value) { _gap = value; }
    public double GetPart() { return _part; }
    public void SetPart(double value) { _part = value; }
    public double GetFigure() { return _figure; }
    public void SetFigure(double value) { _figure = value; }
    public double GetBarplot() { return _barplot; }
    public void SetBarplot(double value) { _barplot = value; }
    public System.Windows.Media.Color? Ring { get; set; }
}
