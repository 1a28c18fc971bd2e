/*
 * Builds string keys by joining a looked-up prefix or separator with a value or id. TryParseKey
 * reverses FormatKey and FormatIdKey by checking for their shared prefix.
 */
using System;

internal static class KeyBuilder
{
	internal static string FormatKey(string value)
	{
		return RuntimeGuard.Lookup(1924293715) + value;
	}

	internal static string FormatIdKey(long id)
	{
		return RuntimeGuard.Lookup(1924293715) + id.ToString();
	}

	internal static string FormatAltIdKey(long id)
	{
		return RuntimeGuard.Lookup(1924293722) + id.ToString();
	}

	internal static string FormatAltKey(string value)
	{
		return RuntimeGuard.Lookup(1924293709) + value;
	}

	internal static string FormatKeyWithSuffix(long id, string suffix)
	{
		return RuntimeGuard.Lookup(1924293709) + id.ToString() + RuntimeGuard.Lookup(1924536365) + suffix;
	}

	internal static string FormatFlaggedKey(bool flag, long id)
	{
		return (flag ? RuntimeGuard.Lookup(1924294079) : RuntimeGuard.Lookup(1924294068)) + id.ToString();
	}

	internal static string FormatTargetKey(VHelper.NetworkODMETargetKind kind, long id)
	{
		// Uses the enum member's name text, not its number, before the separator.
		return kind.ToString() + RuntimeGuard.Lookup(1924536365) + id.ToString();
	}

	internal static bool TryParseKey(string key, out string value)
	{
		// Strips exactly two characters after the prefix check; a null key or one without the
		// prefix yields false and a null value.
		value = ((key != null && key.StartsWith(RuntimeGuard.Lookup(1924293715))) ? key.Substring(2) : null);
		return value != null;
	}
}
