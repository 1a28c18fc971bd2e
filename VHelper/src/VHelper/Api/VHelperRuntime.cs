/*
 * Switches the process to invariant-culture number formatting at startup.
 */
using System.Globalization;
using System.Threading;

namespace VHelper.Api;

/// <summary>One-time process setup for callers that run headless.</summary>
public static class VHelperRuntime
{
	/// <summary>
	/// Call once at the start of every entry point, before any other VHelper or
	/// Vissim work runs.
	/// </summary>
	public static void Initialize()
	{
		UseInvariantNumberFormatting();
	}

	internal static void UseInvariantNumberFormatting()
	{
		// This covers threads created later, and the next line fixes the thread already running,
		// so 1.5 is never formatted as 1,5.
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
	}
}
