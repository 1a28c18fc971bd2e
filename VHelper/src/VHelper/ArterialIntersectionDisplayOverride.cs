/*
 * Pairs an access point key with a flag saying whether it is displayed.
 */
namespace VHelper;

public sealed class ArterialIntersectionDisplayOverride {
	public string AccessPointKey { get; set; }
	public bool IsDisplayed { get; set; }
}
