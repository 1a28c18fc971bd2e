/*
 * Holds one mutable set of signal-related settings: scalar timings and gaps, several double
 * matrices, per-index arrays of values, bounds and flags, and references to a ContextHolder, an
 * AnalysisResult and a list of OptionalValueSet. Every member is a plain getter and setter pair
 * with no validation or cross-field checks, so callers that fill it must keep it consistent, for
 * example start before end or arrays of matching length. The only derived read is
 * GetEffectiveBounds, which prefers the raw values array and falls back to the lower bounds.
 * Arrays, matrices and the list are stored and returned by reference, so a caller that edits a
 * returned array changes what every other reader sees.
 */
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Only this assembly can create or read it, and the constructor sets nothing, so every array,
/// matrix and reference starts null until its setter is called.
/// </summary>
internal sealed class SignalParameters
{
	internal int GetPhaseCount()
	{
		return this.phaseCount;
	}

	/// <summary>
	/// Stores the value as given; a negative count is not rejected, and no array is resized to
	/// match it.
	/// </summary>
	internal void SetPhaseCount(int value)
	{
		this.phaseCount = value;
	}

	internal bool GetIsActive()
	{
		return this.isActive;
	}

	internal void SetIsActive(bool value)
	{
		this.isActive = value;
	}

	internal double GetMultiplier()
	{
		return this.multiplier;
	}

	internal void SetMultiplier(double value)
	{
		this.multiplier = value;
	}

	internal double GetStartTime()
	{
		return this.startTime;
	}

	internal void SetStartTime(double value)
	{
		this.startTime = value;
	}

	internal double GetEndTime()
	{
		return this.endTime;
	}

	/// <summary>
	/// No check ties the end time to the start time, so an end earlier than the start is stored
	/// unchanged.
	/// </summary>
	internal void SetEndTime(double value)
	{
		this.endTime = value;
	}

	internal double[,] GetDemandMatrix()
	{
		return this.demandMatrix;
	}

	/// <summary>
	/// Keeps the caller's matrix instance rather than a copy, so later edits to that array show
	/// through here, and GetDemandMatrix hands out the same instance.
	/// </summary>
	internal void SetDemandMatrix(double[,] value)
	{
		this.demandMatrix = value;
	}

	internal double[,] GetCapacityMatrix()
	{
		return this.capacityMatrix;
	}

	internal void SetCapacityMatrix(double[,] value)
	{
		this.capacityMatrix = value;
	}

	internal string GetLabel()
	{
		return this.label;
	}

	internal void SetLabel(string value)
	{
		this.label = value;
	}

	internal ContextHolder GetProfile()
	{
		return this.profile;
	}

	internal void SetProfile(ContextHolder value)
	{
		this.profile = value;
	}

	internal double[,] GetFlowMatrix()
	{
		return this.flowMatrix;
	}

	internal void SetFlowMatrix(double[,] value)
	{
		this.flowMatrix = value;
	}

	internal double[,] GetSpeedMatrix()
	{
		return this.speedMatrix;
	}

	internal void SetSpeedMatrix(double[,] value)
	{
		this.speedMatrix = value;
	}

	internal AnalysisResult GetNetwork()
	{
		return this.network;
	}

	internal void SetNetwork(AnalysisResult value)
	{
		this.network = value;
	}

	internal double GetMinGap()
	{
		return this.minGap;
	}

	internal void SetMinGap(double value)
	{
		this.minGap = value;
	}

	internal double GetMaxGap()
	{
		return this.maxGap;
	}

	/// <summary>
	/// minGap and maxGap are set independently, so a maximum below the minimum is accepted.
	/// </summary>
	internal void SetMaxGap(double value)
	{
		this.maxGap = value;
	}

	internal double[] GetWeights()
	{
		return this.weights;
	}

	internal void SetWeights(double[] value)
	{
		this.weights = value;
	}

	internal double[] GetOffsets()
	{
		return this.offsets;
	}

	internal void SetOffsets(double[] value)
	{
		this.offsets = value;
	}

	internal double?[] GetLowerBounds()
	{
		return this.lowerBounds;
	}

	/// <summary>
	/// Nullable elements let single slots be left without a value while the array itself exists.
	/// </summary>
	internal void SetLowerBounds(double?[] value)
	{
		this.lowerBounds = value;
	}

	internal double?[] GetUpperBounds()
	{
		return this.upperBounds;
	}

	internal void SetUpperBounds(double?[] value)
	{
		this.upperBounds = value;
	}

	internal double?[] GetRawValues()
	{
		return this.rawValues;
	}

	internal void SetRawValues(double?[] value)
	{
		this.rawValues = value;
	}

	/// <summary>
	/// Falls back per array, not per element: a non-null rawValues is returned whole even when some
	/// of its slots are null, and only a null rawValues yields lowerBounds. Example: raw {null, 5}
	/// with lower {1, 2} gives {null, 5}; raw null gives {1, 2}; both null gives null.
	/// </summary>
	internal double?[] GetEffectiveBounds()
	{
		return this.GetRawValues() ?? this.GetLowerBounds();
	}

