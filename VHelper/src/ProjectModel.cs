/*
 * SolverSettings keeps solver tuning values with defaults behind get/set pairs. ProjectModel
 * gathers a project's state: text metadata, a version number, a dirty flag, a list of entries and
 * many component objects that are each created once. Getters hand out those component instances
 * themselves, so any caller that changes one changes the model's state for every other caller. The
 * constructor links the configuration to the node list and builds eight pattern layouts that all
 * refer to those same two objects. Patterns are addressed by number from 1 to 8.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 求解设置
/// </summary>
internal sealed class SolverSettings
{
    /// <summary>
    /// These defaults hold until a setter runs; the setters store any value as given, including
    /// zero or negative numbers.
    /// </summary>
    private int _maxIterations = 500;
    private double _tolerance = 0.001;
    private double _stepSize = 0.01;
    private bool _verbose = false;
    private double _gapTolerance = 0.01;
    private int _reportInterval = 5;

    public int GetMaxIterations()
    {
        return _maxIterations;
    }

    public void SetMaxIterations(int value)
    {
        _maxIterations = value;
    }

    public double GetTolerance()
    {
        return _tolerance;
    }

    public void SetTolerance(double value)
    {
        _tolerance = value;
    }

    public double GetStepSize()
    {
        return _stepSize;
    }

    public void SetStepSize(double value)
    {
        _stepSize = value;
    }

    public bool GetVerbose()
    {
        return _verbose;
    }

    public void SetVerbose(bool value)
    {
        _verbose = value;
    }

    public double GetGapTolerance()
    {
        return _gapTolerance;
    }

    public void SetGapTolerance(double value)
    {
        _gapTolerance = value;
    }

    public int GetReportInterval()
    {
        return _reportInterval;
    }

    public void SetReportInterval(int value)
    {
        _reportInterval = value;
    }
}

public sealed class ProjectModel
{
    /// <summary>
    /// The text fields stay null until their setters are called.
    /// </summary>
    private string _titleText;
    private string _descriptionText;
    private string _sourceText;
    private string _notesText;
    private string _tagText;
    private int _versionNumber;
    private bool _isDirty;
    /// <summary>
    /// Only AddEntry adds to this list; callers read it through a read-only wrapper.
    /// </summary>
    private readonly List<string> _entries = new List<string>();
    /// <summary>
    /// Every component below is readonly and created with the model, so its getter always returns
    /// the same non-null instance for the model's lifetime.
    /// </summary>
    private readonly GlobalSettings _optionsBlock = new GlobalSettings();
    private readonly SlotTable _nodeList = new SlotTable();
    private readonly SampleBuffers _modeTable = new SampleBuffers();
    private readonly SlotGrid _configuration = new SlotGrid();
    private readonly ConflictMatrixHolder _chartData = new ConflictMatrixHolder();
    private readonly WorkspaceBuffers _reportOptions = new WorkspaceBuffers();
    private readonly ConflictMatrix _demandTable = new ConflictMatrix();
    private readonly ChartMetrics _scheduleData = new ChartMetrics();
    private readonly OccupancyGrid _tripStore = new OccupancyGrid();
    private readonly TrafficBuffers _zoneData = new TrafficBuffers();
    private readonly SignalIndexBuffers _resultSet = new SignalIndexBuffers();
    private readonly ConflictMatrixData _pathCatalog = new ConflictMatrixData();
    private readonly PhaseMatrixData _costTable = new PhaseMatrixData();
    private readonly DetectorStateBuffer _outputLog = new DetectorStateBuffer();
    private readonly SignalBuffers _calibration = new SignalBuffers();
    private readonly SignalTimingBuffers _scenarioOptions = new SignalTimingBuffers();
    private readonly CounterBuffers _signalPlan = new CounterBuffers();
    private readonly Matrix2 _matrix = new Matrix2();
    private readonly FlowArrays _shortcutData = new FlowArrays();
    private readonly SignalGrid _linkTable = new SignalGrid();
    private readonly IntArrayBuffer _policyData = new IntArrayBuffer();
    private readonly PhaseStateBuffer _analysisSettings = new PhaseStateBuffer();
    /// <summary>
    /// Eight slots, all filled in the constructor, so no slot is null once construction ends.
    /// </summary>
    private readonly PatternLayout[] _patterns = new PatternLayout[8];

    public ProjectModel()
    {
        // Links the configuration to the node list before any layout receives either object.
        GetConfiguration().Owner = GetNodeList();
        for (int i = 0; i < _patterns.Length; i++)
        {
            // PatternNumber is one-based: index 0 holds pattern 1 and index 7 holds pattern 8.
            var layout = new PatternLayout { PatternNumber = i + 1 };
            // Each layout gets the same node list and configuration objects that GetNodeList and
            // GetConfiguration return.
            layout.SetProvider(GetNodeList());
            layout.SetInput(GetConfiguration());
            _patterns[i] = layout;
        }
    }

    public string GetTitleText()
    {
        return _titleText;
    }

    /// <summary>
    /// The setters are internal, so only code in this assembly can change these values, and none of
    /// them updates _isDirty.
    /// </summary>
    internal void SetTitleText(string value)
    {
        _titleText = value;
    }

    public string GetDescriptionText()
    {
        return _descriptionText;
    }

    internal void SetDescriptionText(string value)
    {
        _descriptionText = value;
    }

    public string GetSourceText()
    {
        return _sourceText;
    }

    internal void SetSourceText(string value)
    {
        _sourceText = value;
    }

    public string GetNotesText()
    {
        return _notesText;
    }

    internal void SetNotesText(string value)
    {
        _notesText = value;
    }

    public string GetTagText()
    {
        return _tagText;
    }

    internal void SetTagText(string value)
    {
        _tagText = value;
    }

    public int GetVersionNumber()
    {
        return _versionNumber;
    }

    internal void SetVersionNumber(int value)
    {
        _versionNumber = value;
    }

    public bool GetIsDirty()
    {
        return _isDirty;
    }

    internal void SetIsDirty(bool value)
    {
        _isDirty = value;
    }

    public IReadOnlyList<string> GetEntries()
    {
        // The wrapper reflects later AddEntry calls, but callers cannot add to or remove from the
        // list through it.
        return _entries.AsReadOnly();
    }

    internal void AddEntry(string v)
    {
        _entries.Add(v);
    }

    public GlobalSettings GetOptionsBlock()
    {
        return _optionsBlock;
    }

    public SlotTable GetNodeList()
    {
        return _nodeList;
    }

    public SampleBuffers GetModeTable()
    {
        return _modeTable;
    }

    public SlotGrid GetConfiguration()
    {
        return _configuration;
    }

    public ConflictMatrixHolder GetChartData()
    {
        return _chartData;
    }

    public WorkspaceBuffers GetReportOptions()
    {
        return _reportOptions;
    }

    public ConflictMatrix GetDemandTable()
    {
        return _demandTable;
    }

    public ChartMetrics GetScheduleData()
    {
        return _scheduleData;
    }

    public OccupancyGrid GetTripStore()
    {
        return _tripStore;
    }

    public TrafficBuffers GetZoneData()
    {
        return _zoneData;
    }

    public SignalIndexBuffers GetResultSet()
    {
        return _resultSet;
    }

    public ConflictMatrixData GetPathCatalog()
    {
        return _pathCatalog;
    }

    public PhaseMatrixData GetCostTable()
    {
        return _costTable;
    }

    public DetectorStateBuffer GetOutputLog()
    {
        return _outputLog;
    }

    public SignalBuffers GetCalibration()
    {
        return _calibration;
    }

    public SignalTimingBuffers GetScenarioOptions()
    {
        return _scenarioOptions;
    }

    public CounterBuffers GetSignalPlan()
    {
        return _signalPlan;
    }

    public Matrix2 GetMatrix()
    {
        return _matrix;
    }

    public FlowArrays GetShortcutData()
    {
        return _shortcutData;
    }

    public SignalGrid GetLinkTable()
    {
        return _linkTable;
    }

    public IntArrayBuffer GetPolicyData()
    {
        return _policyData;
    }

    public PhaseStateBuffer GetAnalysisSettings()
    {
        return _analysisSettings;
    }

    /// <summary>
    /// GetPatternSlot1 to GetPatternSlot8 read fixed indexes 0 to 7, the same slots GetPatternSlot
    /// reaches by number.
    /// </summary>
    public PatternLayout GetPatternSlot1()
    {
        return _patterns[0];
    }

    public PatternLayout GetPatternSlot2()
    {
        return _patterns[1];
    }

    public PatternLayout GetPatternSlot3()
    {
        return _patterns[2];
    }

    public PatternLayout GetPatternSlot4()
    {
        return _patterns[3];
    }

    public PatternLayout GetPatternSlot5()
    {
        return _patterns[4];
    }

    public PatternLayout GetPatternSlot6()
    {
        return _patterns[5];
    }

    public PatternLayout GetPatternSlot7()
    {
        return _patterns[6];
    }

    public PatternLayout GetPatternSlot8()
    {
        return _patterns[7];
    }

    /// <summary>
    /// The number is one-based, so 3 returns _patterns[2]; 0 or 9 throws
    /// ArgumentOutOfRangeException before the array is indexed.
    /// </summary>
    public PatternLayout GetPatternSlot(int number)
    {
        if (number < 1 || number > 8)
        {
            throw new ArgumentOutOfRangeException(StringTable.Lookup(114375757));
        }

        return _patterns[number - 1];
    }
}
