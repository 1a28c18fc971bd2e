/*
 * The library's licence guards under the names its demand and network entry points call. Both are
 * the throwing form of the one check in AppInfo2.
 */
internal static class DemandConfig
{
	internal static void PhaseCallback(double level) => AppInfo2.Verify(level);

	internal static void aczb(double level) => AppInfo2.Verify(level);
}
