/*
 * The named UI strings of the reduced speed area dialog (ReductionEditorWindow, which calls them
 * Wording.X), read from the LanguageManager table like the main window's in Strings.cs: each key's
 * text is its own name.
 */
internal static partial class Strings
{
    internal static string Add => LanguageManager.GetString(nameof(Add));
    internal static string BottleneckCloneSeedRequired => LanguageManager.GetString(nameof(BottleneckCloneSeedRequired));
    internal static string BottleneckExpectedDelayInitializationEdit => LanguageManager.GetString(nameof(BottleneckExpectedDelayInitializationEdit));
    internal static string Delete => LanguageManager.GetString(nameof(Delete));
    internal static string RouteComponentEmptyHint => LanguageManager.GetString(nameof(RouteComponentEmptyHint));
    internal static string SegmentRemark => LanguageManager.GetString(nameof(SegmentRemark));
    internal static string SegmentSlowdownBottleneckDischargeRate => LanguageManager.GetString(nameof(SegmentSlowdownBottleneckDischargeRate));
    internal static string SegmentSlowdownBottleneckEdit => LanguageManager.GetString(nameof(SegmentSlowdownBottleneckEdit));
    internal static string SegmentSlowdownBottleneckRelPos => LanguageManager.GetString(nameof(SegmentSlowdownBottleneckRelPos));
    internal static string SegmentSlowdownBottleneckSlowdownRate => LanguageManager.GetString(nameof(SegmentSlowdownBottleneckSlowdownRate));
    internal static string SegmentSlowdownBottleneckSource => LanguageManager.GetString(nameof(SegmentSlowdownBottleneckSource));
    internal static string SegmentSlowdownBottleneckTargetSpeed => LanguageManager.GetString(nameof(SegmentSlowdownBottleneckTargetSpeed));
    internal static string SpeedDistribution => LanguageManager.GetString(nameof(SpeedDistribution));
    internal static string StaticsNo => LanguageManager.GetString(nameof(StaticsNo));
    internal static string VehicleType => LanguageManager.GetString(nameof(VehicleType));
}
