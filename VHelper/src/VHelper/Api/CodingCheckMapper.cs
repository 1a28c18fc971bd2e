/*
 * Runs Check Network (Ctrl+K) for VHelper.Api: opens the network and its project read-only, runs
 * the same coding checks as the program with the request's thresholds over the project's, and maps
 * each issue found into a CodingIssue with its category, location, related objects and proposed fix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using VHelper;
using VHelper.Api;

internal static class CodingCheckMapper
{
    internal static CodingCheckResult CheckCoding(CodingCheckRequest request, Action<string> progress, CancellationToken cancellation)
    {
        string path = InputHelpers.ValidateFilePath(request?.NetworkPath);
        AppInfo2.Verify(0.1);
        var messages = new List<OptionEntry>();
        NetworkImportSettings app = VHelperFileLoader.LoadProject(path, progress, messages);
        cancellation.ThrowIfCancellationRequested();
        VISSIMNetwork network = app.network;
        VHelperFile file = app.vhelperFile ?? new VHelperFile();

        // The request's thresholds replace the project's; those left out keep the project's.
        CheckSettingsSnapshot settings = CheckSettingsSnapshot.FromHelperFile(file);
        CodingCheckSettings options = request.Options ?? new CodingCheckSettings();
        settings.CheckRsaLinkLength = options.RsaMaxLinkLength ?? settings.CheckRsaLinkLength;
        settings.CheckRsaAngle = options.RsaMinTurnAngle ?? settings.CheckRsaAngle;
        settings.SpeedConCriticalDistance = options.DsdCheckDistance ?? settings.SpeedConCriticalDistance;

        string projectDirectory = Path.GetDirectoryName(path);
        var issues = new VISSIMDiagnosticIssues();
        network.CheckCoding_QueueDefinitions(issues);
        network.CheckCoding_SignalHeads(issues);
        network.CheckCoding_ConnectorLCDistance(issues);
        network.CheckCoding_Routings(issues);
        network.CheckCoding_Detectors(projectDirectory, issues);
        network.CheckCoding_MissingConnectors(issues);
        network.CheckCoding_StopSigns(issues);
        network.CheckCoding_DrivingBehaviorRanges(issues);
        cancellation.ThrowIfCancellationRequested();
        // The speed follow-through covers the working period's first hour only.
        int start = file.WorkingPeriodStartTime;
        issues.AddRange(network.ComputeSpeedIssues(start, start + 3600, settings));
        cancellation.ThrowIfCancellationRequested();
        new ConnectorSignalIndex(network, projectDirectory, null, file.IsUKLeftHand, file, null, null, false, issues).Run();

        var result = new CodingCheckResult
        {
            NetworkPath = path,
            VissimVersion = network.VissimVersion + " / " + network.NetworkVersion,
            ProjectSettingsFound = app.overwrite,
            Options = new CodingCheckSettings
            {
                RsaMaxLinkLength = settings.CheckRsaLinkLength,
                RsaMinTurnAngle = settings.CheckRsaAngle,
                DsdCheckDistance = settings.SpeedConCriticalDistance
            }
        };
        foreach (ReviewIssue issue in issues)
            result.Issues.Add(MapIssue(issue));
        foreach (var group in result.Issues.GroupBy(issue => issue.Category))
            result.Summary[group.Key] = group.Count();
        result.Warnings.AddRange(messages.Select(entry => entry.name));
        return result;
    }

    private static CodingIssue MapIssue(ReviewIssue issue)
    {
        var location = issue.GetLocation();
        bool located = location.X != 0 || location.Y != 0;
        var mapped = new CodingIssue
        {
            Category = issue.GetCategory().ToString().ToLowerInvariant(),
            Heuristic = issue.GetCategory() == IssueSeverity.Speed,
            Item = issue.Item,
            Description = issue.Description,
            Action = issue.ActionOrOutcome,
            X = located ? Math.Round(location.X, 3) : null,
            Y = located ? Math.Round(location.Y, 3) : null,
            RoutingType = issue.RoutingType?.ToString(),
            RoutingDecisionId = issue.GetRouteDecisionId(),
            RouteId = issue.RouteID,
            RelatedLinkIds = issue.GetLinkIds()?.ToList() ?? new List<long>(),
            ConflictAreaId = issue.GetConflictAreaId()
        };
        if (issue.ProposedFix != null)
            mapped.ProposedFix = new CodingIssueFix
            {
                Kind = issue.ProposedFix.Kind.ToString(),
                Summary = issue.ProposedFix.Summary,
                TargetId = issue.ProposedFix.GetId(),
                LinkId = issue.ProposedFix.LinkID,
                Lane = issue.ProposedFix.LaneID,
                Position = issue.ProposedFix.GetDistance()
            };
        return mapped;
    }
}
