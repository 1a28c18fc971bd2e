/*
 * Runs an iterative user-equilibrium traffic assignment on the builder's graph. Starting flows
 * come from an all-or-nothing loading of each zone's demand onto shortest-path trees, unless
 * IsInitialGraph says the current flows should be kept. Each iteration computes the gap and loads
 * every zone's demand onto new shortest paths as auxiliary flow in each link's slack. It then
 * bisects for a step alpha that blends that auxiliary flow with the link's GetDelay value, and
 * sets costs again. The loop ends on a small gap, an elapsed-time limit, the iteration cap or
 * cancellation.
 */
using QuickGraph;
using QuickGraph.Algorithms;
using QuickGraph.Algorithms.Observers;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using VHelper;

internal sealed class DynamicUserEquilibrium : IProgressWorker
{
    private TrafficAssignment Builder { get; set; }
	private int MaxNumber { get; set; } = Int32.MaxValue;
    /// <summary>
    /// Time limit in seconds: the loop stops once the elapsed time read at the start of an
    /// iteration reaches this value, 7200 by default.
    /// </summary>
    private double Accuracy { get; set; } = 7200.0;
    /// <summary>
    /// The loop breaks only when the computed gap falls strictly below this value.
    /// </summary>
    private double GapLowerLimit { get; set; } = 0.0;
    private UserCostCalculationMethod Method { get; set; } = UserCostCalculationMethod.BPR;
    public int CurrentNumber { get; set; } = 0;
    public bool IsConvergent { get; set; } = false;
    /// <summary>
    /// When true, StartIterative keeps the current link flows instead of running
    /// InitializeLinkFlowAndTime first.
    /// </summary>
    private bool IsInitialGraph { get; set; } = false;
    /// <summary>
    /// Number of bisection halvings in GetBestAlpha; 11 steps narrow alpha in [0, 1] to an interval
    /// of 1/2048.
    /// </summary>
    private long AlphaSteps { get; set; } = 11;
    private RelativeGapType RelGapType { get; set; } = RelativeGapType.RootShortestTime;
	#region Constructor
	public DynamicUserEquilibrium(TrafficAssignment builder, int maximumNumberForIterative)
	{
		SetBuilder(builder);

		SetMaxNumber(maximumNumberForIterative);
	}

	private TrafficAssignment GetBuilder()
	{
		return this.Builder;
	}

	private void SetBuilder(TrafficAssignment builder)
	{
		this.Builder = builder;
	}

	private int GetMaxNumber()
	{
		return this.MaxNumber;
	}

	private void SetMaxNumber(int maxNumber)
	{
		this.MaxNumber = maxNumber;
	}

	private double GetAccuracy()
	{
		return this.Accuracy;
	}

	private void SetAccucary(double accuracy)
	{
		this.Accuracy = accuracy;
	}

	private double GetGapLowerLimit()
	{
		return this.GapLowerLimit;
	}

	private void SetGapLowerLimit(double gapLowerLimit)
	{
		this.GapLowerLimit = gapLowerLimit;
	}

	private UserCostCalculationMethod GetMethod()
	{
		return this.Method;
	}

	private void SetMethod(UserCostCalculationMethod method)
	{
		this.Method = method;
	}

	public bool GetIsInitalGraph()
	{
		return this.IsInitialGraph;
	}

	public void SetIsInitialGraph(bool isInitialGraph)
	{
		this.IsInitialGraph = isInitialGraph;
	}

	public long GetAlphaSteps()
	{
		return this.AlphaSteps;
	}

	public void SetAlphaSteps(long alphaSteps)
	{
		this.AlphaSteps = alphaSteps;
	}

	public RelativeGapType GetRelGapType()
	{
		return this.RelGapType;
	}

	public void SetRelGapType(RelativeGapType relGapType)
	{
		this.RelGapType = relGapType;
	}
	#endregion 

