/*
 * Holds the fixed list of recognized vehicle class names and turns a name into a lowercase lookup
 * key.
 */
using System.Collections.Generic;

public static class CultureKeys
{
	public static readonly IReadOnlyList<string> KnownNames = new string[7] { "Car", "HGV", "Bus", "Cyclist", "Motorcycle", "Other", "Passenger car" };

	internal static string NormalizeKey(string name)
	{
		return name == "Passenger car" ? "passenger_car" : (name ?? string.Empty).ToLowerInvariant();
	}
}
