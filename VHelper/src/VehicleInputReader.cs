/*
 * Parses a tab-separated table into disabled vehicle inputs held in memory, then on request writes
 * them and the collected issues into the network. Read takes the first non-blank line as a header
 * whose columns from the fifth onward name time periods. It turns each later line into one input
 * per covered simulation interval. Any parse error ends reading through Fail, which drops
 * everything gathered so far and leaves an error text, so AddInputsTo then returns 0 without
 * writing.
 */
using MapControl;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using VHelper;

/// <summary>
/// 从同一次文本导入中累积的车辆输入缓存（不直接写入网络）。
/// </summary>
internal sealed class VehicleInputReader
{
    private string _error;

    private readonly List<VehicleInput> _inputs = new List<VehicleInput>();

    private readonly List<Tuple<string, string>> _pendingIssues = new List<Tuple<string, string>>();

    private VehicleInputReader() { }

    internal List<VehicleInput> GetInputs() => _inputs;

    internal List<Tuple<string, string>> GetPendingIssues() => _pendingIssues;

    internal string GetError() => _error;

    private void SetError(string v) => _error = v;

    internal bool IsValid() => GetError() == null;

    internal static VehicleInputReader Read(TextReader reader, VISSIMNetwork net, bool avgReassignSolver)
    {
        VehicleInputReader needMoreLine = new VehicleInputReader();

        // Holds the input numbers of the network's existing input keys, so ids handed out for new
        // rows never collide with them.
        var usedIds = net.VehicleInputs.Keys.Select(k => k.Number).ToHashSet();
        string[] parts = null;
        int maxId = 0;
        int piid = 0;
        int lineNo = 0;
        string line;
        // Holds the keys produced in this import, so a period repeated within a row does not yield
        // two inputs with the same key.
        HashSet<Position2> vihHash = new HashSet<Position2>();
        while ((line = reader.ReadLine()) != null)
        {
            lineNo++;
            if (string.IsNullOrWhiteSpace(line)) continue;

            var vs = line.Trim(' ').Split('\t');

            if (parts == null)
            {
                parts = vs;
            }
            else
            {
                //Link编号
                long id = 0;
                // Column 0 must be an existing link id. A connector id fails with its own message,
                // because inputs may only be placed on links.
                if (string.IsNullOrEmpty(vs[0]) || !long.TryParse(vs[0], out id) || !net.Links.ContainsKey(id))
                    return needMoreLine.Fail(net.Connectors.ContainsKey(id) ? $"第{lineNo}行: 无法识别连接器{vs[0]}的流入输入. 只能定义连接段流入." : $"第{lineNo}行: 无法识别链路{vs[0]}的流入输入.");
                if (vs.Length < 4) return needMoreLine.Fail($"第{lineNo}行无法解析为流量定义.");
                //VehicleComposition编号
                if (!int.TryParse(vs[3].Trim(), out int vcid)) return needMoreLine.Fail($"第{lineNo}行: 无法识别车辆构成{vs[3]}.");

                // An unknown composition does not stop parsing: the row is still read, and an
                // issue is queued for AddInputsTo to record.
                if (!net.VehicleCompositions.ContainsKey(vcid)) needMoreLine.GetPendingIssues().Add(Tuple.Create($"链路 {vs[2]} ({vs[0]}", $"车辆构成{vcid}(第{lineNo}行引用)"));

                // Reset for every row, so each data row gets its own id, assigned only once the
                // row has a usable volume.
                piid = 0;
                for (int j = 4; j < parts.Length; j++)
                {
                    //时间段时刻列
                    string time = parts[j].Trim();

                    if (string.IsNullOrEmpty(time)) break;

                    string startTime = time, endTime = float.MaxValue.ToString();
                    if (time.Contains("-"))
                    {
                        string[] tparts = time.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                        if (tparts.Length < 2) return needMoreLine.Fail($"时间段{time}无法识别.");
                        startTime = tparts[0].Trim();
                        endTime = tparts[1].Trim();
                    }

                    if (!float.TryParse(startTime, out var startTimeF)) return needMoreLine.Fail($"时间段{time}无法识别.");
                    var vps = net.VehicleInputTimeIntervals.OrderBy(k => k).ToList();
                    //开始时间的时间段编号 
                    int timeIndex = vps.IndexOf((int)startTimeF);

                    if (timeIndex < 0) 
                        return needMoreLine.Fail($"输入时段为 {(int)startTimeF} 的时间段未设置.");

                    List<int> merge_times = new List<int>() { vps[timeIndex] };
                    // Example: with intervals 0, 900, 1800 and 2700, header 0-1800 collects 0 and
                    // 900 and stops at 1800, which matches the end. Header 0-1000 also collects 0
                    // and 900, but the next start, 1800, is more than 0.5 from 1000, so it fails.
                    // A range ending past the last interval start is accepted.
                    if (time.Contains("-") && float.TryParse(endTime, out var endTimeF))
                    {
                        while (timeIndex + merge_times.Count < vps.Count && vps[timeIndex + merge_times.Count] < endTimeF) merge_times.Add(vps[timeIndex + merge_times.Count]);

                        if (timeIndex + merge_times.Count < vps.Count && Math.Abs(vps[timeIndex + merge_times.Count] - endTimeF) > 0.5f)
                            return needMoreLine.Fail($"时间段{time}不能涵盖预设的数据间隔{string.Join(",", vps)}");
                    }
                    // A row shorter than the header gives an empty volume here, which fails.
                    var vhs = j < vs.Length ? vs[j].Trim() : string.Empty;
                    if (string.IsNullOrEmpty(vhs)) return needMoreLine.Fail($"第{lineNo}行: 小客车流量为空 (时间段: {time}).");
                    if (!float.TryParse(vhs, out var vh)) return needMoreLine.Fail($"第{lineNo}行: 小客车流量值{vhs}无法识别.");

                    //新行内索引
                    if (piid == 0)
                    {
                        // Takes the first free id above the highest one handed out in this import,
                        // and adds it to usedIds so later rows skip it.
                        piid = maxId + 1;
                        while (usedIds.Contains(piid)) piid++;
                        usedIds.Add(piid);
                        maxId = piid;
                    }

                    // Every merged interval gets the same volume. EndTime is the next interval
                    // start, or int.MaxValue for the last interval.
                    foreach (var timeIndex_Item in merge_times)
                    {
                        //该时段的流量设置
                        int timeIndex_Item_1 = vps.IndexOf(timeIndex_Item) + 1;
                        VehicleInput vih = new VehicleInput();
                        vih.SetEnabled(false);
                        vih.LinkID = id;
                        vih.Name = vs[2];
                        vih.Key = new Position2(piid, timeIndex_Item);
                        vih.Cont = false;
                        vih.VolType = avgReassignSolver ? "ReassignVolType" : "DefaultVolType";
                        vih.StartTime = timeIndex_Item;
                        vih.EndTime = timeIndex_Item_1 < vps.Count ? vps[timeIndex_Item_1] : int.MaxValue;
                        vih.Volume = vh;
                        vih.Composition = vcid;
                        // Keys already present in the network are skipped without failing the
                        // import.
                        if (!net.VehicleInputs.ContainsKey(vih.Key) && vihHash.Add(vih.Key))
                            needMoreLine.GetInputs().Add(vih);
                    }
                }
            }
        }

        return needMoreLine;
    }
    /// <summary>将缓存的输入与标记问题写入网络。</summary>
    internal int AddInputsTo(VISSIMNetwork net)
    {
        // Nothing is written from a failed read.
        if (!IsValid()) return 0;

        foreach (var input in GetInputs())
        {
            net.VehicleInputs.Add(input.Key, input);
        }

        foreach (var issue in GetPendingIssues())
        {
            AppUtilities.AddIssueRecord(net, issue.Item1, issue.Item2, "无法匹配车辆构成编号", new Point(), null, null, null, null, null, false, null, default(IssueSeverity), null);
        }

        // The result comes from GetVehicleInputCount over the added inputs; queued issues do not
        // count toward it.
        return VISSIMNetwork.GetVehicleInputCount(GetInputs());
    }

    /// <summary>解析出错：记录说明，并清空当次累积。</summary>
    private VehicleInputReader Fail(string message)
    {
        // Returning this lets Read hand back the failed reader directly, so callers check IsValid
        // to detect errors.
        SetError(message);
        GetInputs().Clear();
        GetPendingIssues().Clear();
        return this;
    }
}
