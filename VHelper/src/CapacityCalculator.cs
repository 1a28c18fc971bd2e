/*
 * Unit-rate and capacity helpers that check their arguments and throw ArgumentOutOfRangeException,
 * or ArgumentException for an inverted range. GetLinkCapacities maps each link behaviour id to the
 * capacity of the driving behaviour it refers to.
 */
using System;
using System.Collections.Generic;
using VHelper;

public static class CapacityCalculator
{
	/// <summary>
	/// The result is count × rate × periods / 3600. For example, 2 × 1800 × 1 / 3600 gives 1.0. The
	/// checks run in parameter order, so the first bad argument decides which exception is thrown.
	/// </summary>
	public static double ComputeHourlyVolume(int count, int periods, double rate)
	{
		if (count <= 0)
		{
			throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924441496));
		}
		if (periods <= 0)
		{
			throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924441485));
		}
		if (rate <= 0.0)
		{
			throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924441590));
		}
		return count * rate * periods / 3600.0;
	}

	public static double ComputeLimitedRate(double limit, int divisor, double amount, double factor)
	{
		if (limit < 0.0)
		{
			throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924441595));
		}
		if (divisor <= 0)
		{
			throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924441580));
		}
		// A non-positive amount returns zero before factor is checked, so a bad factor is
		// tolerated when the amount is zero. For example, amount 1000, factor 1.2 and divisor 2
		// give 600, which a limit of 500 caps at 500.
		if (amount <= 0.0)
		{
			return 0.0;
		}
		if (factor <= 0.0)
		{
			throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924441553));
		}
		double rate = amount * factor / divisor;
		return Math.Min(limit, rate);
	}

	/// <summary>
	/// Zero is a valid value and gives zero.
	/// </summary>
	public static double ComputeRatio(double value, int multiplier, double divisor)
	{
		if (value < 0.0)
		{
			throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924441562));
		}
		if (multiplier <= 0)
		{
			throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924441551));
		}
		if (divisor <= 0.0)
		{
			throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924441392));
		}
		return value * multiplier / divisor;
	}

	/// <summary>
	/// Equal ends are allowed and give zero length before conversion.
	/// </summary>
	public static double ComputeRange(double start, double end)
	{
		if (end < start)
		{
			throw new ArgumentException(RuntimeGuard.Lookup(1924441381));
		}
		double length = end - start;
		return UnitConverter.MetersToFeet(length);
	}

	public static Dictionary<int, double> GetLinkCapacities(VISSIMNetwork network)
	{
		if (network == null)
		{
			throw new ArgumentNullException(RuntimeGuard.Lookup(1924441468));
		}
		Dictionary<int, double> capacities = new Dictionary<int, double>();
		if (network.LinkBehaviorTypes == null)
		{
			return capacities;
		}
		// Entries are skipped when the referenced driving behaviour is absent or null, when its
		// car-following model type matches a fixed name case-insensitively, or when its capacity
		// is not positive. A repeated ID keeps the last capacity written.
		foreach (VehicleTypeMix linkBehavior in network.LinkBehaviorTypes.Values)
		{
			int id = linkBehavior.ID;
			VISSIMDrivingBehavior behavior;
			if (!network.DrivingBehaviorTypes.TryGetValue(linkBehavior.GetPosition(), out behavior) || behavior == null)
			{
				continue;
			}
			if (string.Equals(behavior.carFollowModType, RuntimeGuard.Lookup(1924560324), StringComparison.OrdinalIgnoreCase))
			{
				continue;
			}
			if (behavior.Capacity <= 0)
			{
				continue;
			}
			capacities[id] = behavior.Capacity;
		}
		return capacities;
	}
}
