/*
 * Decides whether a demand class or a SignalSettings route counts as high-occupancy. A route
 * qualifies at once when its trimmed name matches one of the looked-up names, or when its
 * letters-and-digits form starts with a looked-up prefix. Otherwise its allowed vehicle types are
 * gathered from the network, and it qualifies only if at least one type has a known name suffix
 * and at least one type passes the cached predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;

public static partial class HighOccupancyClassifier
{
	public static bool IsHighOccupancyClass(this CorridorDemandClass a)
	{
		// Only HOV, HOT and Express return true; every other member returns false.
		return a == CorridorDemandClass.HOV || a == CorridorDemandClass.HOT || a == CorridorDemandClass.Express;
	}

	public static bool IsHighOccupancyRoute(this VISSIMNetwork n, SignalSettings vc)
	{
		bool result;
		if (HighOccupancyClassifier.IsHighOccupancyName(vc))
		{
			result = true;
		}
		else
		{
			List<VISSIMVehicleType> types = HighOccupancyClassifier.GetVehicleTypes(n, vc);
			// No matching types means false; this includes a null network, null vehicle types or a
			// null allowed-ID list.
			bool flag = types.Count == 0;
			if (flag)
			{
				result = false;
			}
			else
			{
				bool hasCar = types.Any(new Func<VISSIMVehicleType, bool>(HighOccupancyClassifier.HasKnownTypeSuffix));
				bool hasHgv = types.Any(HighOccupancyClassifier.ClassifierCache.VehicleTypePredicate ?? (HighOccupancyClassifier.ClassifierCache.VehicleTypePredicate = new Func<VISSIMVehicleType, bool>(HighOccupancyClassifier.ClassifierCache.Instance.IsTruckType)));
				// Different types may meet the two conditions; no single type has to meet both.
				result = (hasCar && hasHgv);
			}
		}
		return result;
	}

	public static bool IsHighOccupancyName(this SignalSettings vc)
	{
		// A null settings object or a null name is treated as an empty name. Example: " A-1 b "
		// trims to "A-1 b" and compacts to "A1b". The exact matches use the trimmed text and the
		// prefix check uses the compact text, all ignoring case.
		string n = (((vc != null) ? vc.Name : null) ?? string.Empty).Trim();
		string compact = new string((from x in n
		where char.IsLetterOrDigit(x)
		select x).ToArray<char>());
		return string.Equals(n, RuntimeGuard.Lookup(1924627199), StringComparison.OrdinalIgnoreCase) || string.Equals(n, RuntimeGuard.Lookup(1924635948), StringComparison.OrdinalIgnoreCase) || string.Equals(n, RuntimeGuard.Lookup(1924635929), StringComparison.OrdinalIgnoreCase) || compact.StartsWith(RuntimeGuard.Lookup(1924636017), StringComparison.OrdinalIgnoreCase);
	}

	private static List<VISSIMVehicleType> GetVehicleTypes(VISSIMNetwork n, SignalSettings v)
	{
		HighOccupancyClassifier.TypeIdFilter filter = new HighOccupancyClassifier.TypeIdFilter();
		bool flag = ((n != null) ? n.VehicleTypes : null) == null || ((v != null) ? v.AllowedIds : null) == null;
		List<VISSIMVehicleType> result;
		if (flag)
		{
			result = new List<VISSIMVehicleType>();
		}
		else
		{
			// AllowedTypeIds is filled before the Where query is enumerated, and the HashSet drops
			// duplicate IDs.
			filter.AllowedTypeIds = new HashSet<int>(v.AllowedIds);
			// GroupBy keys each type with GetTypeId and the Select keeps one element per group through
			// GetFirstType, so types that share a key appear only once in the list.
			result = n.VehicleTypes
				.Where(new Func<VISSIMVehicleType, bool>(filter.IsAllowedType))
				.GroupBy(HighOccupancyClassifier.ClassifierCache.VehicleTypeKeySelector ?? (HighOccupancyClassifier.ClassifierCache.VehicleTypeKeySelector = new Func<VISSIMVehicleType, int>(HighOccupancyClassifier.ClassifierCache.Instance.GetTypeId)))
				.Select(HighOccupancyClassifier.ClassifierCache.GroupSelector ?? (HighOccupancyClassifier.ClassifierCache.GroupSelector = new Func<IGrouping<int, VISSIMVehicleType>, VISSIMVehicleType>(HighOccupancyClassifier.ClassifierCache.Instance.GetFirstType)))
				.ToList<VISSIMVehicleType>();
		}
		return result;
	}

	private static bool HasKnownTypeSuffix(VISSIMVehicleType vt)
	{
		return NameSplitter.HasKnownSuffix(vt?.Name);
	}

	[Serializable]
	private sealed partial class ClassifierCache
	{
		public static Func<VISSIMVehicleType, bool> VehicleTypePredicate;

		public static Func<VISSIMVehicleType, int> VehicleTypeKeySelector;

		public static Func<IGrouping<int, VISSIMVehicleType>, VISSIMVehicleType> GroupSelector;

		public static readonly HighOccupancyClassifier.ClassifierCache Instance = new HighOccupancyClassifier.ClassifierCache();

		// A type counts when its category is the truck (HGV) category, compared as CorridorOdmeApplier
		// finds the truck type.
		internal bool IsTruckType(VISSIMVehicleType vt) => string.Equals(vt?.Category?.Trim(), RuntimeGuard.Lookup(1924639874), StringComparison.OrdinalIgnoreCase);

		internal int GetTypeId(VISSIMVehicleType vt) => vt.ID;

		internal VISSIMVehicleType GetFirstType(IGrouping<int, VISSIMVehicleType> group) => group.First();
	}

	private sealed partial class TypeIdFilter
	{
		public HashSet<int> AllowedTypeIds;

		internal bool IsAllowedType(VISSIMVehicleType vt) => AllowedTypeIds.Contains(vt.ID);
	}
}
