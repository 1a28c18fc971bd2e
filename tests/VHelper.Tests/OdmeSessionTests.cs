using Xunit;

namespace VHelper.Tests;

public class OdmeSessionTests
{
    // The session's point tables hold WPF points, so this runs on Windows only.
    [WindowsFact]
    public void VissimLinkCountsMapToTheEdgeOfTheirCountSection()
    {
        // Link 10 runs 0-100 m in three edges; a connector leaves it at 40 m.
        var session = new NetworkODMESession { IsVissim = true };
        session.Edges.Add(new NetworkODMEEdge { Id = 1, From = 1, To = 2, OriginalLinkKey = "10", StartDistance = 0, EndDistance = 40, Cost = 1 });
        session.Edges.Add(new NetworkODMEEdge { Id = 2, From = 2, To = 3, OriginalLinkKey = "10", StartDistance = 40, EndDistance = 70, Cost = 1 });
        session.Edges.Add(new NetworkODMEEdge { Id = 3, From = 3, To = 4, OriginalLinkKey = "10", StartDistance = 70, EndDistance = 100, Cost = 1 });
        session.CountAttachments.Add(new ODMECountAttachment { LinkId = 10, ConnectorId = 99, Distance = 40 });
        var count = new NetworkODMETarget { Key = "L10", Kind = NetworkODMETargetKind.Link, NodeId = 10, RequiresCountPosition = true, Target = 500 };
        session.Targets.Add(count);

        count.CountSectionKey = "Edge:2";
        session.UpdateVissimMappings();
        Assert.Equal(new[] { 2 }, count.EntryEdges);
        Assert.Null(count.MappingIssue);

        count.CountSectionKey = "Auto";
        count.CountPositionMeters = 80;
        session.UpdateVissimMappings();
        Assert.Equal(new[] { 3 }, count.EntryEdges);
        Assert.StartsWith("Auto:", count.CountMapping);

        // Without a position or a single centroid, a link with a mid-link connector can't be placed.
        count.CountPositionMeters = null;
        session.UpdateVissimMappings();
        Assert.Empty(count.EntryEdges);
        Assert.NotNull(count.MappingIssue);

        count.CountSectionKey = "Untagged";
        session.UpdateVissimMappings();
        Assert.Empty(count.EntryEdges);
        Assert.NotNull(count.MappingIssue);
    }
}
