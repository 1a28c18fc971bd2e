/*
 * Builds and caches sets of pens and brushes for drawing the network, keyed on a snapshot of
 * display settings. GetOrCreate turns a DisplaySettings into a RenderKey and searches a small
 * shared list, under a lock, for an instance with an equal key. If none matches, it constructs a
 * new one, and the constructor creates every pen and brush up front. Once built, an instance never
 * changes: all fields are readonly and the getters only hand out the stored objects, so callers
 * share the same pens and brushes. Changing any setting captured by RenderKey gives a different
 * key and therefore a different instance.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Views;

internal sealed partial class RenderStyles
{
    /// <summary>
    /// Settings snapshot this instance was built from; GetOrCreate compares it to find a reusable
    /// instance, and BaseDrawingLineWidth reads from it.
    /// </summary>
    private readonly RenderKey renderKey;
    private readonly Pen blackPen;
    private readonly Pen bluePen;
    private readonly Pen darkBluePen;
    private readonly Pen darkOrangePen;
    private readonly Pen dimGrayPen;
    private readonly Pen oliveGreenPen;
    private readonly Pen orangePen;
    private readonly Pen limeGreenPen;
    private readonly Pen royalBluePen;
    private readonly Pen goldPen;
    private readonly Pen ghostWhitePen;
    private readonly Pen grayPen;
    private readonly Pen namedPenA;
    private readonly Pen namedPenB;
    private readonly Pen lightGreenPen;
    private readonly Pen redPen;
    private readonly Pen yellowPen;
    private readonly Pen silverPen;
    private readonly Pen whitePen;
    private readonly Pen extraColorPenA;
    private readonly Pen extraColorPenB;
    private readonly Pen redDashedPen;
    private readonly Pen blackDashedPen;
    private readonly Pen laneMarkingPen;
    private readonly Pen laneMarkingSolidPen;
    private readonly Pen staticRoutePen;
    private readonly Pen shortestPathPen;
    private readonly Pen highlightPen;
    private readonly Pen travelTimePathPen;
    private readonly Pen transitLinePathPen;
    private readonly Pen dtaPathPen;
    private readonly SolidColorBrush primaryBrush;
    private readonly SolidColorBrush secondaryBrush;
    private readonly SolidColorBrush tertiaryBrush;
    private readonly SolidColorBrush quaternaryBrush;
    private readonly SolidColorBrush quinaryBrush;
    private readonly SolidColorBrush senaryBrush;
    private readonly SolidColorBrush septenaryBrush;
    private readonly SolidColorBrush octonaryBrush;
    private readonly SolidColorBrush labelBrush;
    private readonly Color volumeBandwidthColor;
    private readonly Color bandwidthFillColor;
    private readonly Brush bandwidthBrush;
    private readonly Pen haloPen;
    private readonly Pen extraColorPenC;
    private readonly Pen extraColorPenD;
    private readonly Pen extraColorPenE;
    private readonly Pen darkRedPen;
    private readonly Pen darkGreenPen;
    private readonly Pen darkYellowPen;
    private readonly Pen extraColorPenF;
    private readonly Pen paleGreenPen;
    /// <summary>
    /// Every read and write of cache in GetOrCreate happens inside a lock on this object.
    /// </summary>
    private static readonly object syncRoot = new object();
    /// <summary>
    /// Newest instances first, at most eight, shared by all callers on all threads.
    /// </summary>
    private static readonly List<RenderStyles> cache = new List<RenderStyles>();

    private RenderStyles(RenderKey key)
    {
        renderKey = key;
        // The context carries the base width into CreatePen, so every pen made through createPen
        // shares key.BaseLineWidth.
        var context = new LineWidthContext { LineWidth = key.BaseLineWidth };
        Func<Color, Pen> createPen = context.CreatePen;
        blackPen = createPen(Colors.Black);
        bluePen = createPen(Colors.Blue);
        darkBluePen = createPen(Colors.DarkBlue);
        darkOrangePen = createPen(Colors.DarkOrange);
        dimGrayPen = createPen(Colors.DimGray);
        oliveGreenPen = createPen(Color.FromRgb(108, 159, 67));
        orangePen = createPen(Color.FromRgb(255, 102, 0));
        limeGreenPen = createPen(Color.FromRgb(50, 205, 50));
        royalBluePen = createPen(Color.FromRgb(64, 104, 225));
        goldPen = createPen(Color.FromRgb(255, 215, 0));
        ghostWhitePen = createPen(Colors.GhostWhite);
        grayPen = createPen(Colors.Gray);
        // Colors given by name are parsed with ColorConverter, which throws FormatException on a
        // string it cannot parse; the cast needs the parsed value to be a Color.
        namedPenA = createPen((Color)ColorConverter.ConvertFromString(RuntimeGuard.Lookup(1924523365)));
        namedPenB = createPen((Color)ColorConverter.ConvertFromString(RuntimeGuard.Lookup(1924523349)));
        lightGreenPen = createPen(Colors.LightGreen);
        redPen = createPen(Colors.Red);
        yellowPen = createPen(Colors.Yellow);
        silverPen = createPen(Colors.Silver);
        whitePen = createPen(Colors.White);
        extraColorPenA = createPen(NetworkPalette.Crimson);
        extraColorPenB = createPen(NetworkPalette.ForestGreen);
        // WPF reads dash and offset values as multiples of the pen thickness, so with a base width
        // of 2 the pattern {2, 3} draws 4-unit dashes and 6-unit gaps, shifted by 6.
        redDashedPen = CreateDashedPen(Colors.Red, context.LineWidth, new double[] {2, 3}, 3);
        blackDashedPen = CreateDashedPen(Colors.Black, context.LineWidth, new double[] {2, 3}, 3);
        // Lane marking lengths are absolute, so each is divided by the width to get the thickness
        // multiples DashStyle expects. For example, width 0.5, dash 3 and gap 6 give {6, 12},
        // which draw as 3 and 6 again. A width of zero makes these ratios infinite or NaN instead
        // of throwing.
        laneMarkingPen = CreateDashedPen(key.LaneMarkingColor, key.LaneMarkingWidth, new[] {key.LaneMarkingDashLength / key.LaneMarkingWidth, key.LaneMarkingGapLength / key.LaneMarkingWidth}, 0);
        // Built directly instead of through CreateDashedPen, so it is frozen on the next line,
        // through its getter, once the field is set.
        laneMarkingSolidPen = new Pen(new SolidColorBrush(key.LaneMarkingColor), key.LaneMarkingWidth);
        GetLaneMarkingSolidPen().Freeze();
        // Emphasis pens never go below 3 units: a base width of 1.5 gives 3 (highlight 5), and a
        // base width of 4 gives 4 (highlight 6).
        var emphasisWidth = Math.Max(context.LineWidth, 3);
        // Static route and shortest path pens keep fixed widths of 2 and 3 whatever the base
        // width.
        staticRoutePen = NetworkPalette.GetCachedPen(key.StaticRoutePathColor, 2);
        shortestPathPen = NetworkPalette.GetCachedPen(key.ShortestPathColor, 3);
        highlightPen = NetworkPalette.GetCachedPen(NetworkPalette.Gold, emphasisWidth + 2);
        travelTimePathPen = NetworkPalette.GetCachedPen(key.TravelTimePathColor, emphasisWidth);
        transitLinePathPen = NetworkPalette.GetCachedPen(key.TransitLinePathColor, emphasisWidth);
        dtaPathPen = NetworkPalette.GetCachedPen(key.DtaPathColor, emphasisWidth);
        // Each palette brush is created and frozen once here, so the getters always return the
        // same shared objects.
        primaryBrush = CreateFrozenBrush(key.PrimaryColor);
        secondaryBrush = CreateFrozenBrush(key.SecondaryColor);
        tertiaryBrush = CreateFrozenBrush(key.TertiaryColor);
        quaternaryBrush = CreateFrozenBrush(key.QuaternaryColor);
        quinaryBrush = CreateFrozenBrush(key.QuinaryColor);
        senaryBrush = CreateFrozenBrush(key.SenaryColor);
        septenaryBrush = CreateFrozenBrush(key.LinkLabelColor);
        octonaryBrush = CreateFrozenBrush(key.ConnectorLabelColor);
        // The label color comes from VisualStyles.StreetStyle, not from the key, so it plays no part
        // in cache matching. A reused instance keeps the label color that was read when it was
        // built.
        labelBrush = CreateFrozenBrush(VisualStyles.StreetStyle.LabelColor);
        // Order matters here: bandwidthBrush reads VolumeBandwidthColor and haloPen reads
        // GetBandwidthFillColor. Both fields must be assigned before those lines, or they would
        // see the default Color.
        volumeBandwidthColor = key.VolumeBandwidthColor2;
        bandwidthFillColor = NetworkPalette.ShadeColor(key.VolumeBandwidthColor2);
        // Alpha 120 of 255 leaves the bandwidth fill roughly half transparent; the halo pen below
        // uses 230, nearly opaque.
        bandwidthBrush = NetworkPalette.GetCachedBrush(NetworkPalette.WithAlpha(VolumeBandwidthColor, 120), 0.5);
        haloPen = NetworkPalette.GetCachedPen(NetworkPalette.WithAlpha(GetBandwidthFillColor(), 230), 0.8);
        extraColorPenC = createPen(NetworkPalette.Violet);
        extraColorPenD = createPen(NetworkPalette.Orchid);
        extraColorPenE = createPen(NetworkPalette.Emerald);
        darkRedPen = createPen(Color.FromRgb(191, 0, 0));
        darkGreenPen = createPen(Color.FromRgb(0, 191, 0));
        darkYellowPen = createPen(Color.FromRgb(191, 191, 0));
        extraColorPenF = createPen(NetworkPalette.LightPink);
        paleGreenPen = createPen(Color.FromRgb(192, 255, 192));
    }

    public double BaseDrawingLineWidth => renderKey.BaseLineWidth;

    public Pen GetBlackPen()
    {
        return blackPen;
    }

    public Pen GetBluePen()
    {
        return bluePen;
    }

    public Pen GetDarkBluePen()
    {
        return darkBluePen;
    }

    public Pen GetDarkOrangePen()
    {
        return darkOrangePen;
    }

    public Pen GetDimGrayPen()
    {
        return dimGrayPen;
    }

    public Pen GetOliveGreenPen()
    {
        return oliveGreenPen;
    }

    public Pen GetOrangePen()
    {
        return orangePen;
    }

    public Pen GetLimeGreenPen()
    {
        return limeGreenPen;
    }

    public Pen GetRoyalBluePen()
    {
        return royalBluePen;
    }

    public Pen GetGoldPen()
    {
        return goldPen;
    }

    public Pen GetGhostWhitePen()
    {
        return ghostWhitePen;
    }

    public Pen GetGrayPen()
    {
        return grayPen;
    }

    public Pen GetNamedPenA()
    {
        return namedPenA;
    }

    public Pen GetNamedPenB()
    {
        return namedPenB;
    }

    public Pen GetLightGreenPen()
    {
        return lightGreenPen;
    }

    public Pen GetRedPen()
    {
        return redPen;
    }

    public Pen GetYellowPen()
    {
        return yellowPen;
    }

    public Pen GetSilverPen()
    {
        return silverPen;
    }

    public Pen GetWhitePen()
    {
        return whitePen;
    }

    public Pen GetExtraColorPenA()
    {
        return extraColorPenA;
    }

    public Pen GetExtraColorPenB()
    {
        return extraColorPenB;
    }

    public Pen GetRedDashedPen()
    {
        return redDashedPen;
    }

    public Pen GetBlackDashedPen()
    {
        return blackDashedPen;
    }

    public Pen GetLaneMarkingPen()
    {
        return laneMarkingPen;
    }

    public Pen GetLaneMarkingSolidPen()
    {
        return laneMarkingSolidPen;
    }

    public Pen GetStaticRoutePen()
    {
        return staticRoutePen;
    }

    public Pen GetShortestPathPen()
    {
        return shortestPathPen;
    }

    public Pen GetHighlightPen()
    {
        return highlightPen;
    }

    public Pen GetTravelTimePathPen()
    {
        return travelTimePathPen;
    }

    public Pen GetTransitLinePathPen()
    {
        return transitLinePathPen;
    }

    public Pen GetDtaPathPen()
    {
        return dtaPathPen;
    }

    public SolidColorBrush GetPrimaryBrush()
    {
        return primaryBrush;
    }

    public SolidColorBrush GetSecondaryBrush()
    {
        return secondaryBrush;
    }

    public SolidColorBrush GetTertiaryBrush()
    {
        return tertiaryBrush;
    }

    public SolidColorBrush GetQuaternaryBrush()
    {
        return quaternaryBrush;
    }

    public SolidColorBrush GetQuinaryBrush()
    {
        return quinaryBrush;
    }

    public SolidColorBrush GetSenaryBrush()
    {
        return senaryBrush;
    }

    public SolidColorBrush GetSeptenaryBrush()
    {
        return septenaryBrush;
    }

    public SolidColorBrush GetOctonaryBrush()
    {
        return octonaryBrush;
    }

    public SolidColorBrush GetLabelBrush()
    {
        return labelBrush;
    }

    public Color VolumeBandwidthColor => volumeBandwidthColor;

    public Color GetBandwidthFillColor()
    {
        return bandwidthFillColor;
    }

    public Brush GetBandwidthBrush()
    {
        return bandwidthBrush;
    }

    public Pen GetHaloPen()
    {
        return haloPen;
    }

    public Pen GetExtraColorPenC()
    {
        return extraColorPenC;
    }

    public Pen GetExtraColorPenD()
    {
        return extraColorPenD;
    }

    public Pen GetExtraColorPenE()
    {
        return extraColorPenE;
    }

    public Pen GetDarkRedPen()
    {
        return darkRedPen;
    }

    public Pen GetDarkGreenPen()
    {
        return darkGreenPen;
    }

    public Pen GetDarkYellowPen()
    {
        return darkYellowPen;
    }

    public Pen GetExtraColorPenF()
    {
        return extraColorPenF;
    }

    public Pen GetPaleGreenPen()
    {
        return paleGreenPen;
    }

    /// <summary>
    /// The pen for something that has no value to colour it by: gray, the same colour
    /// GetNamedBrush gives a name that matches no band.
    /// </summary>
    public Pen GetDefaultPen()
    {
        return GetGrayPen();
    }

    /// <summary>
    /// Maps a name to one of the six configurable brushes by ordinal string equality against
    /// strings from RuntimeGuard.Lookup. Any other name, including null, gets the shared, frozen
    /// Brushes.Gray.
    /// </summary>
    public SolidColorBrush GetNamedBrush(string name)
    {
        var key = name;
        if (key == RuntimeGuard.Lookup(1924629920))
        {
            return GetPrimaryBrush();
        }

        if (key == RuntimeGuard.Lookup(1924629928))
        {
            return GetSecondaryBrush();
        }

        if (key == RuntimeGuard.Lookup(1924629904))
        {
            return GetTertiaryBrush();
        }

        if (key == RuntimeGuard.Lookup(1924629912))
        {
            return GetQuaternaryBrush();
        }

        if (key == RuntimeGuard.Lookup(1924629888))
        {
            return GetQuinaryBrush();
        }

        return key == RuntimeGuard.Lookup(1924583088) ? GetSenaryBrush() : Brushes.Gray;
    }

    /// <summary>
    /// Turns a numeric level into a band label through NetworkPalette.GetSpeedBandLabel and
    /// resolves that label with GetNamedBrush, so a label matching none of the names yields gray.
    /// </summary>
    public SolidColorBrush GetBrushForLevel(double level)
    {
        return GetNamedBrush(NetworkPalette.GetSpeedBandLabel(level));
    }

    /// <summary>
    /// Obtained through the settings instance returned for a null argument and its
    /// GetLegendBuilder, not by calling GetOrCreate here.
    /// </summary>
    public static RenderStyles Current => DisplaySettings.GetSettingsInstance(null).GetLegendBuilder();

    /// <summary>
    /// Returns the cached instance whose key equals a fresh snapshot of settings, or builds one. A
    /// hit is returned without being moved, so eviction follows creation order, not use. After nine
    /// distinct keys, the first one built is dropped even if it was just returned, and asking for
    /// it again builds a new instance. Construction runs inside the lock, so two threads asking for
    /// the same settings get the same object.
    /// </summary>
    public static RenderStyles GetOrCreate(DisplaySettings settings)
    {
        // The snapshot is taken before locking; later changes to settings do not affect this key.
        var key = new RenderKey(settings);
        lock (syncRoot)
        {
            // Linear search by Equals; GetHashCode plays no part in the lookup.
            foreach (var cached in cache)
            {
                if (!cached.renderKey.Equals(key))
                {
                    continue;
                }

                return cached;
            }

            var created = new RenderStyles(key);
            // New instances go to the front, so the last element is always the oldest one
            // inserted.
            cache.Insert(0, created);
            // Only one instance is added per call, so removing a single element keeps the list at
            // eight.
            if (cache.Count > 8)
            {
                cache.RemoveAt(cache.Count - 1);
            }

            return created;
        }
    }

    /// <summary>
    /// Only invalidates the DisplaySettings cache. The list of RenderStyles kept here stays as it
    /// is, and its entries are reused whenever a later key matches.
    /// </summary>
    public static void Reset()
    {
        DisplaySettings.InvalidateSettingsCache();
    }

    /// <summary>
    /// The dash values are thickness multiples. The pen is frozen only after every property is set,
    /// because a frozen Freezable rejects further changes.
    /// </summary>
    private static Pen CreateDashedPen(Color color, double thickness, double[] dashes, double offset)
    {
        var pen = new Pen(new SolidColorBrush(color), thickness)
        {
            DashStyle = new DashStyle(dashes, offset),
            StartLineCap = PenLineCap.Flat,
            EndLineCap = PenLineCap.Flat
        };
        pen.Freeze();
        return pen;
    }

    /// <summary>
    /// Frozen brushes are read-only and can be used from threads other than the one that created
    /// them.
    /// </summary>
    private static SolidColorBrush CreateFrozenBrush(Color color)
    {
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }

    private sealed partial class LineWidthContext
    {
        /// <summary>
        /// CreatePen reads this through the delegate built in the constructor, and the constructor
        /// also reads it directly for the two dashed pens.
        /// </summary>
        public double LineWidth;

        public Pen CreatePen(Color color)
        {
            return NetworkPalette.GetCachedPen(color, LineWidth);
        }
    }

    /// <summary>
    /// Immutable snapshot of every display setting the constructor depends on; two keys are equal
    /// only if all nineteen values match.
    /// </summary>
    private sealed class RenderKey : IEquatable<RenderKey>
    {
        public readonly double BaseLineWidth;
        public readonly double LaneMarkingWidth;
        public readonly double LaneMarkingDashLength;
        public readonly double LaneMarkingGapLength;
        public readonly Color LaneMarkingColor;
        public readonly Color StaticRoutePathColor;
        public readonly Color ShortestPathColor;
        public readonly Color TravelTimePathColor;
        public readonly Color TransitLinePathColor;
        public readonly Color DtaPathColor;
        public readonly Color PrimaryColor;
        public readonly Color SecondaryColor;
        public readonly Color TertiaryColor;
        public readonly Color QuaternaryColor;
        public readonly Color QuinaryColor;
        public readonly Color SenaryColor;
        public readonly Color LinkLabelColor;
        public readonly Color ConnectorLabelColor;
        public readonly Color VolumeBandwidthColor2;

        /// <summary>
        /// Copies each value once; the key never reads settings again.
        /// </summary>
        public RenderKey(DisplaySettings settings)
        {
            BaseLineWidth = settings.BaseDrawingLineWidth;
            LaneMarkingWidth = settings.LaneMarkingWidth;
            LaneMarkingDashLength = settings.LaneMarkingLineLength;
            LaneMarkingGapLength = settings.LaneMarkingGapLength;
            LaneMarkingColor = settings.LaneMarkingColor;
            StaticRoutePathColor = settings.StaticRoutePathColor;
            ShortestPathColor = settings.ShortestPathColor;
            TravelTimePathColor = settings.TravelTimePathColor;
            TransitLinePathColor = settings.TransitLinePathColor;
            DtaPathColor = settings.DtaPathColor;
            PrimaryColor = settings.GetPrimaryColor();
            SecondaryColor = settings.GetSecondaryColor();
            TertiaryColor = settings.GetTertiaryColor();
            QuaternaryColor = settings.GetQuaternaryColor();
            QuinaryColor = settings.GetQuinaryColor();
            SenaryColor = settings.GetSenaryColor();
            LinkLabelColor = settings.LinkLabelColor;
            ConnectorLabelColor = settings.ConnectorLabelColor;
            VolumeBandwidthColor2 = settings.VolumeBandwidthColor;
        }

        public bool Equals(RenderKey other)
        {
            // Doubles are compared with Equals, so two NaN values count as equal, while colors use
            // the == operator.
            if (other == null || !BaseLineWidth.Equals(other.BaseLineWidth) || !LaneMarkingWidth.Equals(other.LaneMarkingWidth) || !LaneMarkingDashLength.Equals(other.LaneMarkingDashLength) ||
                !LaneMarkingGapLength.Equals(other.LaneMarkingGapLength) || LaneMarkingColor != other.LaneMarkingColor || StaticRoutePathColor != other.StaticRoutePathColor || ShortestPathColor != other.ShortestPathColor || TravelTimePathColor != other.TravelTimePathColor ||
                TransitLinePathColor != other.TransitLinePathColor || DtaPathColor != other.DtaPathColor || PrimaryColor != other.PrimaryColor || SecondaryColor != other.SecondaryColor || TertiaryColor != other.TertiaryColor ||
                QuaternaryColor != other.QuaternaryColor || QuinaryColor != other.QuinaryColor || SenaryColor != other.SenaryColor || LinkLabelColor != other.LinkLabelColor || ConnectorLabelColor != other.ConnectorLabelColor)
            {
                return false;
            }

            return VolumeBandwidthColor2 == other.VolumeBandwidthColor2;
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a RenderKey becomes null and compares unequal.
            return Equals(obj as RenderKey);
        }

        public override int GetHashCode()
        {
            // Uses only two of the fields. Keys that are equal under Equals share both, so their
            // hashes agree, while keys that differ only in other fields collide.
            return BaseLineWidth.GetHashCode() ^ LaneMarkingColor.GetHashCode();
        }
    }
}
