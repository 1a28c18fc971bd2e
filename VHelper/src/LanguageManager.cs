/*
 * Looks up the program's message texts by key in the LanguageManager resource (LanguageManager.resx
 * beside this file, embedded under this class's name), which holds every key the code names.
 */
using System.Resources;

internal static class LanguageManager
{
	private static readonly ResourceManager resources = new ResourceManager(typeof(LanguageManager));

	internal static string GetString(string key)
	{
		return resources.GetString(key);
	}
}
