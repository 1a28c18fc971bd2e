/*
 * Maps a number to a colour by finding where it falls among ascending thresholds: n thresholds
 * make n+1 bands, and each band has one colour. GetColor first rejects NaN and any value matched
 * by the optional exclusion predicate, returning grey. Otherwise it either picks the band's colour
 * or, in continuous mode, blends the colours of neighbouring bands. The same thresholds and
 * colours drive the legend entries, stop offsets, frozen gradient stops and brushes, with
 * Normalize scaling values against the last threshold. Static factories build scales from
 * settings, and two fixed scales colour signed values around a neutral grey.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using System.Windows.Media;
using Views;

/// <summary>
/// 不可变的颜色区间定义：
/// 分割点从小到大分成n个区间，每个区间给定一个颜色。第一个区间<(-∞,分割点[0])，第n个区间[分割点[n-1],+∞)
/// </summary>
internal sealed class ColorScale {
    private readonly double[] thresholds;
    private readonly Color[] colors;
    /// <summary>
    /// When this is null, IsMeasurable rejects only NaN.
    /// </summary>
    private readonly Func<double, bool> excludePredicate;//特殊数据隔离判定
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly bool isContinuous;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly double lineWidth;
    public ColorScale(IEnumerable<double> thresholds, IEnumerable<Color> colors, bool isContinuous, double lineWidth, Func<double, bool> excludePredicate = null) {
        // ToArray copies the incoming sequences, so later changes to the caller's collections do
        // not alter the scale.
        this.thresholds = thresholds.ToArray();
        this.colors = colors.ToArray();
        // Every band needs a colour, so 4 thresholds require exactly 5 colours. The ascending
        // order of the thresholds is not checked, but both searches below rely on it.
        if (this.colors.Length != this.thresholds.Length + 1) {
            throw new ArgumentException(RuntimeGuard.Lookup(1924384823), RuntimeGuard.Lookup(1924384771));
        }
        this.isContinuous = isContinuous;
        this.lineWidth = lineWidth;
        this.excludePredicate = excludePredicate;
    }

    /// <summary>
    /// 阈值范围之外：默认颜色——灰色
    /// </summary>
    public static readonly Color NoDataColor = System.Windows.Media.Colors.Gray;
    /// <summary>
    /// Lowest band of both signed scales, and also the NaN result of GetSignedColor, which differs
    /// from NoDataColor.
    /// </summary>
    private static readonly Color NeutralGray = Color.FromRgb(196, 200, 204);
    /// <summary>
    /// 暖色用于正值：灰 → 暖橙 → 赤橙 → 深红
    /// </summary>
    public static readonly ColorScale WarmScale = new ColorScale(new double[4] { 1.0, 3.0, 5.0, 7.0 }, new Color[5] { NeutralGray, Color.FromRgb(246, 194, 122), Color.FromRgb(238, 138, 58), Color.FromRgb(217, 80, 44), Color.FromRgb(158, 27, 50) }, false, 0.0);
    /// <summary>
    /// 冷蓝色用于负值：灰 → 浅蓝 → 天蓝 → 深蓝
    /// </summary>
    public static readonly ColorScale CoolScale = new ColorScale(new double[4] { 1.0, 3.0, 5.0, 7.0 }, new Color[5] { NeutralGray, Color.FromRgb(187, 211, 236), Color.FromRgb(127, 169, 217), Color.FromRgb(63, 120, 191), Color.FromRgb(29, 78, 143) }, false, 0.0);

    /// <summary> 分割点 只读 </summary>
    public IReadOnlyList<double> Thresholds2() => thresholds;

    public IReadOnlyList<Color> Colors() => colors;

    /// <summary>是否连续渐变</summary>
    public bool IsContinuous() => isContinuous;
    public double LineWidth() => lineWidth;
    /// <summary>
    /// Fixed lower bound of 0. In continuous mode every value at or below it gets colors[0], and
    /// the first legend band starts here.
    /// </summary>
    public double MinimumValue() => 0.0;

    /// <summary>
    /// False for NaN or when the exclusion predicate matches. Both cases make GetColor return
    /// NoDataColor.
    /// </summary>
    public bool IsMeasurable(double value) => !double.IsNaN(value) && !(excludePredicate?.Invoke(value) ?? false);
    /// <summary>
    /// 根据数值判断所属区间并返回相应颜色。
    /// </summary>
    public Color GetColor(double value) {
        if (!IsMeasurable(value)) {
            return NoDataColor;
        }
        if (IsContinuous()) {
            return InterpolateColor(value);
        }
        // Scans from the highest threshold down, so the first threshold the value reaches marks
        // its band. With WarmScale (1,3,5,7), a value of 4 fails 7 and 5, meets 3 at i=1, and
        // returns colors[2].
        var i = thresholds.Length - 1;
        while (i >= 0) {
            if (value >= thresholds[i]) {
                return colors[i + 1];
            }

            i--;
        }

        // The value is below thresholds[0], or there are no thresholds at all.
        return colors[0];
    }


    /// <summary>按数值生成画笔</summary>
    public Pen GetPen(double value) => NetworkPalette.GetCachedPen(GetColor(value), LineWidth());

    /// <summary>
    /// 连续渐变：在相邻分割点之间做线性插值。
    /// </summary>
    private Color InterpolateColor(double value) {
        // With WarmScale in continuous mode, any value of 0 or less stops here with colors[0].
        if (value <= MinimumValue()) {
            return colors[0];
        }

        var d = MinimumValue();

        // d tracks the lower edge of the current band: it starts at 0, then takes each passed
        // threshold. For 4 with thresholds 1,3,5,7, the loop passes 1 and 3 (d=3) and stops at 5.
        for (var i = 0; i < thresholds.Length; ++i) {
            if (value < thresholds[i]) {
                // The blend runs from colors[i] to colors[i+1] over the span d to thresholds[i],
                // evaluated at value. When the span is empty or inverted, for example a first
                // threshold of 0 or less, the upper colour is used and no blend is attempted.
                return thresholds[i] <= d ? colors[i + 1] : NetworkPalette.BlendColors(colors[i], colors[i + 1], d, thresholds[i], value);
            }

            d = thresholds[i];
        }

        // At or above the last threshold there is nothing to blend toward, so the top colour is
        // returned.
        return colors[colors.Length - 1];
    }

    /// <summary>
    /// 图例分段集合 只读
    /// </summary>
    public IReadOnlyList<LegendEntry2> ColorBands() => Enumerable.Range(0, colors.Length).Select(CreateLegendEntry).ToList();


    /// <summary>
    /// 按最后一个分割点将数值归一化到[0,1]
    /// </summary>
    public double Normalize(double value) {
        // Scales against the last threshold only. With 7 as the last threshold, 3 maps to about
        // 0.43 and 10 clamps to 1.
        var d = thresholds.Length != 0 ? thresholds[thresholds.Length - 1] : 0.0;
        // A last threshold of 0 or less, or no thresholds at all, gives 0 for every value and
        // avoids dividing by it.
        return d <= 0.0 ? 0.0 : Math.Max(0.0, Math.Min(1.0, value / d));
    }
    /// <summary>
    /// 各区间的图例位置
    /// </summary>
    public IReadOnlyList<double> GetStopOffsets() => IsContinuous() ? Enumerable.Range(0, colors.Length).Select(GetNormalizedOffset).ToList() : Enumerable.Range(0, colors.Length).Select(GetEvenOffset).ToList();
    /// <summary>
    /// 渐变色停靠点
    /// </summary>
    public GradientStopCollection CreateGradientStops() {
        // The first stop sits at 0 and the last at 1. The stops in between sit at their lower
        // threshold normalized, so with thresholds 1,3,5,7 they fall at 1/7, 3/7 and 5/7.
        var a = Enumerable.Range(0, colors.Length).Select(GetGradientOffset).ToList();
        var gradientStopCollection = new GradientStopCollection(colors.Length);
        for (var i = 0; i < colors.Length; ++i) {
            gradientStopCollection.Add(new GradientStop(colors[i], a[i]));
        }

        // Freezing makes the collection unmodifiable and lets it be shared across threads in WPF.
        gradientStopCollection.Freeze();
        return gradientStopCollection;
    }

    /// <summary>
    /// 图例渐变笔刷
    /// </summary>
    /// <param name="vertical">垂直true</param>
    public LinearGradientBrush CreateBrush(bool vertical) {
        if (!IsContinuous()) {
            return NetworkPalette.CreateGradientBrush(colors);
        }

        // Vertical brushes run top to bottom through the centre, and horizontal ones run left to
        // right.
        var linearGradientBrush = vertical
            ? new LinearGradientBrush(CreateGradientStops(), new System.Windows.Point(0.5, 0.0), new System.Windows.Point(0.5, 1.0))
            : new LinearGradientBrush(CreateGradientStops(), new System.Windows.Point(0.0, 0.5), new System.Windows.Point(1.0, 0.5));
        linearGradientBrush.Freeze();
        return linearGradientBrush;
    }
    /// <summary>速度颜色映射</summary>
    public static ColorScale FromSpeedSettings(VHelper.Properties.Settings a) => CreateSpeedScale(new double[5] { a.SpeedThreshold1, a.SpeedThreshold2, a.SpeedThreshold3, a.SpeedThreshold4, a.SpeedThreshold5 }, new Color[6] { a.SpeedRangeColor1, a.SpeedRangeColor2, a.SpeedRangeColor3, a.SpeedRangeColor4, a.SpeedRangeColor5, a.SpeedRangeColor6 }, a.UseContinuousSpeedColorGradient, a.BaseDrawingLineWidth);

    /// <summary>
    /// 速度用_重载函数
    /// </summary>
    public static ColorScale CreateSpeedScale(IEnumerable<double> thresholds, IEnumerable<Color> colors, bool isContinuous, double lineWidth) => new ColorScale(thresholds, colors, isContinuous, lineWidth, v => !double.IsNaN(v) && v == -28888888.9);

    /// <summary>
    /// 密度颜色映射
    /// </summary>
    public static ColorScale FromDensitySettings(VHelper.Properties.Settings a) => CreateDensityScale(new double[] {
        a.DensityThreshold1,
        a.DensityThreshold2,
        a.DensityThreshold3,
        a.DensityThreshold4,
        a.DensityThreshold5
    }, new Color[] {
        a.DensityRangeColor1,
        a.DensityRangeColor2,
        a.DensityRangeColor3,
        a.DensityRangeColor4,
        a.DensityRangeColor5,
        a.DensityRangeColor6
    }, a.UseContinuousDensityColorGradient, a.BaseDrawingLineWidth);

    /// <summary>
    /// Density has no exclusion predicate, so only NaN is drawn as no data.
    /// </summary>
    public static ColorScale CreateDensityScale(IEnumerable<double> thresholds, IEnumerable<Color> colors, bool isContinuous, double lineWidth) => new ColorScale(thresholds, colors, isContinuous, lineWidth);
    /// <summary>
    /// 通过量/需求比颜色映射
    /// </summary>
    public static ColorScale FromThroughputSettings(VHelper.Properties.Settings a) => new ColorScale(new double[] {
        a.ThroughputDemandRatioThreshold1,
        a.ThroughputDemandRatioThreshold2,
        a.ThroughputDemandRatioThreshold3,
        a.ThroughputDemandRatioThreshold4
    }, new Color[] {
        a.ThroughputDemandRatioColor1,
        a.ThroughputDemandRatioColor2,
        a.ThroughputDemandRatioColor3,
        a.ThroughputDemandRatioColor4,
        a.ThroughputDemandRatioColor5
    }, false, a.BaseDrawingLineWidth, IsInfinite);

    /// <summary>
    /// 创建饱和度颜色映射
    /// </summary>
    public static ColorScale FromDemandCapacitySettings(VHelper.Properties.Settings a) => new ColorScale(new double[] {
        a.DemandCapacityRatioThreshold1,
        a.DemandCapacityRatioThreshold2,
        a.DemandCapacityRatioThreshold3,
        a.DemandCapacityRatioThreshold4
    }, new Color[] {
        a.DemandCapacityRatioColor1,
        a.DemandCapacityRatioColor2,
        a.DemandCapacityRatioColor3,
        a.DemandCapacityRatioColor4,
        a.DemandCapacityRatioColor5
    }, false, a.BaseDrawingLineWidth, IsInfinite);

    /// <summary>
    /// Double.PositiveInfinity  Double.NegativeInfinity的判定用
    /// </summary>
    private static bool IsInfinite(double value) => double.IsInfinity(value);

    /// <summary>
    /// 以灰色为中心确定颜色 正暖色/负冷色
    /// </summary>
    public static Color GetSignedColor(double value) => double.IsNaN(value) ? NeutralGray : (value > 0.0) ? WarmScale.GetColor(value) : CoolScale.GetColor(-value);

    private LegendEntry2 CreateLegendEntry(int index) {
        var result = colors[index];
        var b = index == 0 ? MinimumValue() : thresholds[index - 1];
        // The top band has no upper bound and gets null. For example, with 4 thresholds, index 4
        // spans thresholds[3] upward.
        double? num = index >= thresholds.Length ? new double?() : thresholds[index];
        return new LegendEntry2(result, b, num);
    }

    /// <summary>
    /// Places band index at its lower threshold's normalized position, pinning the first band to 0
    /// and the last to 1. With thresholds 1,3,5,7, index 2 sits at 3/7.
    /// </summary>
    private double GetNormalizedOffset(int index) => (index == 0) ? 0.0 : ((index == colors.Length - 1) ? 1.0 : Normalize(thresholds[index - 1]));

    /// <summary>
    /// Equal spacing for stepped legends. With 5 colours the offsets are 0, 0.2, 0.4, 0.6 and 0.8,
    /// so the last band starts below 1.
    /// </summary>
    private double GetEvenOffset(int index) => index / (double)colors.Length;

    /// <summary>
    /// Same placement as GetNormalizedOffset. CreateGradientStops uses it whether or not the scale
    /// is continuous.
    /// </summary>
    private double GetGradientOffset(int index) => (index == 0) ? 0.0 : ((index == colors.Length - 1) ? 1.0 : Normalize(thresholds[index - 1]));
}
