/*
 * Holds one project's data sets as fixed, never-replaced instances and eight signal-timing
 * calculators built on them. Property initializers run before the constructor body, so Discharge
 * and Signals already exist when the constructor links them and hands them to every calculator.
 * All eight calculators share those two instances, so any change to either is seen by every
 * pattern. Callers reach a pattern through the PatternOne to PatternEight accessors or by 1-based
 * number through GetPattern.
 */
using System;
using System.Collections.Generic;
using VHelper.LegacyRbc;

public sealed partial class GridCellIndex
{
    private readonly List<string> tags = new List<string>();
    /// <summary>
    /// Exactly eight slots, all filled in the constructor; the accessors and GetPattern only read
    /// them.
    /// </summary>
    private readonly SignalTimingCalculator[] patterns = new SignalTimingCalculator[8];

    public GridCellIndex()
    {
        // Must run before any calculator is used, and both objects are already built here because
        // auto-property initializers run first.
        Signals.SetStore(Discharge);
        for (int index = 0; index < patterns.Length; index++)
        {
            // PatternNumber is 1-based: slot 0 gets 1 and slot 7 gets 8, matching the numbers
            // GetPattern accepts.
            SignalTimingCalculator calculator = new SignalTimingCalculator { PatternNumber = index + 1 };
            calculator.TimingModel = Discharge;
            calculator.SignalPlan = Signals;
            patterns[index] = calculator;
        }
    }

    public string Title { get; internal set; }

    public string Description { get; internal set; }

    public string Author { get; internal set; }

    public string Version { get; internal set; }

    public string Location { get; internal set; }

    public int Priority { get; internal set; }

    public bool IsLocked { get; internal set; }

    /// <summary>
    /// Returns a read-only wrapper over the live list, so later AddTag calls show through it;
    /// AddTag does not filter duplicates or null.
    /// </summary>
    public IReadOnlyList<string> Tags => tags.AsReadOnly();

    internal void AddTag(string tag)
    {
        tags.Add(tag);
    }

    public VHelper.LegacyRbc.GlobalSettings GlobalSettings { get; } = new VHelper.LegacyRbc.GlobalSettings();

    public PriceSeries Discharge { get; } = new PriceSeries();

    public SimulationBuffers Storage { get; } = new SimulationBuffers();

    public ConflictMatrix Signals { get; } = new ConflictMatrix();

    public ConflictMatrixHolder Crossings { get; } = new ConflictMatrixHolder();

    public TimeBucketBuffers Corridors { get; } = new TimeBucketBuffers();

    public GridData Forecasts { get; } = new GridData();

    public DetectorBuffers Demand { get; } = new DetectorBuffers();

    public SlotTable Tolerances { get; } = new SlotTable();

    public BinCountSet Traffic { get; } = new BinCountSet();

    public LinkIndexTable Timing { get; } = new LinkIndexTable();

    public PhaseState Incidents { get; } = new PhaseState();

    public PhaseBuffers Routes { get; } = new PhaseBuffers();

    public FlagCollection Vehicles { get; } = new FlagCollection();

    public VehicleCodeTable Speeds { get; } = new VehicleCodeTable();

    public SignalPlanData Weather { get; } = new SignalPlanData();

    public Margins Events { get; } = new Margins();

    public SignalTimingState Lanes { get; } = new SignalTimingState();

    public SegmentBuffers Signs { get; } = new SegmentBuffers();

    public PhaseStateBuffers Costs { get; } = new PhaseStateBuffers();

    public PortBuffer Sensors { get; } = new PortBuffer();

    public PhaseTimingData Reports { get; } = new PhaseTimingData();

    public SignalTimingCalculator PatternOne => patterns[0];

    public SignalTimingCalculator PatternTwo => patterns[1];

    public SignalTimingCalculator PatternThree => patterns[2];

    public SignalTimingCalculator PatternFour => patterns[3];

    public SignalTimingCalculator PatternFive => patterns[4];

    public SignalTimingCalculator PatternSix => patterns[5];

    public SignalTimingCalculator PatternSeven => patterns[6];

    public SignalTimingCalculator PatternEight => patterns[7];

    /// <summary>
    /// Accepts 1 through 8 and subtracts one for the array index: 3 returns patterns[2], the same
    /// object as PatternThree, while 0 or 9 throws ArgumentOutOfRangeException.
    /// </summary>
    public SignalTimingCalculator GetPattern(int patternNumber)
    {
        if (patternNumber < 1 || patternNumber > 8)
        {
            throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924495593));
        }
        return patterns[patternNumber - 1];
    }
}