	internal double?[] GetScaledValues()
	{
		return this.scaledValues;
	}

	internal void SetScaledValues(double?[] value)
	{
		this.scaledValues = value;
	}

	internal double?[] GetLastValues()
	{
		return this.lastValues;
	}

	internal void SetLastValues(double?[] value)
	{
		this.lastValues = value;
	}

	internal double?[] GetTargetValues()
	{
		return this.targetValues;
	}

	internal void SetTargetValues(double?[] value)
	{
		this.targetValues = value;
	}

	/// <summary>
	/// Nothing links this array's length to the other per-index arrays, so code that indexes them
	/// together must keep the lengths equal.
	/// </summary>
	internal bool[] GetEnabledFlags()
	{
		return this.enabledFlags;
	}

	internal void SetEnabledFlags(bool[] value)
	{
		this.enabledFlags = value;
	}

	internal double?[] GetTolerances()
	{
		return this.tolerances;
	}

	internal void SetTolerances(double?[] value)
	{
		this.tolerances = value;
	}

	internal double GetScale()
	{
		return this.scale;
	}

	internal void SetScale(double value)
	{
		this.scale = value;
	}

	internal double GetShift()
	{
		return this.shift;
	}

	internal void SetShift(double value)
	{
		this.shift = value;
	}

	internal bool GetIsLocked()
	{
		return this.isLocked;
	}

	internal void SetIsLocked(bool value)
	{
		this.isLocked = value;
	}

	internal double GetPrecision()
	{
		return this.precision;
	}

	internal void SetPrecision(double value)
	{
		this.precision = value;
	}

	internal double?[] GetSampleValues()
	{
		return this.sampleValues;
	}

	internal void SetSampleValues(double?[] value)
	{
		this.sampleValues = value;
	}

	/// <summary>
	/// Returns the list instance itself, so adding or removing entries through it changes this
	/// object's contents; it is null until SetEntries is called.
	/// </summary>
	internal List<OptionalValueSet> GetEntries()
	{
		return this.entries;
	}

	internal void SetEntries(List<OptionalValueSet> value)
	{
		this.entries = value;
	}

	internal double[] GetCoefficients()
	{
		return this.coefficients;
	}

	internal void SetCoefficients(double[] value)
	{
		this.coefficients = value;
	}

	internal double[] GetResiduals()
	{
		return this.residuals;
	}

	internal void SetResiduals(double[] value)
	{
		this.residuals = value;
	}

	/// <summary>
	/// Null means no minimum has been set, which is different from a stored 0.
	/// </summary>
	internal double? GetMinimum()
	{
		return this.minimum;
	}

	internal void SetMinimum(double? value)
	{
		this.minimum = value;
	}

	internal double? GetMaximum()
	{
		return this.maximum;
	}

	internal void SetMaximum(double? value)
	{
		this.maximum = value;
	}

	internal double? GetThreshold()
	{
		return this.threshold;
	}

	internal void SetThreshold(double? value)
	{
		this.threshold = value;
	}

	internal double GetTimeStep()
	{
		return this.timeStep;
	}

	internal void SetTimeStep(double value)
	{
		this.timeStep = value;
	}

	internal double GetHorizon()
	{
		return this.horizon;
	}

	internal void SetHorizon(double value)
	{
		this.horizon = value;
	}

	internal double GetDiscount()
	{
		return this.discount;
	}

	internal void SetDiscount(double value)
	{
		this.discount = value;
	}

	internal double GetGrowthRate()
	{
		return this.growthRate;
	}

	internal void SetGrowthRate(double value)
	{
		this.growthRate = value;
	}

	internal double GetDecayRate()
	{
		return this.decayRate;
	}

	internal void SetDecayRate(double value)
	{
		this.decayRate = value;
	}

	/// <summary>
	/// DebuggerBrowsable with Never keeps each backing field out of the debugger's variable
	/// windows.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int phaseCount;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool isActive;

	/// <summary>
	/// multiplier is the only field with an initializer, 1.0; every other double starts at 0 and
	/// every bool at false until set.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double multiplier = 1.0;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double startTime;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double endTime;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double[,] demandMatrix;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double[,] capacityMatrix;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private string label;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private ContextHolder profile;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double[,] flowMatrix;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double[,] speedMatrix;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private AnalysisResult network;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double minGap;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double maxGap;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double[] weights;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double[] offsets;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double?[] lowerBounds;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double?[] upperBounds;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double?[] rawValues;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double?[] scaledValues;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double?[] lastValues;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double?[] targetValues;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool[] enabledFlags;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double?[] tolerances;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double scale;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double shift;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool isLocked;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double precision;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double?[] sampleValues;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private List<OptionalValueSet> entries;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double[] coefficients;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double[] residuals;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double? minimum;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double? maximum;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double? threshold;

	/// <summary>
	/// timeStep, horizon, discount, growthRate and decayRate are plain doubles with no range
	/// checks, so zero or negative values are stored unchanged.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double timeStep;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double horizon;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double discount;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double growthRate;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double decayRate;
}
