/*
 * Checks an edit request, applies each edit to a loaded network and saves the result.
 * ValidateRequest runs first and returns the full input and output paths. ApplyEdit then handles
 * one edit at a time by its op: it checks the required fields in a fixed order and passes the
 * values to NetworkEditor, and a null ValidationResult means nothing is wrong. SaveEditedNetwork
 * runs next. It either writes over the input file or saves under a new path together with the
 * project's side files. The driving behaviour edits are then made in the saved file, after they
 * were made in a copy of the network file first, so that one that fails leaves nothing saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using VHelper;
using VHelper.Api;

internal static partial class NetworkEditHelpers
{
    /// <summary>
    /// Accepted op names, listed back to the caller in the unknown-operation message; ApplyEdit
    /// compares the normalized op against these same lookups.
    /// </summary>
    internal static readonly string[] ValidOperations = new string[]
    {
        RuntimeGuard.Lookup(1924530508),
        RuntimeGuard.Lookup(1924530862),
        RuntimeGuard.Lookup(1924530820),
        RuntimeGuard.Lookup(1924530917),
        RuntimeGuard.Lookup(1924530898),
        RuntimeGuard.Lookup(1924530737),
        RuntimeGuard.Lookup(1924530711),
        RuntimeGuard.Lookup(1924530223)
    };

    /// <summary>
    /// Opens the network with its project, applies the edits in their order with NetworkEditor and
    /// reports each one. The network is saved only when every edit succeeded; otherwise nothing is
    /// written and Saved stays false.
    /// </summary>
    internal static EditNetworkResult Edit(EditNetworkRequest request, Action<string> progress, CancellationToken cancellation)
    {
        Tuple<string, string> paths = ValidateRequest(request);
        List<OptionEntry> messages = new List<OptionEntry>();
        NetworkImportSettings settings = VHelperFileLoader.LoadProject(paths.Item1, progress, messages);
        EditNetworkResult result = new EditNetworkResult { NetworkPath = paths.Item1 };
        result.Warnings.AddRange(messages.Select<OptionEntry, string>((OptionEntry entry) => entry.name));
        NetworkEditor editor = new NetworkEditor(settings.network);
        for (int index = 0; index < request.Edits.Count; index++)
        {
            cancellation.ThrowIfCancellationRequested();
            NetworkEdit edit = request.Edits[index];
            ValidationResult failure = ApplyEdit(editor, settings.network, edit);
            result.Edits.Add(new EditOutcome { Index = index, Op = edit.Op, Succeeded = failure == null, Message = failure?.GetMessage() });
        }
        if (result.Edits.All((EditOutcome outcome) => outcome.Succeeded) && request.Edits.Any(IsBehaviorEdit))
        {
            TryBehaviorEdits(paths.Item1, request, result);
        }
        if (result.Edits.All((EditOutcome outcome) => outcome.Succeeded))
        {
            SaveEditedNetwork(settings, paths.Item1, paths.Item2, result);
            if (!result.Saved)
                return result;
            // The driving behaviour edits are made in the saved file: its roads get copies of
            // their behaviour types with the new values.
            List<MeasurementRecord> behaviors = request.Edits
                .Where(IsBehaviorEdit)
                .Select(BuildEditSpec)
                .ToList();
            VissimXmlEditor.UpdateNetworkFile(result.OutputPath, behaviors);
        }
        return result;
    }

    private static bool IsBehaviorEdit(NetworkEdit edit) => edit.Op?.Trim().ToLowerInvariant() == RuntimeGuard.Lookup(1924530223);

    /// <summary>
    /// Makes the driving behaviour edits, in their order, in a copy of the network file: the first
    /// one the file refuses fails with the refusal's message, so Edit saves nothing.
    /// </summary>
    private static void TryBehaviorEdits(string networkPath, EditNetworkRequest request, EditNetworkResult result)
    {
        string copy = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + Path.GetExtension(networkPath));
        File.Copy(networkPath, copy);
        try
        {
            for (int index = 0; index < request.Edits.Count; index++)
            {
                if (!IsBehaviorEdit(request.Edits[index]))
                    continue;
                try
                {
                    VissimXmlEditor.UpdateNetworkFile(copy, new[] { BuildEditSpec(request.Edits[index]) });
                }
                catch (InvalidOperationException ex)
                {
                    result.Edits[index].Succeeded = false;
                    result.Edits[index].Message = ex.Message;
                    return;
                }
            }
        }
        finally
        {
            File.Delete(copy);
        }
    }

    /// <summary>
    /// Saves under a new path when outputPath differs from networkPath, ignoring case, and
    /// otherwise writes the input file in place; both ways end by setting OutputPath and Saved once
    /// the network file is written.
    /// </summary>
    private static void SaveEditedNetwork(NetworkImportSettings settings, string networkPath, string outputPath, EditNetworkResult result)
    {
        VISSIMNetwork network = settings.network;
        if (!string.Equals(networkPath, outputPath, StringComparison.OrdinalIgnoreCase))
        {
            // Taken before saving, so the warning lists side files that were already at the
            // target, not the ones this save writes.
            List<string> existingFiles = FindExistingOutputFiles(outputPath);
            try
            {
                ProjectSaver.SaveNetworkAs(network, networkPath, outputPath, null, true);
            }
            catch (HelperException ex)
            {
                // A HelperException from the network save becomes a warning and ends the save, so no
                // project files are written and the result does not report saved.
                result.Warnings.Add(ex.Message);
                return;
            }
            List<OptionEntry> entries = new List<OptionEntry>();
            ProjectSaver.SaveProjectFiles(settings, networkPath, outputPath, entries);
            result.Warnings.AddRange(entries.Select<OptionEntry, string>((OptionEntry entry) => entry.name));
            if (existingFiles.Count > 0)
            {
                result.Warnings.Add(string.Concat(new string[] { RuntimeGuard.Lookup(1924531645), string.Join<string>(RuntimeGuard.Lookup(1924542309), existingFiles), RuntimeGuard.Lookup(1924545334) }));
            }
        }
        else
        {
            ProjectSaver.SaveNetworkFile(network, networkPath);
            // The in-place branch records as backup path the network path with a looked-up suffix
            // appended.
            result.BackupPath = string.Concat(networkPath, RuntimeGuard.Lookup(1924531272));
        }
        result.OutputPath = outputPath;
        result.Saved = true;
    }

    /// <summary>
    /// Returns null when the value is present and an Invalid result naming the field when it is
    /// not, so callers chain checks with ?? and the first missing field wins. With Id set and Link
    /// missing, the Link error is returned and Lane and Position are not checked.
    /// </summary>
    private static ValidationResult RequireValue<T>(T? value, string name)
    where T : struct
    {
        ValidationResult result;
        if (!value.HasValue)
        {
            result = ValidationResult.Invalid(string.Concat(new string[] { RuntimeGuard.Lookup(1924531992), name, RuntimeGuard.Lookup(1924545334) }));
        }
        else
        {
            result = null;
        }
        return result;
    }

    /// <summary>
    /// Throws on the first problem, in this order: null request, bad input path or extension, empty
    /// output path, wrong output extension, an existing output file or existing side files without
    /// Overwrite, and lastly an empty edit list. On success it returns the input and full output
    /// paths.
    /// </summary>
    internal static Tuple<string, string> ValidateRequest(EditNetworkRequest request)
    {
        if (request == null)
        {
            throw new ArgumentNullException(RuntimeGuard.Lookup(1924530696));
        }
        string networkPath = InputHelpers.ValidateFilePath(request.NetworkPath);
        if (!networkPath.EndsWith(RuntimeGuard.Lookup(1924530813), StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException(RuntimeGuard.Lookup(1924530785));
        }
        if (string.IsNullOrWhiteSpace(request.OutputPath))
        {
            throw new ArgumentException(RuntimeGuard.Lookup(1924531122));
        }
        string outputPath = Path.GetFullPath(request.OutputPath);
        if (!outputPath.EndsWith(RuntimeGuard.Lookup(1924530813), StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException(RuntimeGuard.Lookup(1924531196));
        }
        bool samePath = string.Equals(networkPath, outputPath, StringComparison.OrdinalIgnoreCase);
        if (File.Exists(outputPath) && !request.Overwrite)
        {
            throw new ArgumentException(samePath ? RuntimeGuard.Lookup(1924530949) : RuntimeGuard.Lookup(1924531140));
        }
        // Side files are looked for only when the target differs from the input.
        List<string> existingFiles = (!samePath ? FindExistingOutputFiles(outputPath) : new List<string>());
        if (existingFiles.Count > 0 && !request.Overwrite)
        {
            throw new ArgumentException(string.Concat(new string[] { RuntimeGuard.Lookup(1924531362), string.Join<string>(RuntimeGuard.Lookup(1924542309), existingFiles), RuntimeGuard.Lookup(1924531442) }));
        }
        List<NetworkEdit> edits = request.Edits;
        if (edits != null && edits.Count != 0)
        {
            return Tuple.Create<string, string>(networkPath, outputPath);
        }
        else
        {
            throw new ArgumentException(RuntimeGuard.Lookup(1924531258));
        }
    }

    /// <summary>
    /// Probes four names derived from the output path, three by appending a suffix and one by
    /// swapping the extension, and returns the bare names of those that exist; an empty list means
    /// none do.
    /// </summary>
    internal static List<string> FindExistingOutputFiles(string path)
    {
        return new string[] { path + RuntimeGuard.Lookup(1924531213), path + RuntimeGuard.Lookup(1924531314), path + RuntimeGuard.Lookup(1924531311), Path.ChangeExtension(path, RuntimeGuard.Lookup(1924531268)) }
            .Where(File.Exists)
            .Select(Path.GetFileName)
            .ToList<string>();
    }

    /// <summary>
    /// Ids wins when set, else a one-item list from Link, else from Id, else an empty list, so Link
    /// beats Id here. For example Ids null, Link 5 and Id 9 give [5].
    /// </summary>
    internal static MeasurementRecord BuildEditSpec(NetworkEdit edit)
    {
        MeasurementRecord record = new MeasurementRecord();
        record.SetLabel(edit.Name);
        List<long> ids = edit.Ids;
        if (ids == null)
        {
            if (!edit.Link.HasValue)
            {
                if (!edit.Id.HasValue)
                {
                    ids = new List<long>();
                }
                else
                {
                    ids = new List<long>();
                    ids.Add(edit.Id.Value);
                }
            }
            else
            {
                ids = new List<long>();
                ids.Add(edit.Link.Value);
            }
        }
        record.SetIds(ids);
        record.SetPrimaryValue(edit.Cc0Meters);
        record.SetSecondaryValue(edit.Cc1Seconds);
        record.SetTertiaryValue(edit.Cc2Meters);
        return record;
    }

    /// <summary>
    /// Trims and lowercases the op, so surrounding spaces and case do not matter; a null Op matches
    /// no branch and ends in the unknown-operation result.
    /// </summary>
    private static ValidationResult ApplyEdit(NetworkEditor editor, VISSIMNetwork network, NetworkEdit edit)
    {
        // The scope carries the edit so MatchesDetector, handed to the editor as a callback, works
        // against this request.
        EditScope scope = new EditScope();
        scope.Edit = edit;
        string op = scope.Edit.Op?.Trim().ToLowerInvariant();
        ValidationResult result;
        if (op == RuntimeGuard.Lookup(1924530508))
        {
            // Id, Link, Lane and Position are all required; the .Value reads below run only once
            // the whole chain has passed.
            result = RequireValue<long>(scope.Edit.Id, RuntimeGuard.Lookup(1924531681))
                ?? RequireValue<long>(scope.Edit.Link, RuntimeGuard.Lookup(1924545839))
                ?? RequireValue<int>(scope.Edit.Lane, RuntimeGuard.Lookup(1924531688))
                ?? RequireValue<double>(scope.Edit.Position, RuntimeGuard.Lookup(1924531677));
            if (result == null)
            {
                result = editor.MoveDesiredSpeedDecision(scope.Edit.Id.Value, scope.Edit.Link.Value, scope.Edit.Lane.Value, scope.Edit.Position.Value);
            }
        }
        else if (op == RuntimeGuard.Lookup(1924530862))
        {
            // Rejected unless at least one of Length, Port, Lane or Position is given; Id is
            // checked only after that.
            bool nothingToChange = !scope.Edit.Length.HasValue
                && !scope.Edit.Port.HasValue
                && !scope.Edit.Lane.HasValue
                && !scope.Edit.Position.HasValue;
            if (nothingToChange)
            {
                result = ValidationResult.Invalid(RuntimeGuard.Lookup(1924531650));
            }
            else
            {
                result = RequireValue<long>(scope.Edit.Id, RuntimeGuard.Lookup(1924531681));
                if (result == null)
                {
                    result = editor.ChangeDetectors(new long[] { scope.Edit.Id.Value }, RuntimeGuard.Lookup(1924531572), new Func<Detector, NetworkEditor.DetectorData, bool>(scope.MatchesDetector));
                }
            }
        }
        else if (op == RuntimeGuard.Lookup(1924530820))
        {
            // Ids takes precedence and a lone Id is wrapped into a list; neither present, or an
            // empty Ids list, is rejected before Value is checked.
            List<long> ids = scope.Edit.Ids;
            if (ids == null)
            {
                if (!scope.Edit.Id.HasValue)
                {
                    ids = null;
                }
                else
                {
                    ids = new List<long>();
                    ids.Add(scope.Edit.Id.Value);
                }
            }
            if (ids == null || ids.Count == 0)
            {
                result = ValidationResult.Invalid(RuntimeGuard.Lookup(1924531579));
            }
            else
            {
                result = RequireValue<double>(scope.Edit.Value, RuntimeGuard.Lookup(1924531897));
                if (result == null)
                {
                    result = editor.SetLaneChangeDistance(ids, scope.Edit.Value.Value);
                }
            }
        }
        else if (op == RuntimeGuard.Lookup(1924530917))
        {
            result = RequireValue<long>(scope.Edit.Id, RuntimeGuard.Lookup(1924531681))
                ?? RequireValue<long>(scope.Edit.Link, RuntimeGuard.Lookup(1924545839))
                ?? RequireValue<int>(scope.Edit.Lane, RuntimeGuard.Lookup(1924531688))
                ?? RequireValue<double>(scope.Edit.Position, RuntimeGuard.Lookup(1924531677));
            if (result == null)
            {
                result = editor.MoveSignalHead(scope.Edit.Id.Value, scope.Edit.Link.Value, scope.Edit.Lane.Value, scope.Edit.Position.Value);
            }
        }
        else if (op == RuntimeGuard.Lookup(1924530898))
        {
            result = RequireValue<long>(scope.Edit.Link, RuntimeGuard.Lookup(1924545839))
                ?? RequireValue<int>(scope.Edit.Lane, RuntimeGuard.Lookup(1924531688))
                ?? RequireValue<double>(scope.Edit.Position, RuntimeGuard.Lookup(1924531677))
                ?? RequireValue<double>(scope.Edit.Length, RuntimeGuard.Lookup(1924531885));
            if (result == null)
            {
                if (network.GetRoad(scope.Edit.Link.Value) == null)
                {
                    result = ValidationResult.Invalid(string.Concat(RuntimeGuard.Lookup(1924531856), scope.Edit.Link.Value.ToString(), RuntimeGuard.Lookup(1924531851)));
                }
                else
                {
                    // The section spans Position to Position + Length on the lane, so position 120
                    // and length 50 give 120 to 170.
                    NetworkEditor.TravelTimeSample sample = editor.CreateReducedSpeedArea(scope.Edit.Link.Value, scope.Edit.Lane.Value, scope.Edit.Position.Value, scope.Edit.Position.Value + scope.Edit.Length.Value);
                    sample.lane = scope.Edit.Lane.Value;
                    sample.position = scope.Edit.Position.Value;
                    sample.length = scope.Edit.Length.Value;
                    // With no explicit reductions and no reduction area in the network the list is
                    // empty and the edit is rejected.
                    sample.laneSettings = BuildLaneSettings(network, scope.Edit.Reductions);
                    if (sample.laneSettings.Count == 0)
                    {
                        result = ValidationResult.Invalid(RuntimeGuard.Lookup(1924531936));
                    }
                    else
                    {
                        result = editor.AddReducedSpeedArea(sample);
                    }
                }
            }
        }
        else if (op == RuntimeGuard.Lookup(1924530737))
        {
            // ValidateStartTime sits last in the chain, so StartTime.Value is read only after
            // StartTime is known to be present.
            result = RequireValue<long>(scope.Edit.Decision, RuntimeGuard.Lookup(1924541524))
                ?? RequireValue<long>(scope.Edit.Route, RuntimeGuard.Lookup(1924541512))
                ?? RequireValue<int>(scope.Edit.StartTime, RuntimeGuard.Lookup(1924531720))
                ?? RequireValue<double>(scope.Edit.Value, RuntimeGuard.Lookup(1924531897))
                ?? ValidateStartTime(network, scope.Edit.StartTime.Value);
            if (result == null)
            {
                DecisionRecord[] records = new DecisionRecord[1];
                records[0] = new DecisionRecord(scope.Edit.Decision.Value, scope.Edit.Route.Value, scope.Edit.StartTime.Value, scope.Edit.Value.Value);
                result = editor.SetRouteRelativeFlows(records);
            }
        }
        else if (op == RuntimeGuard.Lookup(1924530711))
        {
            // Either value alone is enough; both nullables go to the editor unchanged, so an unset
            // one arrives as null.
            if (!scope.Edit.QueueMaxLength.HasValue && !scope.Edit.NodeDelaySegmentStart.HasValue)
            {
                result = ValidationResult.Invalid(RuntimeGuard.Lookup(1924531835));
            }
            else
            {
                result = editor.SetQueueEvaluation(scope.Edit.QueueMaxLength, scope.Edit.NodeDelaySegmentStart);
            }
        }
        else if (op == RuntimeGuard.Lookup(1924530223))
        {
            // Only checked here: Edit makes the behaviour copies in the saved file.
            string error = VissimXmlEditor.FindBehaviorError(network, BuildEditSpec(scope.Edit));
            result = error == null ? null : ValidationResult.Invalid(error);
        }
        else
        {
            result = ValidationResult.Invalid(string.Concat(new string[] { RuntimeGuard.Lookup(1924532116), scope.Edit.Op, RuntimeGuard.Lookup(1924532097), string.Join<string>(RuntimeGuard.Lookup(1924542309), ValidOperations), RuntimeGuard.Lookup(1924545334) }));
        }
        return result;
    }

    /// <summary>
    /// Returns null when startTime is one of the network's static routing start times, else an
    /// Invalid result listing all of them; with times 0 and 900, a request for 600 fails and names
    /// both.
    /// </summary>
    private static ValidationResult ValidateStartTime(VISSIMNetwork network, int startTime)
    {
        ValidationResult result;
        if (network.StaticRoutingStartTimes.Contains(startTime))
        {
            result = null;
        }
        else
        {
            result = ValidationResult.Invalid(string.Concat(new string[] { RuntimeGuard.Lookup(1924532223), startTime.ToString(), RuntimeGuard.Lookup(1924532201), string.Join<int>(RuntimeGuard.Lookup(1924542309), network.StaticRoutingStartTimes), RuntimeGuard.Lookup(1924545334) }));
        }
        return result;
    }

    /// <summary>
    /// Maps explicit reductions one-to-one, in their order, into lane settings. Without any, it
    /// takes the area with the largest GetReductionKey (the first in Values order on ties, as
    /// OrderByDescending is stable). It then builds one setting per vehicle class count in
    /// ascending key order, so keys 20 and 10 give 10 then 20.
    /// </summary>
    private static List<NetworkEditor.LaneSetting> BuildLaneSettings(VISSIMNetwork network, List<SpeedReductionEdit> reductions)
    {
        SpeedReductionScope scope = new SpeedReductionScope();
        List<NetworkEditor.LaneSetting> settings;
        if (reductions != null && reductions.Count > 0)
        {
            settings = (
                from item in reductions
                select ToLaneSetting(item)).ToList<NetworkEditor.LaneSetting>();
        }
        else
        {
            scope.ReductionArea = network.RSAs.Values
                .OrderByDescending<LaneSegment, long>(area => DelegateCache.Instance.GetReductionKey(area))
                .FirstOrDefault<LaneSegment>();
            if (scope.ReductionArea == null)
            {
                settings = new List<NetworkEditor.LaneSetting>();
            }
            else
            {
                settings = scope.ReductionArea.GetVehicleClassCounts()
                    .OrderBy<KeyValuePair<int, int>, int>(pair => pair.Key)
                    .Select<KeyValuePair<int, int>, NetworkEditor.LaneSetting>(pair => scope.ToLaneSetting(pair))
                    .ToList<NetworkEditor.LaneSetting>();
            }
        }
        return settings;
    }

    /// <summary>
    /// One vehicle class's setting: the class as lane, the speed distribution as value and the
    /// deceleration as width, which keeps the setting's default when the edit gives none.
    /// </summary>
    private static NetworkEditor.LaneSetting ToLaneSetting(SpeedReductionEdit item)
    {
        NetworkEditor.LaneSetting setting = new NetworkEditor.LaneSetting { lane = item.VehicleClass, value = item.SpeedDistribution };
        if (item.Deceleration.HasValue)
        {
            setting.width = item.Deceleration.Value;
        }
        return setting;
    }

    private sealed partial class EditScope
    {
        public NetworkEdit Edit;

        /// <summary>
        /// Writes the edit's length, port, lane and position into the detector's data, keeping the
        /// detector's own value for each one the edit leaves out; true when any of them changes.
        /// </summary>
        public bool MatchesDetector(Detector detector, NetworkEditor.DetectorData data)
        {
            data.length = Edit.Length ?? data.length;
            data.portNumber = Edit.Port ?? data.portNumber;
            data.laneNumber = Edit.Lane ?? data.laneNumber;
            data.position = Edit.Position ?? data.position;
            return data.length != detector.Length || data.portNumber != detector.PortNumber
                || data.laneNumber != detector.LaneID || data.position != detector.Position;
        }
    }

    private sealed partial class SpeedReductionScope
    {
        /// <summary>
        /// Left null when the network has no areas, in which case no settings are built.
        /// </summary>
        public LaneSegment ReductionArea;

        /// <summary>
        /// Copies one vehicle class of the area: its speed distribution and, where the area has
        /// one, its deceleration.
        /// </summary>
        public NetworkEditor.LaneSetting ToLaneSetting(KeyValuePair<int, int> pair)
        {
            NetworkEditor.LaneSetting setting = new NetworkEditor.LaneSetting { lane = pair.Key, value = pair.Value };
            double deceleration;
            if (ReductionArea.GetClassValues().TryGetValue(pair.Key, out deceleration))
            {
                setting.width = deceleration;
            }
            return setting;
        }
    }

    [Serializable]
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// One shared instance supplies the reduction-key selector used in BuildLaneSettings.
        /// </summary>
        public static readonly DelegateCache Instance = new DelegateCache();

        /// <summary>
        /// The area's number, so the highest-numbered area is taken.
        /// </summary>
        public long GetReductionKey(LaneSegment area) => area.ID;
    }
}
