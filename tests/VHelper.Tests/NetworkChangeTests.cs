using System.Collections.Generic;
using System.Linq;
using Views;
using Xunit;

namespace VHelper.Tests;

public class NetworkChangeTests
{
    [Fact]
    public void AChangedRecordMatchesCategoriesThroughItsBreakdownItemsAndOthersThroughTheirHeadline()
    {
        var geometry = new PathReference("Links/1", "Points", "x", SettingsCategory.Geometry);
        var display = new PathReference("Links/1", "Color", "red", SettingsCategory.Display);
        var changed = new NetworkChangeRecord(ChangeKind.Changed, "1", "Link", "Link", "1", "a", SettingsCategory.Traffic, null, new[] { geometry, display });
        var added = new NetworkChangeRecord(ChangeKind.Added, "2", "Link", "Link", "2", "b", SettingsCategory.Traffic, null, new[] { geometry });
        var empty = new NetworkChangeRecord(ChangeKind.Changed, "3", "Link", "Link", "3", "c", SettingsCategory.Traffic, null, null);

        Assert.True(changed.MatchesCategories(new HashSet<SettingsCategory> { SettingsCategory.Display }));
        Assert.False(changed.MatchesCategories(new HashSet<SettingsCategory> { SettingsCategory.Traffic }));
        Assert.Equal(new[] { geometry }, changed.FilterItems(new HashSet<SettingsCategory> { SettingsCategory.Geometry }).ToArray());
        Assert.True(added.MatchesCategories(new HashSet<SettingsCategory> { SettingsCategory.Traffic }));
        Assert.False(added.MatchesCategories(new HashSet<SettingsCategory> { SettingsCategory.Geometry }));
        Assert.False(empty.MatchesCategories(new HashSet<SettingsCategory> { SettingsCategory.Traffic }));
    }
}
