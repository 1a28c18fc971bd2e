using System.Collections.Generic;
using Xunit;

namespace VHelper.Tests;

// The map editor's record dialogs: what the road marking dialog stores that the lane marking
// renderer reads back (no WPF type is touched).
public class RecordDialogTests
{
    [Fact]
    public void MarkingDirectionsTickedInTheDialogAreStoredAsTheRendererReadsThem()
    {
        string left = RuntimeGuard.Lookup(1924269244);
        string straight = RuntimeGuard.Lookup(1924518044);
        string uTurn = RuntimeGuard.Lookup(1924269266);

        // Ticked in another order, with a repeat and a tag no marking knows: each known tag is
        // stored once, in the dialog's order, and the unknown one is dropped.
        string stored = RoadMarkingHelper.FilterKnownTags(new[] { uTurn, "unknown", left, left });

        Assert.Equal(new HashSet<string> { left, uTurn }, RoadMarkingHelper.ParseMarkingSet(stored));
        Assert.Equal(RoadMarkingHelper.FilterKnownTags(new[] { left, uTurn }), stored);
        Assert.Equal(new HashSet<string> { straight }, RoadMarkingHelper.ParseMarkingSet(RoadMarkingHelper.FilterKnownTags(new[] { straight })));
        // Nothing ticked stores nothing, which the renderer reads as no direction (a straight arrow).
        Assert.Empty(RoadMarkingHelper.ParseMarkingSet(RoadMarkingHelper.FilterKnownTags(new string[0])));
    }
}
