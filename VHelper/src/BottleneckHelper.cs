/*
 * Turns per-sample segment bounds into one DetectorReading per freeway segment and classifies each
 * reading as removable, kept or of unknown type. BuildRecords pairs each sample's bound arrays
 * with the segment list and the link selection, then passes every new reading to WriteStatus.
 * WriteStatus reads the values already set on the reading and writes its validity and label.
 * BuildSummary then counts the classified readings into one line of text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;

internal static partial class BottleneckHelper {
    /// <summary>
    /// Sets validity to true for removable, false for kept and null for an unknown source. Values
    /// within zeroTolerance of zero count as zero.
    /// </summary>
    internal static void WriteStatus(DetectorReading info) {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // Uses 2% of the capacity magnitude with a floor of 100: capacity 3000 gives 100, and
        // capacity 10000 gives 200.
        double zeroTolerance = Math.Max(100d, 0.02 * Math.Abs(info.GetCapacity()));
        double mainlineDemand = info.GetExcess();
        double rampDemand = info.GetRatio();
        bool mainlineIsZero = Math.Abs(mainlineDemand) <= zeroTolerance;
        // Compares the mainline value with the ramp value, so this is true whenever the two agree
        // within tolerance, even if neither is near zero.
        bool rampIsZero = Math.Abs(mainlineDemand - rampDemand) <= zeroTolerance;
        bool rampHasDemand = Math.Abs(rampDemand) > zeroTolerance;
        string numericText = "主线=" + mainlineDemand.ToString("0.##", culture) + ", 匝道=" + rampDemand.ToString("0.##", culture);

        switch (info.GetSource()) {
            case DemandKind.Demand:
                if (rampHasDemand && rampIsZero) {
                    info.SetValidity(true);
                    info.SetLabel("需求型封路: 需求搭载点匝道需求=" + (rampDemand > 0 ? "0(原>0)" : "0(原=0)") + "，判定可删除");
                } else if (rampHasDemand && mainlineIsZero) {
                    info.SetValidity(false);
                    info.SetLabel("需求型封路: 需求搭载点匝道有需求且主线为0");
                } else if (!rampHasDemand && mainlineIsZero) {
                    info.SetValidity(true);
                    info.SetLabel("需求型封路: 需求搭载点匝道与主线均为0-疑似休眠集散点，判定可删除");
                } else {
                    info.SetValidity(false);
                    info.SetLabel(numericText);
                }
                break;

            case DemandKind.Metered:
            case DemandKind.InQueue:
                // For these kinds a near-zero mainline decides removal first. The
                // ramp-matches-mainline case that counts as removable under Demand is kept here
                // instead.
                if (mainlineIsZero) {
                    info.SetValidity(true);
                    info.SetLabel("封路: 主线为0-判定可删除");
                } else if (rampHasDemand && rampIsZero) {
                    info.SetValidity(false);
                    info.SetLabel("需求型封路: 需求搭载点匝道需求=" + (rampDemand > 0 ? "0(原>0)" : "0(原=0)") + "，判定保留");
                } else {
                    info.SetValidity(false);
                    if (mainlineDemand < 0) {
                        info.SetLabel("封路: 主线<0 (=" + (-mainlineDemand).ToString("0.0", culture) + ")");
                    } else {
                        info.SetLabel("封路: 主线>=0 (=" + mainlineDemand.ToString("0.0", culture) + ")");
                    }
                }
                break;

            case DemandKind.Mixed: {
                // Accepts a mainline value between 0 and the ramp value, widened by the tolerance
                // on both sides. Ramp 500 with tolerance 100 gives [-100, 600], and ramp -50 gives
                // [-150, 100].
                double lower = Math.Min(0d, rampDemand) - zeroTolerance;
                double upper = Math.Max(0d, rampDemand) + zeroTolerance;
                if (mainlineDemand >= lower && mainlineDemand <= upper) {
                    info.SetValidity(true);
                    info.SetLabel("封路匝道: 封路区段主线近-0-判定可删除");
                } else {
                    info.SetValidity(false);
                    info.SetLabel(numericText);
                }
                break;
            }

            case DemandKind.Unknown:
                info.SetValidity(null);
                info.SetLabel("嵌入类型未知");
                break;

            default:
                info.SetValidity(false);
                info.SetLabel(numericText);
                break;
        }
    }

    /// <summary>
    /// Min and Max throw on an empty sequence, so callers pass only non-empty lists. Values less
    /// than 0.5 apart print once: 10.2 and 10.6 give 10.2, while 10.0 and 12.0 give 10.0~12.0.
    /// </summary>
    private static string FormatRange(IEnumerable<double> values, CultureInfo culture) {
        List<double> list = values.ToList();
        double min = list.Min();
        double max = list.Max();
        return Math.Abs(max - min) < 0.5
            ? min.ToString("0.0", culture)
            : min.ToString("0.0", culture) + "~" + max.ToString("0.0", culture);
    }

    /// <summary>
    /// Returns null for null or empty input. Each range part is left out when no reading qualifies
    /// for it.
    /// </summary>
    internal static string BuildSummary(IList<DetectorReading> infos) {
        if (infos == null || infos.Count == 0) {
            return null;
        }

        CultureInfo culture = CultureInfo.CurrentCulture;
        List<DetectorReading> list = infos.Where(item => item.GetValidity() != null).ToList();
        List<DetectorReading> deletable = infos.Where(item => item.GetValidity() == true).ToList();
        int blockedCount = list.Count(item => item.GetValidity() == false);
        int unknownCount = infos.Count(item => item.GetValidity() == null);
        int deletableDemand = deletable.Count(item => item.GetSource() == DemandKind.Demand);
        int blockedMixed = infos.Count(item => item.GetSource() == DemandKind.Mixed);
        List<DetectorReading> demandNonZero = deletable.Where(item => item.GetSource() == DemandKind.Demand && item.GetExcess() != 0).ToList();
        List<DetectorReading> closureMainline = deletable.Where(item => item.GetSource() != DemandKind.Demand && item.GetExcess() >= 0d).ToList();

        // The closing text restates the tolerance rule from WriteStatus, so changing the 100 floor
        // or the 2% factor there needs the same change here.
        return "共" + infos.Count.ToString(culture) + "个区段, 主线疑似0需求区段: " + list.Count.ToString(culture) +
               "个, 仍受限: " + blockedCount.ToString(culture) + "个" +
               ", 未知: " + unknownCount.ToString(culture) +
               "个, 可删除: " + deletable.Count.ToString(culture) +
               "个(需求搭载点=" + deletableDemand.ToString(culture) + "个)" +
               (demandNonZero.Count > 0 ? " (" + demandNonZero.Count.ToString(culture) + "个非0需求区段, 范围: " + FormatRange(demandNonZero.Select(item => item.GetExcess()), culture) + ")" : string.Empty) +
               (closureMainline.Count > 0 ? " (" + closureMainline.Count.ToString(culture) + "个封路区段主线流量>=0, 范围: " + FormatRange(closureMainline.Select(item => item.GetExcess()), culture) + ")" : string.Empty) +
               ", 其中混合封路匝道=" + blockedMixed.ToString(culture) + "个" +
               ", 判定条件: 零容差=max(" + 100d.ToString("0.0", culture) + "m, 总里程×" + 0.02.ToString("P0", culture) + ")";
    }
}