	/// <summary>
	/// Builds the starting flows: flows are reset and costs set to free flow, then every zone's
	/// demand is added to Flow along its shortest-path tree. Zones are read from ZoneIds at indices
	/// 1 through GetZoneCount inclusive.
	/// </summary>
	public void InitializeLinkFlowAndTime()
	{
		GetBuilder().ResetFlows();
		GetBuilder().ResetCostsToFreeFlow();
		int i = 1;
		while (i <= GetBuilder().GetZoneCount())
		{
			// Costs are set again before each zone is loaded, after earlier zones have already
			// added their flow.
			GetBuilder().SetCostsByMode(CostFunctionKind.Default);
			GetAON(GetBuilder().ZoneIds[i], false);
			i++;
		}
	}

	/// <summary>
	/// Builds one shortest-path tree from the zone's node, weighting links by ComputeCost and
	/// skipping links whose Speed is not positive. It then adds demand[j, i] to each link on the
	/// path to every other zone i, where j is the origin's position in ZoneIds. With
	/// isUpdatingBackup the demand goes into the link's slack as auxiliary flow, otherwise straight
	/// into Flow. The origin's own entry is skipped.
	/// </summary>
	public void GetAON(long zoneId, bool isUpdatingBackup) //Get minimum cost path tree rooted at zone "zoneId"
	{
		IDictionary<NetworkNode, TaggedEdge<NetworkNode, Link2>> predecessors;
		int j;
		VertexPredecessorRecorderObserver<NetworkNode, TaggedEdge<NetworkNode, Link2>> vertexPredecessorRecorderObserver;
		Func<TaggedEdge<NetworkNode, Link2>, double> linkCostCalculation     //Cost Function
			= o => o.Tag.ComputeCost(CostFunctionKind.Default, false);

		var tree = new FilteredDijkstraShortestPathAlgorithm
			<NetworkNode, TaggedEdge<NetworkNode, Link2>>(GetBuilder().GetGraph(), linkCostCalculation, p => p.Tag.Speed > 0);
		var distObserver = new VertexDistanceRecorderObserver
						   <NetworkNode, TaggedEdge<NetworkNode, Link2>>(linkCostCalculation);
		vertexPredecessorRecorderObserver
				   = new VertexPredecessorRecorderObserver
					 <NetworkNode, TaggedEdge<NetworkNode, Link2>>();

		using (distObserver.Attach(tree))
		using (vertexPredecessorRecorderObserver.Attach(tree))
		{
			tree.Compute(GetBuilder().GetNodeLookup()[zoneId]);

			j = GetBuilder().ZoneIds.IndexOf(zoneId);

			predecessors = vertexPredecessorRecorderObserver.VertexPredecessors;

			for (int i = 1; i <= GetBuilder().GetZoneCount(); i++)
			{
				long item = GetBuilder().ZoneIds[i];

				if (i != j)
				{
					IEnumerable<TaggedEdge<NetworkNode, Link2>> edges;

					// TryGetPath follows the recorded predecessors back to the root and fails when
					// the destination was not reached, for example when it lies beyond zero-speed
					// links; such pairs load nothing.
					if (predecessors.TryGetPath(GetBuilder().GetNodeLookup()[item], out edges))
					{
						foreach (var edge in edges)
						{
							if (isUpdatingBackup)
							{
								Link2 link = edge.Tag;
								link.SetSlack(link.GetSlack() + GetBuilder().GetDemandMatrix()[j, i]);
							}
							else
							{
								edge.Tag.Flow += GetBuilder().GetDemandMatrix()[j, i];
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Each pass checks cancellation, reports progress, and records the gap with elapsed seconds,
	/// stopping if the gap is below GapLowerLimit. Otherwise it saves flows, clears tag values,
	/// loads all zones as auxiliary flow, line-searches the new flows and sets costs again.
	/// </summary>
	public void StartIterative(IProgress<int> progress, //Iterative calculation of traffic assignment. Change the flow of all links
							   System.Threading.CancellationToken cancellationtoken,
							   bool isIgnoringProgress = false, List<GapTime> gapTimeInfo = null)
	{
		int number = 0;
		double shortestTime = 0.0;

		System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();   //Stopwatch

		if (!GetIsInitalGraph())
			InitializeLinkFlowAndTime();

		do                      //Start WHILE
		{
			number++;

			cancellationtoken.ThrowIfCancellationRequested();

			if (!isIgnoringProgress && GetMaxNumber() > 0)
			{
				// Progress is a percentage of the iteration cap in integer arithmetic: iteration
				// 10 of 50 reports 20. A cap of zero or less suppresses reporting.
				progress?.Report((number * 100) / GetMaxNumber());
			}

			// Elapsed time is read before this iteration's work, so both the recorded time and the
			// time-limit check use the moment the iteration began.
			shortestTime = sw.ElapsedMilliseconds / 1000.0; 

			double gap = GetBuilder().ComputeGap(Method);

			if (gapTimeInfo != null)
			{
				GapTime info = new GapTime()
				{
					Gap = gap,
					Time = shortestTime
				};
				gapTimeInfo.Add(info);
			}

			if (gap < GetGapLowerLimit()) //Stop calculation if Gap value is small
				break;

			// SaveFlows and ZeroTagValues run before the auxiliary loading that adds into slack,
			// which GetBestAlpha then blends with GetDelay.
			GetBuilder().SaveFlows();
			GetBuilder().ZeroTagValues();

			for (int i = 1; i <= GetBuilder().GetZoneCount(); i++)
			{
				cancellationtoken.ThrowIfCancellationRequested();
				GetAON(GetBuilder().ZoneIds[i], true);
			}

			UpdateLinkFlow();

			// Costs are set again after the flows change, ahead of the next gap computation and
			// the next shortest-path trees.
			GetBuilder().SetCostsByMode(CostFunctionKind.Default);

		} while (shortestTime < GetAccuracy() && number < GetMaxNumber());  //End WHILE
	}

	/// <summary>
	/// Only the RootShortestTime gap type runs the line search, which leaves every link's Flow at
	/// the chosen blend. Any other type changes no flow and returns -1.0. StartIterative ignores
	/// the returned value.
	/// </summary>
	public double UpdateLinkFlow()
	{
		double alpha;

		if (GetRelGapType() == RelativeGapType.RootShortestTime)
		{
			alpha = GetBestAlpha();
		}
		else
		{
			alpha = -1.0;
		}

		return alpha;
	}

	/// <summary>
	/// Bisection on alpha in [0, 1]. Each step sets every link's Flow to alpha times its slack plus
	/// (1 - alpha) times its GetDelay value, then sums ComputeCost times (slack - delay). A
	/// positive sum means the step is too long, so the upper bound drops; otherwise the lower bound
	/// rises. The first trial is 0.5; if its sum is positive the next is 0.25, else 0.75.
	/// </summary>
	public double GetBestAlpha()
	{
		double alpha = 0.0;
		int i;
		double upper;
		double lower = 0.0;

		upper = 1.0;
		i = 0;
		while (i < GetAlphaSteps())
		{
			alpha = (upper + lower) / 2.0;

			double diff = 0.0;

			foreach (var item in GetBuilder().GetGraph().Edges)
			{
				item.Tag.Flow = alpha * item.Tag.GetSlack()
								+ (1 - alpha) * item.Tag.GetDelay();

				diff = diff + item.Tag.ComputeCost(CostFunctionKind.Default, false)
							  * (item.Tag.GetSlack() - item.Tag.GetDelay());
			}

			if (diff > 0)
				upper = alpha;
			else
				lower = alpha;

			i++;
		}

		// The returned alpha is the last midpoint tried and matches the Flow left on every link.
		// With AlphaSteps of zero, no flow changes and 0.0 is returned.
		return alpha;
	}
}
