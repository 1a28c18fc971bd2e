using System.Collections.Generic;
using Xunit;

namespace VHelper.Tests;

public class RouteMatchingTests
{
    [Fact]
    public void WithoutSequencesARoutePassesWhenItHoldsTheLink()
    {
        var m = new SequenceMatcher { LinkId = 7 };
        Assert.True(m.Matches(new List<long> { 3, 7, 9 }));
        Assert.False(m.Matches(new List<long> { 3, 9 }));
        Assert.False(m.Matches(null));
    }

    [Fact]
    public void ASequenceMustBeAContiguousRunAndLaterOccurrencesAreTried()
    {
        var m = new SequenceMatcher { Sequences = new List<List<long>> { new List<long> { 1, 3 } } };
        Assert.True(m.Matches(new List<long> { 1, 2, 1, 3 }));
        Assert.False(m.Matches(new List<long> { 1, 2, 3 }));
        Assert.False(m.Matches(new List<long> { 2, 1 }));
    }

    [Fact]
    public void AnExcludedSuccessorRejectsAOneLinkSequence()
    {
        var m = new SequenceMatcher
        {
            Sequences = new List<List<long>> { new List<long> { 5 } },
            ExcludedSuccessors = new Dictionary<long, HashSet<long>> { [5] = new HashSet<long> { 7 } },
        };
        Assert.False(m.Matches(new List<long> { 5, 7 }));
        Assert.True(m.Matches(new List<long> { 5, 8 }));
        Assert.True(m.Matches(new List<long> { 4, 5 }));
    }

    [Fact]
    public void LinkSequencesAreFoundAsRunsFromTheGivenStart()
    {
        var tokens = new List<string> { "10", "11", "12", "10", "11" };
        Assert.Equal(3, TokenMatcher.FindSequenceFrom(tokens, new[] { "10", "11" }, 1));
        Assert.Equal(-1, TokenMatcher.FindSequenceFrom(tokens, new[] { "12", "11" }, 0));
        Assert.True(TokenMatcher.ContainsSequence(tokens, new[] { "11", "12" }));
        Assert.False(TokenMatcher.ContainsSequence(tokens, new string[0]));
    }
}
