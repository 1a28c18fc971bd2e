/*
 * The result list window's column tests (the lost lambda cache PredicateCache). Their bodies are
 * lost and the row type, CountComparison2, has several fitting members for each test (the strings
 * Control, Path, Kind, Corridor; the optional Element, ODME, Served, DifferencePercent), and the
 * window's columns name no property, so nothing tells which member each test reads. They stay
 * aside as partial-method stand-ins: until written, no row passes a test, so the columns that
 * depend on row content stay collapsed (the flag, bound and secondary columns still follow the
 * window's two switches).
 */
namespace Views
{
    public sealed partial class ItemListWindow
    {
        private sealed partial class PredicateCache
        {
            internal bool IsPrimary(CountComparison2 row) { bool __result = false; IsPrimaryAside(row, ref __result); return __result; }
            internal bool IsSecondary(CountComparison2 row) { bool __result = false; IsSecondaryAside(row, ref __result); return __result; }
            internal bool HasSummary(CountComparison2 row) { bool __result = false; HasSummaryAside(row, ref __result); return __result; }
            internal bool HasDetail(CountComparison2 row) { bool __result = false; HasDetailAside(row, ref __result); return __result; }
            internal bool HasStatus(CountComparison2 row) { bool __result = false; HasStatusAside(row, ref __result); return __result; }
            partial void IsPrimaryAside(CountComparison2 row, ref bool __result);
            partial void IsSecondaryAside(CountComparison2 row, ref bool __result);
            partial void HasSummaryAside(CountComparison2 row, ref bool __result);
            partial void HasDetailAside(CountComparison2 row, ref bool __result);
            partial void HasStatusAside(CountComparison2 row, ref bool __result);
        }
    }
}
