/*
 * Exposes the network entry points as thin wrappers. Each one checks the request, passes 0.1 to
 * AppInfo2.Report, then hands the request, the progress callback and the cancellation token to
 * NetworkFilterCatalog or NetworkEditHelpers. Each returns that result unchanged.
 */
using System;
using System.Collections.Generic;

namespace VHelper.Api;

/// <summary>Public entry points for inspecting and editing Vissim networks.</summary>
public static class NetworkApi
{
	/// <summary>Gets every object type the inspector can list.</summary>
	public static IReadOnlyList<string> ObjectTypes => NetworkFilterCatalog.GetCatalogNames();

	/// <summary>Summarizes the structure and demand of a Vissim network.</summary>
	public static NetworkSummary GetSummary(NetworkRequest request, Action<string> progress = null,
		System.Threading.CancellationToken cancellation = default)
	{
		// The null-conditional passes a null path when the request itself is null, so that case
		// reaches the path check instead of throwing here.
		InputHelpers.ValidateFilePath(request?.NetworkPath);
		AppInfo2.Report(0.1);
		return NetworkFilterCatalog.Summarize(request, progress, cancellation);
	}

	/// <summary>Lists network objects, optionally narrowed by type or id.</summary>
	public static ListObjectsResult ListObjects(ListObjectsRequest request, Action<string> progress = null,
		System.Threading.CancellationToken cancellation = default)
	{
		InputHelpers.ValidateFilePath(request?.NetworkPath);
		AppInfo2.Report(0.1);
		return NetworkFilterCatalog.List(request, progress, cancellation);
	}

	/// <summary>Applies a batch of edits to a network and optionally saves the result.</summary>
	public static EditNetworkResult EditNetwork(EditNetworkRequest request, Action<string> progress = null,
		System.Threading.CancellationToken cancellation = default)
	{
		// Validates the whole request through NetworkEditHelpers, instead of checking only the
		// network path as the read-only calls do.
		NetworkEditHelpers.ValidateRequest(request);
		AppInfo2.Report(0.1);
		return NetworkEditHelpers.Edit(request, progress, cancellation);
	}
}
