using Xunit;

namespace VHelper.Tests;

// Count import matches column and station names by their words: NameSplitter turns identifiers
// into lower-case words split at separators, camel case and digit runs.
public class CountImportTests
{
    [Theory]
    [InlineData("HTTPServer2Id", "http server 2 id")]
    [InlineData("laneId", "lane id")]
    [InlineData("  __Count--Station_7  ", "count station 7")]
    [InlineData(null, "")]
    public void NamesSplitIntoLowerCaseWords(string name, string words)
    {
        Assert.Equal(words, NameSplitter.SplitWords(name));
    }
}
