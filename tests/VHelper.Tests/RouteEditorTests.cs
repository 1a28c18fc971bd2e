using System.Collections.Generic;
using Xunit;

namespace VHelper.Tests;

// The route editor's link drawing asks the network editor for the lane widths a new link starts
// with: those of the link it is drawn from, or none (the editor's default) when it starts off
// any link (Windows only: the network model holds WPF points).
public class RouteEditorTests
{
    [WindowsFact]
    public void NewLinkTakesTheTemplateLinksLaneWidths()
    {
        VISSIMNetwork network = NetworkEditorEditingTests.Load();
        var editor = new NetworkEditor(network);

        Assert.Equal(new List<float> { 3.5f, 3.25f }, editor.apzb(1));
        Assert.Null(editor.apzb(0));
        Assert.Null(editor.apzb(99));
    }
}
