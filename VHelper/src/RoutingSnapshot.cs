/*
 * The snapshot's constructor: the static assignment hands over its timings, options and result
 * maps, and each map is copied into a read-only one, so later changes to the solver's maps do not
 * reach the snapshot.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VHelper;

public sealed partial class RoutingSnapshot
{
	internal RoutingSnapshot(SignalTimings timings, CountingOptions options, Dictionary<long, Dictionary<int, double>> linkVolumes,
		Dictionary<long, IReadOnlyList<DistanceProfile>> linkVehicles, Dictionary<int, double> inputVolumes, Dictionary<int, double> exitedVolumes,
		Dictionary<int, double> lostVolumes, List<TemplateReference> messages, int processedSteps, Dictionary<int, double> discardedVolumes,
		GlobalSettings2 odmeResult, Dictionary<long, Dictionary<string, Dictionary<int, double>>> linkVolumesByLabel,
		Dictionary<long, Dictionary<int, double>> decisionVolumes, Dictionary<long, Dictionary<int, double>> bypassVolumes,
		Dictionary<RouteKey, Dictionary<int, double>> routeVolumes, Dictionary<RouteKey, Dictionary<int, double>> completedRouteVolumes,
		IEnumerable<long> ambiguousLinks)
	{
		minGreen = timings.GetMinGreen();
		maxGreen = timings.GetMaxGreen();
		extension = timings.GetExtension();
		yieldTime = timings.GetYieldTime();
		redClearance = timings.GetRedClearance();
		relaxed = options.GetUseBestRoute();
		strict = options.GetValidateLinks();
		unroutedPolicy = options.GetUnroutedChoice();
		countingMode = options.GetWholeLinkCounting();
		this.linkVolumes = ToReadOnlyVolumeMap(linkVolumes);
		turningVolumes = new ReadOnlyDictionary<long, IReadOnlyDictionary<string, IReadOnlyDictionary<int, double>>>(linkVolumesByLabel.ToDictionary(
			link => link.Key, link => (IReadOnlyDictionary<string, IReadOnlyDictionary<int, double>>)new ReadOnlyDictionary<string, IReadOnlyDictionary<int, double>>(
				link.Value.ToDictionary(label => label.Key, label => ToReadOnlyVolumes(label.Value)))));
		periodVolumesA = ToReadOnlyVolumeMap(decisionVolumes);
		periodVolumesB = ToReadOnlyVolumeMap(bypassVolumes);
		routeVolumesA = ToReadOnlyVolumeMap(routeVolumes);
		routeVolumesB = ToReadOnlyVolumeMap(completedRouteVolumes);
		this.linkVehicles = new ReadOnlyDictionary<long, IReadOnlyList<DistanceProfile>>(new Dictionary<long, IReadOnlyList<DistanceProfile>>(linkVehicles));
		// Inflow is A and outflow C, as the assignment runner sums them.
		volumesA = ToReadOnlyVolumes(inputVolumes);
		volumesB = ToReadOnlyVolumes(lostVolumes);
		volumesC = ToReadOnlyVolumes(exitedVolumes);
		volumesD = ToReadOnlyVolumes(discardedVolumes);
		this.odmeResult = odmeResult;
		corridorRecords = messages.ToList().AsReadOnly();
		linkIds = ambiguousLinks.ToList().AsReadOnly();
		recordCount = processedSteps;
	}
}
