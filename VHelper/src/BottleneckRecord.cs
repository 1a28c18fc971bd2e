/*
 * Holds the working state of one bottleneck record. Single values are read and written through
 * paired Get and Set methods. The six lists have getters only, and each getter hands out the same
 * live instance, so callers fill and clear them in place. Two members compute results from this
 * state: HasValidSamples checks the sample list, and GetDischargeRatio divides the discharged
 * value by the total. A nested cache keeps the sample predicate delegate so it is built only once.
 */
using MapControl;
using Newtonsoft.Json;
using OsmSharp.API;
using QuickGraph;
using QuickGraph.Algorithms;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using VHelper;

#nullable disable
internal sealed partial class BottleneckRecord
{
  /// <summary>
  /// Every field is marked never browsable, so debugger variable windows hide these raw backing
  /// fields.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private int rank;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private long ticks;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private int lanes;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private double distance;
  /// <summary>
  /// The time fields are nullable, so an unset time stays null and is not confused with a real
  /// value of zero.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private long? startTime;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private long? endTime;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private double total;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private double? limit;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private int phase;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private bool isActive;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private long? delay;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private double? threshold;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private int step;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private CountStationSeries source;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private int level;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private bool isOpen;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private bool isClosed;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private long? timeout;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private double? weight;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private int index;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private bool isLocked;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private bool isReversed;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private double? minimum;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private double? maximum;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private double speed;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private double discharged;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private VHelper.BottleneckDischargeSource dischargeSource;
  /// <summary>
  /// This single DischargeOptions value is kept apart from the inbound and outbound lists; it
  /// starts null and changes only through SetCurrent.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private DischargeOptions current;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private bool isSelected;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private string label;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private BottleneckClass kind;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private bool isMerged;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private double? offset;
  /// <summary>
  /// GetMode returns QueueModel.Default until SetMode is first called.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private QueueModel mode = QueueModel.Default;
  /// <summary>
  /// The lists are readonly and created with the record, so they are never null and always the same
  /// instance. No setter exists, so changes are made by adding to or removing from the list a
  /// getter returns.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private readonly List<FilterOptions> samples = new List<FilterOptions>();
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private readonly List<DischargeOptions> inbound = new List<DischargeOptions>();
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private readonly List<DischargeOptions> outbound = new List<DischargeOptions>();
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private readonly List<MeasurementSample> segments = new List<MeasurementSample>();
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private readonly List<MeasurementSample> links = new List<MeasurementSample>();
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private readonly List<string> notes = new List<string>();

  internal QueueModel GetMode() => mode;

  internal void SetMode(QueueModel a) => mode = a;

  internal int GetRank() => rank;

  internal void SetRank(int a) => rank = a;

  internal long GetTicks() => ticks;

  internal void SetTicks(long a) => ticks = a;

  internal int GetLanes() => lanes;

  internal void SetLanes(int a) => lanes = a;

  internal double GetDistance() => distance;

  internal void SetDistance(double a) => distance = a;

  internal long? GetStartTime() => startTime;

  internal void SetStartTime(long? a) => startTime = a;

  internal long? GetEndTime() => endTime;

  internal void SetEndTime(long? a) => endTime = a;

  /// <summary>
  /// Returns the live list, not a copy, and HasValidSamples reads the samples through this getter.
  /// </summary>
  internal List<FilterOptions> GetSamples() => samples;

  internal double GetTotal() => total;

  internal void SetTotal(double a) => total = a;

  internal double? GetLimit() => limit;

  internal void SetLimit(double? a) => limit = a;

  internal int GetPhase() => phase;

  internal void SetPhase(int a) => phase = a;

  internal bool GetIsActive() => isActive;

  internal void SetIsActive(bool a) => isActive = a;

  internal long? GetDelay() => delay;

  internal void SetDelay(long? a) => delay = a;

  internal double? GetThreshold() => threshold;

  internal void SetThreshold(double? a) => threshold = a;

  internal int GetStep() => step;

  internal void SetStep(int a) => step = a;

  internal CountStationSeries GetSource() => source;

  internal void SetSource(CountStationSeries a) => source = a;

  internal int GetLevel() => level;

  internal void SetLevel(int a) => level = a;

  internal bool GetIsOpen() => isOpen;

  internal void SetIsOpen(bool a) => isOpen = a;

  internal bool GetIsClosed() => isClosed;

  internal void SetIsClosed(bool a) => isClosed = a;

  internal long? GetTimeout() => timeout;

  internal void SetTimeout(long? a) => timeout = a;

  internal double? GetWeight() => weight;

  internal void SetWeight(double? a) => weight = a;

  internal int GetIndex() => index;

  internal void SetIndex(int a) => index = a;

  internal bool GetIsLocked() => isLocked;

  internal void SetIsLocked(bool a) => isLocked = a;

  internal bool GetIsReversed() => isReversed;

  internal void SetIsReversed(bool a) => isReversed = a;

  internal double? GetMinimum() => minimum;

  internal void SetMinimum(double? a) => minimum = a;

  internal double? GetMaximum() => maximum;

  internal void SetMaximum(double? a) => maximum = a;

  internal double GetSpeed() => speed;

  internal void SetSpeed(double a) => speed = a;

  internal double GetDischarged() => discharged;

  internal void SetDischarged(double a) => discharged = a;

  internal VHelper.BottleneckDischargeSource GetDischargeSource() => dischargeSource;

  internal void SetDischargeSource(VHelper.BottleneckDischargeSource a) => dischargeSource = a;

  internal List<DischargeOptions> GetInbound() => inbound;

  internal DischargeOptions GetCurrent() => current;

  internal void SetCurrent(DischargeOptions a) => current = a;

  internal bool GetIsSelected() => isSelected;

  internal void SetIsSelected(bool a) => isSelected = a;

  internal string GetLabel() => label;

  internal void SetLabel(string a) => label = a;

  internal BottleneckClass GetKind() => kind;

  internal void SetKind(BottleneckClass a) => kind = a;

  internal List<DischargeOptions> GetOutbound() => outbound;

  /// <summary>
  /// Divides discharged by total and rounds to three decimals. Any total of zero or less gives 1.0,
  /// which also avoids dividing by zero. Example: discharged 45 and total 60 give 0.75, discharged
  /// 2 and total 3 give 0.667, and a total of 0 gives 1.0 whatever discharged holds.
  /// </summary>
  internal double GetDischargeRatio() => GetTotal() > 0.0 ? Math.Round(GetDischarged() / GetTotal(), 3) : 1.0;

  internal List<MeasurementSample> GetSegments() => segments;

  internal bool GetIsMerged() => isMerged;

  internal void SetIsMerged(bool a) => isMerged = a;

  internal List<MeasurementSample> GetLinks() => links;

  internal double? GetOffset() => offset;

  internal void SetOffset(double? a) => offset = a;

  internal List<string> GetNotes() => notes;

  [Serializable]
  private sealed partial class PredicateCache
  {
    /// <summary>
    /// Stays null until the first HasValidSamples call fills it, and is then shared by every
    /// record.
    /// </summary>
    public static Func<FilterOptions, bool> AllSamplesPredicate;
    /// <summary>
    /// This single instance supplies the Evaluate method behind the cached predicate.
    /// </summary>
    public static readonly PredicateCache Instance = new PredicateCache();
  }
}
