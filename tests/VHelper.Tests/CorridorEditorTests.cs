using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace VHelper.Tests;

/// <summary>
/// The corridor editor's windows: the settings window's routing summary (the routing start in
/// effect when the working period begins and the starts that fall inside it) and the network
/// import window's template step (a registered template copied for the OSM import).
/// </summary>
public class CorridorEditorTests
{
    [Fact]
    public void RoutingSummaryTakesTheStartInEffectAndTheStartsInsideThePeriod()
    {
        List<int> starts = new List<int> { 3600, 0, 7200, 10800, 7200 };

        // At 1:30 the routing that began at 1:00 is in effect; 2:00 (twice in the list) and 3:00
        // fall inside a period up to 4:00, the end itself does not.
        Assert.Equal(3600, TimeSeriesMath.dtv(starts, 5400, 0));
        Assert.Equal(new List<int> { 7200, 10800 }, TimeSeriesMath.ubh(starts, 5400, 14400));
        Assert.Empty(TimeSeriesMath.ubh(starts, 5400, 7200));
        // A start exactly at the period's begin is the one in effect, not one inside.
        Assert.Equal(7200, TimeSeriesMath.dtv(starts, 7200, 0));
        // No start before the period, or no network: the fallback.
        Assert.Equal(-1, TimeSeriesMath.dtv(new List<int> { 3600 }, 1800, -1));
        Assert.Equal(0, TimeSeriesMath.dtv(null, 1800, 0));
        Assert.Empty(TimeSeriesMath.ubh(null, 0, 3600));
    }

    [Fact]
    public void TemplateIsCheckedAndCopiedUnderAFreeName()
    {
        string folder = Path.Combine(Path.GetTempPath(), "cea-templates-" + Guid.NewGuid().ToString("N"));
        string target = Path.Combine(folder, "study");
        Directory.CreateDirectory(folder);
        try
        {
            string source = Path.Combine(folder, "base.inpx");
            File.WriteAllText(source, "<network version=\"11.00-07\"><links/></network>");
            VissimNetworkTemplate template = TemplateFiles.LoadTemplates(folder)[0];

            string first = CorridorEditor.NetworkTemplateLoader.ResolveTemplate(template, target);
            string second = CorridorEditor.NetworkTemplateLoader.ResolveTemplate(template, target);

            Assert.Equal(Path.Combine(target, "base.inpx"), first);
            Assert.Equal(Path.Combine(target, "base_2.inpx"), second);
            Assert.Equal(File.ReadAllText(source), File.ReadAllText(second));

            // A template whose file no longer parses is refused before anything is copied.
            File.WriteAllText(source, "<network version=\"11\"><links>");
            Assert.Throws<IOException>(() => CorridorEditor.NetworkTemplateLoader.ResolveTemplate(template));
            Assert.False(File.Exists(Path.Combine(target, "base_3.inpx")));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
