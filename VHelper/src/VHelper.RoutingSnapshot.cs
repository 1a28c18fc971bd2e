/*
 * Keeps a fixed set of signal timing limits, per-interval volume maps keyed by link, turn or
 * route, vehicle distance profiles and corridor estimation records, and hands them out through
 * getters. Only BuildParameters, GetVolume, GetMaxVolume and AllVolumesPositive compute anything.
 * The static helpers copy mutable nested dictionaries into read-only ones and cache their selector
 * delegates in static fields on first use. OptionViewModel wraps one ObjectPanel for a WPF list:
 * it turns the panel's flags into Visibility values and glyph strings, and raises PropertyChanged
 * for derived properties when its own state or the panel's state changes. The other classes are
 * small holders for a network reference, four grid values, an equatable id and flag pair, and
 * corridor estimation data.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using NLog;
using OsmSharp;
using ClosedXML.Excel;
using VISSIMLIB;

public sealed partial class RoutingSnapshot
{
	/// <summary>
	/// The five timing values are copied one to one into a SignalTimings object by BuildParameters,
	/// and no range check is made on them anywhere in this class.
	/// </summary>
	private readonly int minGreen;

	private readonly int maxGreen;

	private readonly int extension;

	private readonly int yieldTime;

	private readonly int redClearance;

	/// <summary>
	/// Independent of strict; nothing in this class stops both flags from being true at once.
	/// </summary>
	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly bool relaxed;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly bool strict;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly global::VHelper.UnroutedChoicePolicy unroutedPolicy;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly global::System.Collections.Generic.IReadOnlyDictionary<long, global::System.Collections.Generic.IReadOnlyDictionary<int, double>> linkVolumes;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly global::VHelper.WholeLinkCountingMode countingMode;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly global::System.Collections.Generic.IReadOnlyDictionary<long, global::System.Collections.Generic.IReadOnlyDictionary<string, global::System.Collections.Generic.IReadOnlyDictionary<int, double>>> turningVolumes;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly global::System.Collections.Generic.IReadOnlyDictionary<long, global::System.Collections.Generic.IReadOnlyDictionary<int, double>> periodVolumesA;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly global::System.Collections.Generic.IReadOnlyDictionary<long, global::System.Collections.Generic.IReadOnlyDictionary<int, double>> periodVolumesB;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly global::System.Collections.Generic.IReadOnlyDictionary<global::VHelper.RouteKey, global::System.Collections.Generic.IReadOnlyDictionary<int, double>> routeVolumesA;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly global::System.Collections.Generic.IReadOnlyDictionary<global::VHelper.RouteKey, global::System.Collections.Generic.IReadOnlyDictionary<int, double>> routeVolumesB;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly global::System.Collections.Generic.IReadOnlyDictionary<long, global::System.Collections.Generic.IReadOnlyList<global::DistanceProfile>> linkVehicles;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly global::System.Collections.Generic.IReadOnlyDictionary<int, double> volumesA;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly global::System.Collections.Generic.IReadOnlyDictionary<int, double> volumesB;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly global::System.Collections.Generic.IReadOnlyDictionary<int, double> volumesC;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly global::System.Collections.Generic.IReadOnlyDictionary<int, double> volumesD;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly global::GlobalSettings2 odmeResult;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly global::System.Collections.Generic.IReadOnlyList<global::TemplateReference> corridorRecords;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly global::System.Collections.Generic.IReadOnlyCollection<long> linkIds;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly int recordCount;

	public global::SignalTimings BuildParameters()
	{
		// A new SignalTimings is built on every call, so a caller that changes the returned object
		// affects neither the snapshot nor other callers.
		global::SignalTimings val = new global::SignalTimings();
		val.SetMinGreen(minGreen);
		val.SetMaxGreen(maxGreen);
		val.SetExtension(extension);
		val.SetYieldTime(yieldTime);
		val.SetRedClearance(redClearance);
		return val;
	}

	public bool IsRelaxed()
	{
		return relaxed;
	}

	public bool IsStrict()
	{
		return strict;
	}

	public global::VHelper.UnroutedChoicePolicy GetUnroutedPolicy()
	{
		return unroutedPolicy;
	}

	public global::System.Collections.Generic.IReadOnlyDictionary<long, global::System.Collections.Generic.IReadOnlyDictionary<int, double>> GetLinkVolumes()
	{
		// Returns the stored map itself, so every call hands back the same instance.
		return linkVolumes;
	}

	public global::VHelper.WholeLinkCountingMode GetCountingMode()
	{
		return countingMode;
	}

	public global::System.Collections.Generic.IReadOnlyDictionary<long, global::System.Collections.Generic.IReadOnlyDictionary<string, global::System.Collections.Generic.IReadOnlyDictionary<int, double>>> GetTurningVolumes()
	{
		return turningVolumes;
	}

	internal global::System.Collections.Generic.IReadOnlyDictionary<long, global::System.Collections.Generic.IReadOnlyDictionary<int, double>> GetPeriodVolumesA()
	{
		return periodVolumesA;
	}

	internal global::System.Collections.Generic.IReadOnlyDictionary<long, global::System.Collections.Generic.IReadOnlyDictionary<int, double>> GetPeriodVolumesB()
	{
		return periodVolumesB;
	}

	internal global::System.Collections.Generic.IReadOnlyDictionary<global::VHelper.RouteKey, global::System.Collections.Generic.IReadOnlyDictionary<int, double>> GetRouteVolumesA()
	{
		return routeVolumesA;
	}

	internal global::System.Collections.Generic.IReadOnlyDictionary<global::VHelper.RouteKey, global::System.Collections.Generic.IReadOnlyDictionary<int, double>> GetRouteVolumesB()
	{
		return routeVolumesB;
	}

	public global::System.Collections.Generic.IReadOnlyDictionary<long, global::System.Collections.Generic.IReadOnlyList<global::DistanceProfile>> GetLinkVehicles()
	{
		return linkVehicles;
	}

	public global::System.Collections.Generic.IReadOnlyDictionary<int, double> GetVolumesA()
	{
		return volumesA;
	}

	public global::System.Collections.Generic.IReadOnlyDictionary<int, double> GetVolumesB()
	{
		return volumesB;
	}

	public global::System.Collections.Generic.IReadOnlyDictionary<int, double> GetVolumesC()
	{
		return volumesC;
	}

	public global::System.Collections.Generic.IReadOnlyDictionary<int, double> GetVolumesD()
	{
		return volumesD;
	}

	public global::GlobalSettings2 GetOdmeResult()
	{
		return odmeResult;
	}

	public global::System.Collections.Generic.IReadOnlyDictionary<long, global::System.Collections.Generic.IReadOnlyDictionary<int, double>> GetOdmeLinkVolumes()
	{
		// Goes through GetOdmeResult rather than the field, so both paths see the same object. The
		// volumes are those each parking lot receives, keyed by lot.
		return global::System.Linq.Enumerable.ToDictionary(GetOdmeResult().GetVolumesByLot(), pair => pair.Key, pair => ToReadOnlyVolumes(pair.Value));
	}

	public global::System.Collections.Generic.IReadOnlyList<global::TemplateReference> GetCorridorRecords()
	{
		return corridorRecords;
	}

	public global::System.Collections.Generic.IReadOnlyCollection<long> GetLinkIds()
	{
		return linkIds;
	}

	public int GetRecordCount()
	{
		return recordCount;
	}

	public bool AllVolumesPositive()
	{
		// Enumerable.All returns true for an empty sequence, so an empty volumesC passes. The
		// delegate is built on the first call, stored in positiveCheck, and reused by every later
		// call on any snapshot.
		return global::System.Linq.Enumerable.All<double>(GetVolumesC().Values, global::RoutingSnapshot.DelegateCache.positiveCheck ?? (global::RoutingSnapshot.DelegateCache.positiveCheck = new global::System.Func<double, bool>(global::RoutingSnapshot.DelegateCache.Instance.IsPositive)));
	}

	internal static global::System.Collections.Generic.IReadOnlyDictionary<int, double> ToReadOnlyVolumes(global::System.Collections.Generic.IDictionary<int, double> inputs)
	{
		// The input is first copied into a new Dictionary, so later changes to the caller's map do
		// not show through the read-only wrapper. A null input makes the Dictionary constructor
		// throw ArgumentNullException.
		return new global::System.Collections.ObjectModel.ReadOnlyDictionary<int, double>(new global::System.Collections.Generic.Dictionary<int, double>(inputs));
	}

	private static global::System.Collections.Generic.IReadOnlyDictionary<TKey, global::System.Collections.Generic.IReadOnlyDictionary<int, double>> ToReadOnlyVolumeMap<TKey>(global::System.Collections.Generic.Dictionary<TKey, global::System.Collections.Generic.Dictionary<int, double>> inputs)
	{
		// Keeps every outer key and copies each inner map through
		// KeySelectors<TKey>.ToReadOnlyVolumes. For example, {7: {1: 120.0}} becomes a read-only
		// {7: read-only {1: 120.0}}. ToDictionary is called without a comparer, so the new outer
		// map compares keys with the default comparer, whatever the source used.
		return new global::System.Collections.ObjectModel.ReadOnlyDictionary<TKey, global::System.Collections.Generic.IReadOnlyDictionary<int, double>>(global::System.Linq.Enumerable.ToDictionary<global::System.Collections.Generic.KeyValuePair<TKey, global::System.Collections.Generic.Dictionary<int, double>>, TKey, global::System.Collections.Generic.IReadOnlyDictionary<int, double>>(inputs, global::RoutingSnapshot.KeySelectors<TKey>.keySelector ?? (global::RoutingSnapshot.KeySelectors<TKey>.keySelector = new global::System.Func<global::System.Collections.Generic.KeyValuePair<TKey, global::System.Collections.Generic.Dictionary<int, double>>, TKey>(global::RoutingSnapshot.KeySelectors<TKey>.Instance.GetKey)), global::RoutingSnapshot.KeySelectors<TKey>.valueSelector ?? (global::RoutingSnapshot.KeySelectors<TKey>.valueSelector = new global::System.Func<global::System.Collections.Generic.KeyValuePair<TKey, global::System.Collections.Generic.Dictionary<int, double>>, global::System.Collections.Generic.IReadOnlyDictionary<int, double>>(global::RoutingSnapshot.KeySelectors<TKey>.Instance.ToReadOnlyVolumes))));
	}

	public double GetVolume(long linkNumber, int timeIntervalNumber)
	{
		global::System.Collections.Generic.IReadOnlyDictionary<int, double> value;
		double volume;
		// A missing link and a missing interval both give 0.0, so callers cannot tell absence from
		// a recorded zero. For example, if link 12 holds {1: 300.0}, then GetVolume(12, 1) is
		// 300.0 and GetVolume(12, 2) is 0.0.
		return GetLinkVolumes().TryGetValue(linkNumber, out value) && value.TryGetValue(timeIntervalNumber, out volume) ? volume : 0.0;
	}

	public double GetMaxVolume(long linkNumber, global::System.Collections.Generic.IEnumerable<int> timeIntervalNumbers)
	{
		// A fresh FilterState is made on each call, so the allowed set built below belongs to this
		// call alone.
		global::RoutingSnapshot.FilterState val = new global::RoutingSnapshot.FilterState();
		global::System.Collections.Generic.IReadOnlyList<global::DistanceProfile> value;
		double result;
		// An unknown link number gives 0.0 without building the interval set.
		if (!GetLinkVehicles().TryGetValue(linkNumber, out value))
		{
			result = 0.0;
		}
		else
		{
			// The intervals are turned into a HashSet once, so each profile's membership checks
			// cost constant time, and repeated interval numbers collapse into one. A null argument
			// is stored as null, not as an empty set.
			val.allowedSet = ((timeIntervalNumbers != null) ? new global::System.Collections.Generic.HashSet<int>(timeIntervalNumbers) : null);
			// Each profile is mapped through MaxVolumeOf on this call's FilterState.
			// DefaultIfEmpty(0.0) makes an empty profile list give 0.0 where Max would otherwise
			// throw InvalidOperationException.
			result = global::System.Linq.Enumerable.Max(global::System.Linq.Enumerable.DefaultIfEmpty<double>(global::System.Linq.Enumerable.Select<global::DistanceProfile, double>(value, new global::System.Func<global::DistanceProfile, double>(val.MaxVolumeOf)), 0.0));
		}
		return result;
	}

	private sealed partial class FilterState
	{
		/// <summary>
		/// Set by GetMaxVolume just before its MaxVolumeOf delegate runs; it is null when no
		/// interval numbers were passed.
		/// </summary>
		public global::System.Collections.Generic.HashSet<int> allowedSet;

		public global::System.Func<global::System.Collections.Generic.KeyValuePair<int, double>, bool> predicate;

		/// <summary>
		/// The largest volume of the profile over the allowed intervals (all intervals when no set
		/// was given), or 0.0 when none is left.
		/// </summary>
		internal double MaxVolumeOf(global::DistanceProfile profile)
		{
			predicate = predicate ?? (pair => allowedSet == null || allowedSet.Contains(pair.Key));
			return global::System.Linq.Enumerable.Max(global::System.Linq.Enumerable.DefaultIfEmpty<double>(global::System.Linq.Enumerable.Select(global::System.Linq.Enumerable.Where(profile.GetIntWeights(), predicate), pair => pair.Value), 0.0));
		}
	}

	[global::System.Serializable]
	private sealed partial class DelegateCache
	{
		/// <summary>
		/// Like the other static delegate fields here, it starts null and is shared by every
		/// RoutingSnapshot. AllVolumesPositive fills it the first time it runs.
		/// </summary>
		public static global::System.Func<double, bool> positiveCheck;

		internal bool IsPositive(double volume)
		{
			return volume > 0.0;
		}

		public static global::System.Func<global::System.Collections.Generic.KeyValuePair<long, global::System.Collections.Generic.Dictionary<int, double>>, long> longKeyOfEntry;

		public static global::System.Func<global::System.Collections.Generic.KeyValuePair<long, global::System.Collections.Generic.Dictionary<int, double>>, global::System.Collections.Generic.IReadOnlyDictionary<int, double>> volumeSelector;

		public static global::System.Func<global::System.Collections.Generic.KeyValuePair<long, global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.Dictionary<int, double>>>, long> stringKeyOfEntry;

		public static global::System.Func<global::System.Collections.Generic.KeyValuePair<long, global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.Dictionary<int, double>>>, global::System.Collections.Generic.IReadOnlyDictionary<string, global::System.Collections.Generic.IReadOnlyDictionary<int, double>>> stringVolumeSelector;

		public static global::System.Func<global::System.Collections.Generic.KeyValuePair<long, global::System.Collections.Generic.Dictionary<int, double>>, long> longKeyOfRecord;

		public static global::System.Func<global::System.Collections.Generic.KeyValuePair<long, global::System.Collections.Generic.Dictionary<int, double>>, global::System.Collections.Generic.IReadOnlyDictionary<int, double>> recordVolumes;

		public static global::System.Func<global::System.Collections.Generic.KeyValuePair<long, global::System.Collections.Generic.Dictionary<int, double>>, long> longKeyOfPair;

		public static global::System.Func<global::System.Collections.Generic.KeyValuePair<long, global::System.Collections.Generic.Dictionary<int, double>>, global::System.Collections.Generic.IReadOnlyDictionary<int, double>> pairVolumes;

		public static global::System.Func<long, long> identityLong;

		public static global::System.Func<global::System.Collections.Generic.KeyValuePair<int, double>, double> valueOfPair;

		/// <summary>
		/// The single object whose instance methods back the cached delegates, created once by the
		/// static constructor.
		/// </summary>
		public static readonly global::RoutingSnapshot.DelegateCache Instance;

		static DelegateCache()
		{
			Instance = new global::RoutingSnapshot.DelegateCache();
		}
	}

	/// <summary>
	/// Each closed generic type gets its own static fields, so long-keyed and RouteKey-keyed
	/// conversions each cache their own pair of delegates.
	/// </summary>
	[global::System.Serializable]
	private sealed class KeySelectors<T0>
	{
		public static global::System.Func<global::System.Collections.Generic.KeyValuePair<T0, global::System.Collections.Generic.Dictionary<int, double>>, T0> keySelector;

		public static global::System.Func<global::System.Collections.Generic.KeyValuePair<T0, global::System.Collections.Generic.Dictionary<int, double>>, global::System.Collections.Generic.IReadOnlyDictionary<int, double>> valueSelector;

		public static readonly global::RoutingSnapshot.KeySelectors<T0> Instance = new global::RoutingSnapshot.KeySelectors<T0>();

		internal T0 GetKey(global::System.Collections.Generic.KeyValuePair<T0, global::System.Collections.Generic.Dictionary<int, double>> pair)
		{
			// Used as the key selector, it leaves outer keys unchanged.
			return pair.Key;
		}

		internal global::System.Collections.Generic.IReadOnlyDictionary<int, double> ToReadOnlyVolumes(global::System.Collections.Generic.KeyValuePair<T0, global::System.Collections.Generic.Dictionary<int, double>> pair)
		{
			// Forwards to the static copy helper, so each inner interval map is copied and not
			// merely wrapped.
			return global::RoutingSnapshot.ToReadOnlyVolumes(pair.Value);
		}
	}
}


internal sealed class Dimensions
{
	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private int rows;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private int columns;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private double cellWidth;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private double cellHeight;

	/// <summary>
	/// The arguments map in order to rows, columns, cell width and cell height. The setters are
	/// private, so the four values cannot change after construction.
	/// </summary>
	public Dimensions(int intervalIndex, int dayIndex, double timeProgress, double globalTimeHours)
	{
		SetRows(intervalIndex);
		SetColumns(dayIndex);
		SetCellWidth(timeProgress);
		SetCellHeight(globalTimeHours);
	}

	public int GetRows()
	{
		return rows;
	}

	private void SetRows(int value)
	{
		rows = value;
	}

	public int GetColumns()
	{
		return columns;
	}

	private void SetColumns(int value)
	{
		columns = value;
	}

	public double GetCellWidth()
	{
		return cellWidth;
	}

	private void SetCellWidth(double value)
	{
		cellWidth = value;
	}

	public double GetCellHeight()
	{
		return cellHeight;
	}

	private void SetCellHeight(double value)
	{
		cellHeight = value;
	}
}

public sealed class OptionViewModel : global::System.ComponentModel.INotifyPropertyChanged
{
	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private global::System.ComponentModel.PropertyChangedEventHandler propertyChanged;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly global::ObjectPanel option;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly bool startsGroup;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly bool hasTool;

	private bool isToolActive;

	private bool isExpanded;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private global::System.EventHandler expanded;

	public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged
	{
		add
		{
			global::System.ComponentModel.PropertyChangedEventHandler val = propertyChanged;
			global::System.ComponentModel.PropertyChangedEventHandler val2;
			// This loop adds handlers without a lock. It reads the current delegate, builds a
			// combined one, and stores it only if the field still holds what was read. Otherwise
			// it retries with the newer value, so a subscriber added at the same time by another
			// thread is kept.
			do
			{
				val2 = val;
				global::System.ComponentModel.PropertyChangedEventHandler value2 = (global::System.ComponentModel.PropertyChangedEventHandler)global::System.Delegate.Combine(val2, value);
				val = global::System.Threading.Interlocked.CompareExchange<global::System.ComponentModel.PropertyChangedEventHandler>(ref propertyChanged, value2, val2);
			}
			while (val != (object)val2);
		}
		remove
		{
			global::System.ComponentModel.PropertyChangedEventHandler val = propertyChanged;
			global::System.ComponentModel.PropertyChangedEventHandler val2;
			// Same compare-and-swap loop as add, using Delegate.Remove. Removing a handler that
			// was never added leaves the list unchanged.
			do
			{
				val2 = val;
				global::System.ComponentModel.PropertyChangedEventHandler value2 = (global::System.ComponentModel.PropertyChangedEventHandler)global::System.Delegate.Remove(val2, value);
				val = global::System.Threading.Interlocked.CompareExchange<global::System.ComponentModel.PropertyChangedEventHandler>(ref propertyChanged, value2, val2);
			}
			while (val != (object)val2);
		}
	}

	public global::ObjectPanel Option => option;

	public bool StartsGroup => startsGroup;

	public global::System.Windows.Visibility GroupSeparatorVisibility
	{
		get
		{
			global::System.Windows.Visibility result;
			// Collapsed rather than Hidden, so a row that does not start a group gives the
			// separator no layout space.
			if (!StartsGroup)
			{
				global::System.Windows.Visibility val = global::System.Windows.Visibility.Collapsed;
				result = val;
			}
			else
			{
				global::System.Windows.Visibility val = global::System.Windows.Visibility.Visible;
				result = val;
			}
			return result;
		}
	}

	public bool HasTool => hasTool;

	/// <summary>
	/// Null when there is no tool. Otherwise the panel's DisplayName is lowercased with the
	/// invariant culture and placed between two strings looked up at run time.
	/// </summary>
	public string ToolHint => HasTool ? (global::RuntimeGuard.Lookup(1924314696) + Option.DisplayName.ToLowerInvariant() + global::RuntimeGuard.Lookup(1924315067)) : null;

	public bool IsToolActive
	{
		get
		{
			return isToolActive;
		}
		set
		{
			// Notifies only on a real change, which avoids redundant updates and ping-pong with
			// two-way bindings.
			if (isToolActive != value)
			{
				isToolActive = value;
				OnPropertyChanged(global::RuntimeGuard.Lookup(1924315024));
			}
		}
	}

	/// <summary>
	/// True only while the panel's show-objects control is visible and ShowObjects is false. While
	/// that control is not visible, the option never counts as hidden, whatever ShowObjects holds.
	/// </summary>
	public bool IsHidden => Option.ShowObjectsControlVisibility == global::System.Windows.Visibility.Visible && !Option.ShowObjects;

	/// <summary>
	/// Chooses between two looked-up glyph strings from IsHidden, so it changes whenever IsHidden
	/// does.
	/// </summary>
	public string EyeGlyph => IsHidden ? global::RuntimeGuard.Lookup(1924315124) : global::RuntimeGuard.Lookup(1924315021);

	public bool IsExpanded
	{
		get
		{
			return isExpanded;
		}
		set
		{
			if (isExpanded != value)
			{
				// The field is set before the notifications go out, so bindings that re-read this
				// property and its dependents already see the new value.
				isExpanded = value;
				OnPropertyChanged(global::RuntimeGuard.Lookup(1924315135));
				OnPropertyChanged(global::RuntimeGuard.Lookup(1924315118));
				OnPropertyChanged(global::RuntimeGuard.Lookup(1924315078));
				// The expanded event fires only when expanding, never when collapsing, and it runs
				// after all three property notifications.
				if (value)
				{
					expanded?.Invoke(this, global::System.EventArgs.Empty);
				}
			}
		}
	}

	internal void AddExpandedHandler(global::System.EventHandler value)
	{
		global::System.EventHandler val = expanded;
		global::System.EventHandler val2;
		do
		{
			val2 = val;
			global::System.EventHandler value2 = (global::System.EventHandler)global::System.Delegate.Combine(val2, value);
			// Same lock-free compare-and-swap pattern as the PropertyChanged add accessor, applied
			// to the internal expanded handler list.
			val = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler>(ref expanded, value2, val2);
		}
		while (val != (object)val2);
	}

	internal void RemoveExpandedHandler(global::System.EventHandler value)
	{
		global::System.EventHandler val = expanded;
		global::System.EventHandler val2;
		do
		{
			val2 = val;
			global::System.EventHandler value2 = (global::System.EventHandler)global::System.Delegate.Remove(val2, value);
			// Mirrors AddExpandedHandler with Delegate.Remove; the loop retries until no other
			// thread has changed the field in between.
			val = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler>(ref expanded, value2, val2);
		}
		while (val != (object)val2);
	}

	public global::System.Windows.Visibility DetailsVisibility
	{
		get
		{
			global::System.Windows.Visibility result;
			// Follows IsExpanded, which is why the IsExpanded setter raises extra notifications
			// for its dependents.
			if (!IsExpanded)
			{
				global::System.Windows.Visibility val = global::System.Windows.Visibility.Collapsed;
				result = val;
			}
			else
			{
				global::System.Windows.Visibility val = global::System.Windows.Visibility.Visible;
				result = val;
			}
			return result;
		}
	}

	/// <summary>
	/// Picks one of two looked-up glyphs from IsExpanded and is refreshed by the same
	/// notifications.
	/// </summary>
	public string ExpandGlyph => IsExpanded ? global::RuntimeGuard.Lookup(1924314939) : global::RuntimeGuard.Lookup(1924314928);

	public global::System.Windows.Visibility NoteVisibility
	{
		get
		{
			global::System.Windows.Visibility result;
			// A null or empty DisplayNote collapses the note; any other text shows it.
			if (!string.IsNullOrEmpty(Option.DisplayNote))
			{
				global::System.Windows.Visibility val = global::System.Windows.Visibility.Visible;
				result = val;
			}
			else
			{
				global::System.Windows.Visibility val = global::System.Windows.Visibility.Collapsed;
				result = val;
			}
			return result;
		}
	}

	internal OptionViewModel(global::ObjectPanel option, bool startsGroup, bool hasTool)
	{
		this.option = option;
		this.startsGroup = startsGroup;
		this.hasTool = hasTool;
		// Subscribes to the panel's changes so that derived properties refresh. The handler is
		// never removed in this class, so the panel keeps this view model reachable for as long as
		// the panel lives.
		option.PropertyChanged += OnOptionPropertyChanged;
	}

	private void OnPropertyChanged(string propertyName)
	{
		// Reads the field once with a null-conditional call, so raising with no subscribers does
		// nothing.
		propertyChanged?.Invoke(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
	}

	private void OnOptionPropertyChanged(object sender, global::System.ComponentModel.PropertyChangedEventArgs args)
	{
		// A null or empty PropertyName means every property changed, so it is handled like the one
		// watched name and re-raises both dependent names.
		if (global::System.String.IsNullOrEmpty(args.PropertyName) || args.PropertyName == global::RuntimeGuard.Lookup(1924314914))
		{
			OnPropertyChanged(global::RuntimeGuard.Lookup(1924314908));
			OnPropertyChanged(global::RuntimeGuard.Lookup(1924314893));
		}
	}
}

internal sealed class IdEntryPair<T0, T1>
{
	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly T0 id;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly T1 isEntry;

	public T0 Id => id;

	public T1 IsEntry => isEntry;

	[global::System.Diagnostics.DebuggerHidden]
	public IdEntryPair(T0 id, T1 isEntry)
	{
		this.id = id;
		this.isEntry = isEntry;
	}

	[global::System.Diagnostics.DebuggerHidden]
	public override bool Equals(object obj)
	{
		global::IdEntryPair<T0, T1> val = obj as global::IdEntryPair<T0, T1>;
		// Reference equality settles the check early. A null or an object of another closed type
		// compares unequal. EqualityComparer.Default compares the members and handles null members
		// of either type.
		return this == val || (val != null && global::System.Collections.Generic.EqualityComparer<T0>.Default.Equals(id, val.id) && global::System.Collections.Generic.EqualityComparer<T1>.Default.Equals(isEntry, val.isEntry));
	}

	[global::System.Diagnostics.DebuggerHidden]
	public override int GetHashCode()
	{
		// Mixes the two member hashes with a fixed multiply-and-add, so pairs that are equal under
		// Equals always get the same hash.
		return (1551374329 + global::System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(id)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(isEntry);
	}

	[global::System.Diagnostics.DebuggerHidden]
	public override string ToString()
	{
		string format = global::RuntimeGuard.Lookup(1924540084);
		object[] args = new object[2];
		// Null members are passed as null arguments, which string.Format writes as empty text.
		args[0] = id != null ? id.ToString() : null;
		args[1] = isEntry != null ? isEntry.ToString() : null;
		// A null format provider makes string.Format use the current culture.
		return string.Format(null, format, args);
	}
}

internal sealed class CorridorOdmeData
{
	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private global::VHelper.CorridorODMEResultRecord corridorResult;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private global::System.Collections.Generic.List<global::NetworkElement> records;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private double[,] values;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private global::SignalSettings vehicleClass;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private global::CorridorRouter settings;

	public global::VHelper.CorridorODMEResultRecord GetCorridorResult()
	{
		return corridorResult;
	}

	public void SetCorridorResult(global::VHelper.CorridorODMEResultRecord value)
	{
		corridorResult = value;
	}

	public global::System.Collections.Generic.List<global::NetworkElement> GetRecords()
	{
		return records;
	}

	public void SetRecords(global::System.Collections.Generic.List<global::NetworkElement> value)
	{
		records = value;
	}

	public double[,] Values
	{
		get
		{
			return values;
		}
		set
		{
			values = value;
		}
	}

	public global::SignalSettings VehicleClass
	{
		get
		{
			return vehicleClass;
		}
		set
		{
			vehicleClass = value;
		}
	}

	public global::CorridorRouter GetSettings()
	{
		return settings;
	}

	public void SetSettings(global::CorridorRouter value)
	{
		settings = value;
	}
}
