/*
 * Looks up message texts by key in the LocalizationHelper resource (LocalizationHelper.resx beside
 * this file, embedded under this class's name). It holds the keys of the built code that names them.
 */
using System.Resources;

internal static class LocalizationHelper
{
	private static readonly ResourceManager resources = new ResourceManager(typeof(LocalizationHelper));

	internal static string GetLocalizedString(string key)
	{
		return resources.GetString(key);
	}
}
