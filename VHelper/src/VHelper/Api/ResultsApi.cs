/*
 * Exposes the results entry points. Every method checks the request's network path and passes 0.1
 * to AppInfo2.Report. It then delegates to BottleneckCheckMapper, ResultProcessor or
 * CountFitCalculator, passing on the same progress callback and cancellation token.
 */
using System;
using System.Collections.Generic;

namespace VHelper.Api;

/// <summary>Public entry points for reading simulation results.</summary>
public static class ResultsApi
{
	/// <summary>Gets every readable result table.</summary>
	public static IReadOnlyList<string> ResultTypes => ResultProcessor.GetStageNames();

	/// <summary>Runs a static bottleneck analysis on a network.</summary>
	public static BottleneckCheckResult CheckBottlenecks(BottleneckCheckRequest request, Action<string> progress = null,
		System.Threading.CancellationToken cancellation = default)
	{
		// Only the network path is checked here; the other request fields reach
		// BottleneckCheckMapper as given.
		InputHelpers.ValidateFilePath(request?.NetworkPath);
		AppInfo2.Report(0.1);
		return BottleneckCheckMapper.Check(request, progress, cancellation);
	}

	/// <summary>Summarizes the result tables present in a network's results folder.</summary>
	public static ResultsOverview GetOverview(NetworkRequest request, Action<string> progress = null,
		System.Threading.CancellationToken cancellation = default)
	{
		InputHelpers.ValidateFilePath(request?.NetworkPath);
		AppInfo2.Report(0.1);
		return ResultProcessor.Overview(request, progress, cancellation);
	}

	/// <summary>Reads rows of one result type, optionally narrowed by run, object, or time.</summary>
	public static ResultsTable Read(ResultsRequest request, Action<string> progress = null,
		System.Threading.CancellationToken cancellation = default)
	{
		// Limit and Offset are not checked here, so ResultProcessor receives them exactly as sent.
		InputHelpers.ValidateFilePath(request?.NetworkPath);
		AppInfo2.Report(0.1);
		return ResultProcessor.Read(request, progress, cancellation);
	}

	/// <summary>Fits the simulated link volumes against a network's recorded counts.</summary>
	public static SimulationCountComparison CompareWithCounts(CountComparisonRequest request,
		Action<string> progress = null, System.Threading.CancellationToken cancellation = default)
	{
		// A null request reaches the path check as a null path through the null-conditional,
		// before CountFitCalculator ever sees it.
		InputHelpers.ValidateFilePath(request?.NetworkPath);
		AppInfo2.Report(0.1);
		return CountFitCalculator.Compare(request, progress, cancellation);
	}
}
