using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Views;
using Xunit;

namespace VHelper.Tests;

// Job 43 (compare networks): the change list compares the two network documents section by
// section, and a value that differs only within the tolerance is no change. (Sections with child
// objects are keyed by attribute names that are hidden strings, so those are not run here.)
public class NetworkCompareTests
{
    [Fact]
    public void SectionSettingsAreComparedWithinTheTolerance()
    {
        XDocument older = XDocument.Parse("<network timeStamp=\"a\"><simulation period=\"3600\" seed=\"42\"/><evaluation on=\"1\"/></network>");
        XDocument newer = XDocument.Parse("<network timeStamp=\"b\"><simulation period=\"3600.0000001\" seed=\"7\"/></network>");

        ReportSection2 report = XmlDiffer.CompareDocuments(older, newer, 0.001m, CancellationToken.None);

        NetworkChangeRecord simulation = Assert.Single(report.GetItems(), change => change.GetKey() == "simulation");
        Assert.Equal(ChangeKind.Changed, simulation.Kind);
        Assert.Equal(new[] { "seed" }, simulation.GetItems().Select(item => item.Path));
        NetworkChangeRecord evaluation = Assert.Single(report.GetItems(), change => change.GetKey() == "evaluation");
        Assert.Equal(new[] { "on" }, evaluation.GetItems().Select(item => item.Path));
        Assert.Equal("a", report.GetTitle());
        Assert.Equal("b", report.GetSubtitle());
    }
}
