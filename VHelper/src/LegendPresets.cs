/*
 * Builds two fixed legend presets once, in the static constructor, and exposes them both
 * individually and as the Legends list in primary-then-secondary order. Each preset holds four
 * SeriesEntry levels indexed 1 to 4 and three RingStyle entries produced by BuildRings. The
 * primary levels set width, gap and speed, while the secondary levels set lane width and a minimum
 * and maximum gap. The presets are shared static objects, so any change a caller makes to them is
 * seen everywhere.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

internal static partial class LegendPresets
{
    /// <summary>
    /// Static field initializers run before the static constructor body, so these colors are
    /// already set when the presets use them.
    /// </summary>
    private static readonly Color DarkRed = Color.FromRgb(169, 47, 58);

    private static readonly Color Red = Color.FromRgb(205, 75, 75);

    private static readonly Color Green = Color.FromRgb(59, 149, 107);

    private static readonly Color Orange = Color.FromRgb(230, 134, 36);

    private static readonly Color DarkOrange = Color.FromRgb(196, 92, 18);

    internal static readonly ZoneDefinition PrimaryLegend;

    internal static readonly ZoneDefinition SecondaryLegend;

    internal static readonly IReadOnlyList<ZoneDefinition> Legends;

    /// <summary>
    /// Runs once, on first use of the class; if any lookup or setter throws here, the type fails to
    /// initialize and every later access throws TypeInitializationException.
    /// </summary>
    static LegendPresets()
    {
        var primary = new ZoneDefinition();
        primary.Name = RuntimeGuard.Lookup(1924552899);
        primary.SetPriority(1);
        primary.SetCode(RuntimeGuard.Lookup(1924562609));
        var primaryItems = new SeriesEntry[4];

        // The four level labels use the same lookup keys in both presets, so levels with the same
        // index share a label.
        var primaryFirst = new SeriesEntry { Label = RuntimeGuard.Lookup(1924552753) };
        primaryFirst.SetIndex(1);
        primaryFirst.SetWidth(1.8288000000000002);
        primaryFirst.SetGap(1.5);
        primaryFirst.SetSpeed(10d);
        primaryFirst.Ring = DarkRed;
        primaryItems[0] = primaryFirst;

        var primarySecond = new SeriesEntry { Label = RuntimeGuard.Lookup(1924552741) };
        primarySecond.SetIndex(2);
        primarySecond.SetWidth(1.6764000000000001);
        primarySecond.SetGap(1.2);
        primarySecond.SetSpeed(8d);
        primarySecond.Ring = Red;
        primaryItems[1] = primarySecond;

        // Unlike the other levels, the third level is given no Ring color, in both presets.
        var primaryThird = new SeriesEntry { Label = RuntimeGuard.Lookup(1924552750) };
        primaryThird.SetIndex(3);
        primaryThird.SetWidth(1.5);
        primaryThird.SetGap(0.9);
        primaryThird.SetSpeed(4d);
        primaryItems[2] = primaryThird;

        var primaryFourth = new SeriesEntry { Label = RuntimeGuard.Lookup(1924552720) };
        primaryFourth.SetIndex(4);
        primaryFourth.SetWidth(1.3716000000000002);
        primaryFourth.SetGap(0.8);
        primaryFourth.SetSpeed(3d);
        primaryFourth.Ring = Green;
        primaryItems[3] = primaryFourth;

        primary.Capacity = primaryItems;
        // Only the minimum-green values differ between the two presets' rings: the secondary
        // values (-1, -1.2192, -1.524) are exactly twice the primary ones (-0.5, -0.6096, -0.762).
        primary.SetLinks(BuildRings(-0.5, -0.6096, -0.762));
        PrimaryLegend = primary;

        var secondary = new ZoneDefinition();
        secondary.Name = RuntimeGuard.Lookup(1924552709);
        secondary.SetPriority(2);
        secondary.SetCode(RuntimeGuard.Lookup(1924562247));
        var secondaryItems = new SeriesEntry[4];

        var secondaryFirst = new SeriesEntry { Label = RuntimeGuard.Lookup(1924552753) };
        secondaryFirst.SetIndex(1);
        secondaryFirst.SetLaneWidth(2.286);
        secondaryFirst.SetMinGap(3d);
        secondaryFirst.SetMaxGap(4d);
        secondaryFirst.Ring = DarkRed;
        secondaryItems[0] = secondaryFirst;

        var secondarySecond = new SeriesEntry { Label = RuntimeGuard.Lookup(1924552741) };
        secondarySecond.SetIndex(2);
        secondarySecond.SetLaneWidth(2d);
        secondarySecond.SetMinGap(2.5);
        secondarySecond.SetMaxGap(3.5);
        secondarySecond.Ring = Red;
        secondaryItems[1] = secondarySecond;

        var secondaryThird = new SeriesEntry { Label = RuntimeGuard.Lookup(1924552750) };
        secondaryThird.SetIndex(3);
        secondaryThird.SetLaneWidth(2d);
        secondaryThird.SetMinGap(2d);
        secondaryThird.SetMaxGap(3d);
        secondaryItems[2] = secondaryThird;

        var secondaryFourth = new SeriesEntry { Label = RuntimeGuard.Lookup(1924552720) };
        secondaryFourth.SetIndex(4);
        secondaryFourth.SetLaneWidth(1.524);
        secondaryFourth.SetMinGap(1.5);
        secondaryFourth.SetMaxGap(2.5);
        secondaryFourth.Ring = Green;
        secondaryItems[3] = secondaryFourth;

        secondary.Capacity = secondaryItems;
        secondary.SetLinks(BuildRings(-1d, -1.2192, -1.524));
        SecondaryLegend = secondary;

        // This order determines the order in which FlattenLegendItems yields items.
        Legends = new ZoneDefinition[] { PrimaryLegend, SecondaryLegend };
    }

    /// <summary>
    /// Called once per preset, so each preset gets its own array and RingStyle objects rather than
    /// sharing them. Offset, duration, gap, max-green, yellow and weight values are fixed, and the
    /// three arguments supply the min-green values in ring order.
    /// </summary>
    private static IReadOnlyList<RingStyle> BuildRings(double firstMinGreen, double secondMinGreen, double thirdMinGreen)
    {
        var rings = new RingStyle[3];

        var first = new RingStyle { Label = RuntimeGuard.Lookup(1924552714) };
        first.SetIndex(1);
        first.SetOffset(-4d);
        first.SetDuration(-3d);
        first.SetGap(-1d);
        first.SetMinGreen(firstMinGreen);
        first.SetMaxGreen(0.6);
        first.SetYellow(-3d);
        // The first ring is the only one disabled and the only one left without a Ring color.
        first.SetEnabled(false);
        first.SetWeight(0.5);
        rings[0] = first;

        var second = new RingStyle { Label = RuntimeGuard.Lookup(1924552829) };
        second.SetIndex(2);
        second.SetOffset(-4.2672);
        second.SetDuration(-3.3528000000000002);
        second.SetGap(-1.0668);
        second.SetMinGreen(secondMinGreen);
        second.SetMaxGreen(0.45);
        second.SetYellow(-4.572);
        second.SetEnabled(true);
        second.SetWeight(0.5);
        second.Ring = Orange;
        rings[1] = second;

        var third = new RingStyle { Label = RuntimeGuard.Lookup(1924552807) };
        third.SetIndex(3);
        third.SetOffset(-4.572);
        third.SetDuration(-3.6576000000000004);
        third.SetGap(-1.2192);
        third.SetMinGreen(thirdMinGreen);
        third.SetMaxGreen(0.25);
        third.SetYellow(-6.096);
        third.SetEnabled(true);
        third.SetWeight(0.45720000000000005);
        third.Ring = DarkOrange;
        rings[2] = third;

        return rings;
    }

    /// <summary>
    /// Lazily concatenates the items GetLegendItems returns for each legend, primary first; nothing
    /// runs until the result is enumerated.
    /// </summary>
    internal static IEnumerable<RouteIdentifier> FlattenLegendItems()
    {
        return Legends.SelectMany(GetLegendItems);
    }

    /// <summary>
    /// Each level of the legend paired with each of its rings, level-major, every identifier given
    /// the legend as its parent group so that its Number and Name can be read.
    /// </summary>
    private static IEnumerable<RouteIdentifier> GetLegendItems(ZoneDefinition legend)
    {
        foreach (RouteIdentifier item in legend.EnumerateLinkPairs())
        {
            item.SetParentGroup(legend);
            yield return item;
        }
    }
}
