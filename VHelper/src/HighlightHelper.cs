/*
 * Toggles a highlight over tagged drawing visuals in a WPF container. HighlightAt hit-tests a
 * point and derives a key from the hit visual's tag. It then either dims every visual unrelated to
 * that tag or clears the highlight when the same key or empty space is hit again. The current
 * highlight is stored on the container through a private attached property. A highlighted visual
 * that is no longer in the tree is therefore treated as not highlighted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

/// <summary>
/// <para type="Wichtig">Hilfsmethoden zum Hervorheben zusammengehöriger Zeichnungselemente.</para>
/// </summary>
internal static class HighlightHelper
{
    /// <summary>
    /// <para type="Wichtig">Speichert für ein Element, welches Element hervorgehoben ist.</para>
    /// </summary>
    private static readonly DependencyProperty HighlightStateProperty = DependencyProperty.RegisterAttached(RuntimeGuard.Lookup(1924440245), typeof(HighlightState), typeof(HighlightHelper));

    /// <summary>
    /// <para type="Wichtig">Sucht das getroffene Zeichnungselement im Container und hebt es samt den damit verbundenen Elementen hervor oder hebt eine bestehende Hervorhebung wieder auf.</para>
    /// </summary>
    /// <param name="ramp">
    /// <para type="Wichtig">Container.</para>
    /// </param>
    /// <param name="hitTestPoint">
    /// <para type="Wichtig">Pixelkoordinaten relativ zum Koordinatenursprung im Container.</para>
    /// </param>
    /// <param name="filter">
    /// <para type="Wichtig">Vorselektion der zu prüfenden Objekte im Container.</para>
    /// </param>
    /// <returns>
    /// <para type="Wichtig">Ja, falls ein Objekt selektiert wurde.</para>
    /// </returns>
    internal static bool HighlightAt(Visual ramp, Point hitTestPoint, HitTestFilterCallback filter)
    {
        DrawingVisual r = null;

        // Hit testing continues through all hits, so r ends as the last visual reported. The
        // filter must let only DrawingVisual hits through, because the cast would otherwise throw.
        VisualTreeHelper.HitTest(ramp, filter, new HitTestResultCallback(result => { r = (DrawingVisual)result.VisualHit; return HitTestResultBehavior.Continue; }), new PointHitTestParameters(hitTestPoint));

        HighlightState hi = ramp.GetValue(HighlightStateProperty) as HighlightState;

        // A click on empty space with nothing highlighted changes nothing and returns false.
        if (r == null && hi == null)
        {
            return false;
        }

        List<DrawingVisual> dvComponents = new List<DrawingVisual>();

        CollectTagged(ramp, dvComponents);

        // The stored key counts only if its visual is still among the collected components, so
        // stale state from a redrawn container is ignored.
        string s1 = r == null ? null : KeyOf((NamedItem)r.ReadLocalValue(FrameworkElement.TagProperty)), s2 = hi != null && dvComponents.Contains(hi.visual) ? hi.key : null;

        // Hitting nothing or hitting the same key again restores full opacity on every component
        // and clears the state. It returns true for the toggle-off and false for empty space.
        if (s1 == null || s1 == s2)
        {
            foreach (DrawingVisual item in dvComponents)
            {
                item.Opacity = 1;
            }

            ramp.SetValue(HighlightStateProperty, null);

            return s1 != null;
        }

        ApplyHighlight(dvComponents, (NamedItem)r.ReadLocalValue(FrameworkElement.TagProperty));

        ramp.SetValue(HighlightStateProperty, new HighlightState { key = s1, visual = r });

        return true;
    }

    /// <summary>
    /// A KeyedSetting tag yields its key with a prefix. Any other tag must be a TrackedNameSets, or
    /// the cast throws. Its primary names are sorted ordinally and joined with ";", so {"b","a"}
    /// and {"a","b"} give the same key ending in "a;b".
    /// </summary>
    private static string KeyOf(NamedItem tag) => tag is KeyedSetting keyedTag ? "VISSIM_LINK_CONNECTOR_AREA_OBJ_KEY_" + keyedTag.Key : "VISSIM_LINK_CONNECTOR_AREA_OBJ_VISUAL_NAME_" + string.Join(";", ((TrackedNameSets)tag).GetPrimarySet().OrderBy(x => x, StringComparer.Ordinal));

    private static void ApplyHighlight(List<DrawingVisual> components, NamedItem tag)
    {
        HashSet<string> involvedConnectors = new HashSet<string>();

        foreach (DrawingVisual dv in components)
        {
            if (!(dv.ReadLocalValue(FrameworkElement.TagProperty) is TrackedNameSets componentTag))
            {
                continue;
            }

            // For a keyed click, a component matches when its secondary set contains the key.
            // Otherwise it matches when its primary set shares at least one name with the clicked
            // tag's primary set. Non-matching components drop to opacity 0.12.
            bool hasPossibleItems = tag is KeyedSetting key ? componentTag.GetSecondarySet().Contains(key.Key) : componentTag.GetPrimarySet().Overlaps(((TrackedNameSets)tag).GetPrimarySet());

            dv.Opacity = hasPossibleItems ? 1 : 0.12;

            if (hasPossibleItems)
            {
                involvedConnectors.UnionWith(componentTag.GetSecondarySet());
            }
        }

        // The second pass runs after all matches are known. Keyed visuals stay visible only if a
        // matching component lists their key, so a clicked keyed visual that no component
        // references is dimmed too.
        foreach (DrawingVisual item in components)
        {
            if (item.ReadLocalValue(FrameworkElement.TagProperty) is KeyedSetting keyedTag)
            {
                item.Opacity = involvedConnectors.Contains(keyedTag.Key) ? 1 : 0.12;
            }
        }
    }

    /// <summary>
    /// <para type="Wichtig">Durchsucht rekursiv den Inhalt eines Containers nach gekennzeichneten Zeichnungselementen.</para>
    /// </summary>
    /// <param name="context">
    /// <para type="Wichtig">Rekursionskontext mit dependency object.</para>
    /// </param>
    /// <param name="dvComponents">
    /// <para type="Wichtig">Empfänger der gefundenen Zeichnungselemente.</para>
    /// </param>
    private static void CollectTagged(DependencyObject context, List<DrawingVisual> dvComponents)
    {
        DrawingVisual dv = context as DrawingVisual;

        // Only locally set tags that are NamedItem count, and the container itself is included
        // when it qualifies. The list is filled depth-first in tree order.
        if (dv != null && dv.ReadLocalValue(FrameworkElement.TagProperty) is NamedItem)
        {
            dvComponents.Add(dv);
        }

        int num = VisualTreeHelper.GetChildrenCount(context);

        for (int i = 0; i < num; i++)
        {
            CollectTagged(VisualTreeHelper.GetChild(context, i), dvComponents);
        }
    }

    /// <summary>
    /// <para type="Wichtig">Speichert das hervorgehobene Element und seinen Schlüssel.</para>
    /// </summary>
    private sealed class HighlightState
    {
        /// <summary>
        /// <para type="Wichtig">Schlüssel des hervorgehobenen Elements.</para>
        /// </summary>
        internal string key;

        /// <summary>
        /// <para type="Wichtig">Das hervorgehobene Element.</para>
        /// </summary>
        internal DrawingVisual visual;
    }
}
