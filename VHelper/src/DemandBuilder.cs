/*
 * Validates demand requests and turns a loaded network's computed demand into a report.
 * BuildDemandResult converts the analysis period into hours and copies in vehicle types, per-link
 * volumes and the totals of non-partial routes. It then calls BuildCountComparison, which writes
 * counted traffic and GEH values back onto the same link entries and adds summary counts. Warnings
 * are added to the caller's list, and every reported number passes through Round.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using VHelper;
using VHelper.Api;

internal static class DemandBuilder
{
    /// <summary>
    /// Returns the file path from InputHelpers.ValidateFilePath once the times pass the checks
    /// below.
    /// </summary>
    internal static string ValidateDemandRequest(DemandRequest request)
    {
        if (request == null) throw new ArgumentNullException(nameof(request));
        var path = InputHelpers.ValidateFilePath(request.NetworkPath);
        // The times are nullable, and a null value fails the less-than test, so a missing time is
        // allowed and only a negative one throws.
        if (request.StartTime < 0 || request.EndTime < 0)
            throw new ArgumentException("Times must be non-negative seconds since midnight.");
        // The order check runs only when both times are present. An equal start and end throws as
        // well.
        if (request.StartTime.HasValue && request.EndTime.HasValue && request.EndTime <= request.StartTime)
            throw new ArgumentException("end_time must be greater than start_time.");
        return path;
    }

    /// <summary>
    /// Opens the network with its project read-only, calculates the demand for the request's window
    /// (the project's working period and input end when left out) and reports it. The project's
    /// own demand settings hold where the request's options are left out.
    /// </summary>
    internal static DemandResult Calculate(DemandRequest request, Action<string> progress, CancellationToken cancellation)
    {
        var path = ValidateDemandRequest(request);
        var messages = new List<OptionEntry>();
        var app = VHelperFileLoader.LoadProject(path, progress, messages);
        cancellation.ThrowIfCancellationRequested();
        var network = app.network;
        var file = app.vhelperFile ?? new VHelperFile();
        var options = ResolveSettings(file, request.Options);
        var start = request.StartTime ?? file.WorkingPeriodStartTime;
        var end = request.EndTime ?? file.InputEndTime;
        if (end <= start)
            throw new ArgumentException("end_time must be greater than start_time.");
        var period = RoutingBuilder.BuildRouting(network, start, end);
        var routings = RoutingBuilder.BuildRoutings(network, period, options);
        progress?.Invoke("Calculating demand");
        if (file.CalcVolumeBySegment)
            network.RunSegmentVolumeCalculation(period, routings, null, cancellation, options);
        else
            network.RunVolumeCalculation(period, routings, null, cancellation, options);
        var warnings = messages.Select(entry => entry.name).ToList();
        return BuildDemandResult(app, period, options, warnings);
    }

    /// <summary>
    /// Starts from the file's settings and overrides a flag only when the matching option has a
    /// value. Null options keep every file setting.
    /// </summary>
    private static FileOptions2 ResolveSettings(VHelperFile file, DemandSettings options)
    {
        var settings = FileOptions2.FromFile(file);
        if (options?.ConsiderPartialRoutes.HasValue == true)
            settings.ConsiderPartialRoute = options.ConsiderPartialRoutes.Value;
        if (options?.IncludeParkingDemand.HasValue == true)
            settings.CalculateParkingDemand = options.IncludeParkingDemand.Value;
        if (options?.DiscardUndecidedVolumes.HasValue == true)
            settings.DiscardUndecidedVolumes = options.DiscardUndecidedVolumes.Value;
        return settings;
    }

    internal static DemandResult BuildDemandResult(
        NetworkImportSettings app,
        SignalTimings period,
        FileOptions2 options,
        List<string> warnings)
    {
        var network = app.network;
        // Period length in hours. For example, 0 to 1800 seconds gives 0.5, so a volume of 150 is
        // reported as 300 per hour. With equal bounds, hours is 0 and the per-hour division yields
        // infinity or NaN.
        double hours = (period.GetMaxGreen() - period.GetMinGreen()) / 3600.0;
        var understated = new HashSet<long>(network.DemandVolumeUnderstatedLinkIDs);
        var result = new DemandResult
        {
            NetworkPath = app.fileName,
            VissimVersion = network.VissimVersion + " / " + network.NetworkVersion,
            ProjectSettingsFound = app.overwrite,
            Period = new DemandPeriod
            {
                StartTime = period.GetMinGreen(),
                EndTime = period.GetMaxGreen(),
                StaticRoutingStart = period.GetExtension(),
                PartialRoutingStart = period.GetYieldTime(),
                ParkingRoutingStart = period.GetRedClearance()
            },
            Options = new DemandSettings
            {
                ConsiderPartialRoutes = options.ConsiderPartialRoute,
                IncludeParkingDemand = options.CalculateParkingDemand,
                DiscardUndecidedVolumes = options.DiscardUndecidedVolumes
            },
            Complete = network.DemandVolumeWarning == null,
            // An input's volume is per hour; the vehicles it lets in are those of its interval's part
            // inside the period.
            InputVehicles = Round(network.VehicleInputs.Values.Sum(input => input.Volume * Math.Max(0, Math.Min(input.EndTime, period.GetMaxGreen()) - Math.Max(input.StartTime, period.GetMinGreen())) / 3600.0)),
            // The solver's messages stand on the network's issue list (AssignmentRunner.RunAssignmentCore),
            // each with its type as the kind.
            Diagnostics = network.ErrorMessages.Select(issue => new DemandDiagnostic { Item = issue.Item, Message = issue.Description, Kind = issue.ActionOrOutcome, RelatedLinkIds = issue.GetLinkIds()?.ToList() ?? new List<long>() }).ToList(),
            Warnings = warnings
        };
        // Vehicle type IDs become invariant-culture strings, so the keys do not depend on the
        // machine's locale.
        foreach (var type in network.VehicleTypes.OrderBy(type => type.ID))
            result.VehicleTypes[type.ID.ToString(CultureInfo.InvariantCulture)] = type.Name ?? string.Empty;

        // Links are ordered by ID. Links with no demand data use an empty VehicleVolumes object
        // instead of failing. Calculated by segment, a link's demand is its busiest segment's, as
        // the window reads it (DemandBuilder2.GetLinkDemandVolume).
        foreach (var link in network.LinkConnectorsDict.Values.OrderBy(link => link.ID))
        {
            var volume = (network.DemandVolumeCalculatedBySegment ? link.GetVolumeByKey().Values.OrderByDescending(segment => segment.TotalVolume).FirstOrDefault() : link.DemandVolumeByVehicleType) ?? new VehicleVolumes();
            result.Links.Add(new LinkDemand
            {
                Id = link.ID,
                Kind = link is SegmentProfile ? "connector" : "link",
                Name = link.Name ?? string.Empty,
                Volume = Round(volume.TotalVolume),
                VolumePerHour = Round(volume.TotalVolume / hours),
                VolumeByVehicleType = volume.VolumebyVehicleType
                    .Where(row => row.Key != 0)
                    .OrderBy(row => row.Key)
                    .ToDictionary(row => row.Key.ToString(CultureInfo.InvariantCulture), row => Round(row.Value)),
                Understated = understated.Contains(link.ID)
            });
        }

        // Partial routes are dropped, and the rest are sorted by ordinal string comparison so the
        // output order is stable across cultures.
        result.StaticRoutes = network.PassByComboVolumeDict
            .Where(route => route.Key.Type != RoutingEnums.ZoneType.Partial)
            .OrderBy(route => route.Key.ToString(), StringComparer.Ordinal)
            .Select(route => new RouteDemand
            {
                Id = route.Key.ToString(),
                Volume = Round(route.Value.TotalVolume)
            })
            .ToList();

        // Shares result.Links and result.Warnings, so the comparison adds Count and Geh to the
        // report's own link entries.
        result.CountComparison = BuildCountComparison(network, period, result.Links, result.Warnings);
        return result;
    }

    internal static CountComparison BuildCountComparison(
        VISSIMNetwork network,
        SignalTimings period,
        List<LinkDemand> links,
        List<string> warnings)
    {
        int start = period.GetMinGreen();
        int end = period.GetMaxGreen();
        double hours = (end - start) / 3600.0;
        // Returns null when the network has no link connectors, or, after adding a warning, when
        // the window does not cover whole hours.
        if (!TrafficStatistics.HasAnyLinkConnector(network)) return null;
        if (!TrafficStatistics.IsWholeHours(start, end))
        {
            warnings.Add("count_comparison detection window does not match a pretabulated count interval");
            return null;
        }

        var comparison = new CountComparison();
        var gehs = new List<double>();
        foreach (var link in links)
        {
            // Links without counted values are skipped and keep a null Count and Geh.
            var counts = TrafficStatistics.HourlyValues(network.GetRoad(link.Id), start, end);
            if (counts == null) continue;
            double count = counts.Sum();
            link.Count = count;
            // Compares hourly rates, not window totals. Over a two-hour window, a volume of 400
            // and a count of 360 compare as 200 and 180.
            link.Geh = Round(TrafficStatistics.SymmetricDivergence(link.Volume / hours, count / hours));
            gehs.Add(link.Geh.Value);
            comparison.Compared++;
            comparison.TotalCount += count;
            comparison.TotalDemand += link.Volume;
        }
        (comparison.GehBelow5, comparison.Geh5To10, comparison.Geh10OrMore) = TrafficStatistics.CountSpeedBuckets(gehs);
        // If no link was compared, the method adds a warning and returns null instead of an empty
        // comparison.
        if (comparison.Compared == 0)
        {
            warnings.Add(string.Format(CultureInfo.InvariantCulture,
                "count_comparison matched no renderable links for {0}-{1}", start, end));
            return null;
        }
        // For example, 8 links in GehBelow5 out of 10 compared gives 80.
        comparison.PercentGehBelow5 = Round(100.0 * comparison.GehBelow5 / comparison.Compared);
        comparison.TotalCount = Round(comparison.TotalCount);
        comparison.TotalDemand = Round(comparison.TotalDemand);
        return comparison;
    }

    /// <summary>
    /// Rounds to two decimal places with Math.Round's default midpoint rule, which rounds halves to
    /// the even digit; 12.3456 becomes 12.35.
    /// </summary>
    private static double Round(double value)
    {
        return Math.Round(value, 2);
    }
}
