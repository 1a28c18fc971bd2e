using Xunit;

namespace VHelper.Tests;

public class RouteImportSummaryTests
{
    private static SolverStatus Status(bool succeeded, int first, int second, string message)
    {
        var status = new SolverStatus();
        status.Succeeded(succeeded);
        status.Attempt(first);
        status.MaxAttempts(second);
        status.Message(message);
        return status;
    }

    [Fact]
    public void AnImportSummaryCountsItsItemsAndListsTheMessagesOfThoseThatFailed()
    {
        var report = new SummaryReport();
        report.GetItems().Add(Status(true, 3, 1, "first sheet"));
        report.GetItems().Add(Status(false, 2, 0, "second sheet skipped"));

        Assert.Equal(1, report.CountActiveItems());
        Assert.Equal(1, report.CountIdleItems());
        Assert.Equal(5, report.SumFirstValues());
        Assert.Equal(1, report.SumSecondValues());
        string text = report.BuildReport("details");
        Assert.Contains("details", text);
        Assert.Contains("  second sheet skipped", text);
        Assert.DoesNotContain("first sheet", text);

        // An item that ended in an exception gives the short form, without the message list.
        report.GetItems()[1].Error(new System.InvalidOperationException());
        Assert.DoesNotContain("second sheet skipped", report.BuildReport("details"));
    }
}
