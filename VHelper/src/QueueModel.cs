/*
 * Holds one set of queue and congestion calibration values, fills it from the program settings,
 * checks it, and derives speed-dependent quantities from it. FromFileOrDefault copies the settings
 * through FromHelperFile and keeps the result only when Validate returns null; otherwise it hands
 * back the shared Default instance. Every derived value rests on PaceAt, which maps a speed to
 * 5280 divided by the jam spacing plus the time-gap distance, and DensityForPace inverts it.
 * Values change only through private setters, and those are called only on fresh instances or
 * memberwise clones, so a bundle stays fixed once it has been returned.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using VHelper;

/// <summary>
/// Calibration bundle for congestion and lane bottleneck calculations: queue density/speed defaults, flow limits, and tolerance ranges.
/// </summary>
internal sealed class QueueModel
{
	/// <summary>
	/// Off by default; when set, SmoothSpeedProfile recomputes the first and last entries of each
	/// run of joined entries.
	/// </summary>
	private bool tailCorrection;

	private bool ratesAsCheck;

	/// <summary>
	/// Plain new instances and Default carry these initial values; FromHelperFile overwrites every
	/// field.
	/// </summary>
	private double jamDensity = 200.0;

	private double timeGapSeconds = 1.5;

	private double freeFlowDensity = 30.0;

	private double slowSpeedMph = 45.0;

	private int minimumMinutes = 15;

	private double deepSpeedMph = 20.0;

	private double bottleneckDischargePerLane = 1900.0;

	private double congestionCapacityPerLane = 2100.0;

	private double congestionQueueSpeedMph = 15.0;

	private double jamDensityRange = 20.0;

	private double timeGapRange = 0.3;

	private double freeFlowRange = 5.0;

	/// <summary>
	/// Stored as a fraction: a disturbed percent of 12 becomes 1 - 0.12 = 0.88, the value here.
	/// </summary>
	private double disturbedDayRatio = 0.88;

	private double daysApartRatio = 0.05;

	#region Ctor.

	public QueueModel()
	{
	}

	/// <summary>
	/// Shared fallback returned by both factories; nothing in the class changes its fields after
	/// construction.
	/// </summary>
	internal static readonly QueueModel Default = new QueueModel();

	#endregion Ctor.

	#region Properties.

	/// <summary>
	/// Creates a calibration bundle from the persisted program-settings file, falling back to the defaults when there is no file or when it produces an inconsistent calibration.
	/// </summary>
	internal static QueueModel FromFileOrDefault(VHelperFile? a)
	{
		QueueModel b;
		bool d = a == null;
		QueueModel e;
		if (d)
		{
			e = Default;
		}
		else
		{
			b = FromHelperFile(a);
			// A calibration that fails any Validate check is dropped whole, not repaired, and the
			// caller gets Default without the message.
			e = b.Validate() == null ? b : Default;
		}

		return e;
	}

	/// <summary>
	/// Copies every setting one to one without checking it, so the result may fail Validate. A null
	/// file gives Default.
	/// </summary>
	internal static QueueModel FromHelperFile(VHelperFile? a)
	{
		bool b = a == null;
		QueueModel d;
		if (b)
		{
			d = Default;
		}
		else
		{
			QueueModel e = new QueueModel();
			e.SetJamDensity(a!.QueueJamDensity);
			e.SetTimeGapSeconds(a.QueueTimeGapSeconds);
			e.SetFreeFlowDensity(a.QueueFreeFlowDensity);
			e.SetSlowSpeedMph(a.QueueSlowSpeedMph);
			e.SetMinimumMinutes(a.QueueMinimumMinutes);
			e.SetDeepSpeedMph(a.QueueDeepSpeedMph);
			e.SetBottleneckDischargePerLane(a.BottleneckDefaultDischargePerLane);
			e.SetCongestionCapacityPerLane(a.CongestionDefaultCapacityPerLane);
			e.SetCongestionQueueSpeedMph(a.CongestionQueueSpeedMph);
			e.SetJamDensityRange(a.QueueJamDensityRange);
			e.SetTimeGapRange(a.QueueTimeGapRange);
			e.SetFreeFlowRange(a.QueueFreeFlowRange);
			// Percent settings become fractions, so a days-apart percent of 5 gives 0.05; Validate
			// then requires both fractions to lie strictly between 0 and 1.
			e.SetDisturbedDayRatio(1.0 - (a.CountDayDisturbedPercent / 100.0));
			e.SetDaysApartRatio(a.CountDaysApartPercent / 100.0);
			e.SetTailCorrection(a.QueueTailCorrection);
			e.SetRatesAsCheck(a.BottleneckRatesAsCheck);
			d = e;
		}

		return d;
	}

	/// <summary>
	/// When invalid, returns a human-readable diagnostic message describing the problem; null when the calibration is consistent.
	/// </summary>
	internal string? Validate()
	{
		QueueModel a = this;
		// Checks run in tiers, and the message of the first failing tier is returned. The negated
		// comparisons also reject NaN, because every comparison with NaN is false.
		bool b = !(a.JamDensity() > 0d) || !(a.TimeGapSeconds() > 0d) || !(a.SlowSpeedMph() > 0d) || a.MinimumMinutes() <= 0 || !(a.DeepSpeedMph() > 0d) || !(a.BottleneckDischargePerLane() > 0d) || !(a.CongestionCapacityPerLane() > 0d) || !(a.CongestionQueueSpeedMph() > 0d);
		string? b0;
		if (b)
		{
			b0 = RuntimeGuard.Lookup(1924351591);
		}
		else
		{
			// Second tier: free-flow density and the three ranges may be zero but not negative.
			bool d = !(a.FreeFlowDensity() >= 0d) || !(a.JamDensityRange() >= 0d) || !(a.TimeGapRange() >= 0d) || !(a.FreeFlowRange() >= 0d) || !(a.DisturbedDayRatio() > 0d) || !(a.DisturbedDayRatio() < 1d) || !(a.DaysApartRatio() > 0d) || !(a.DaysApartRatio() < 1d);
			if (d)
			{
				b0 = RuntimeGuard.Lookup(1924351917);
			}
			else
			{
				// Third tier: PaceAt at the queue speed must exceed FreeFlowDensity by more than
				// 1, which keeps DischargeHeadway's denominator positive. With the defaults,
				// PaceAt(15) = 5280 / (26.4 + 1.5 × 22) ≈ 88.9, against a limit of 31.
				bool e = PaceAt(a.CongestionQueueSpeedMph()) <= a.FreeFlowDensity() + 1.0;
				if (e)
				{
					b0 = RuntimeGuard.Lookup(1924351778);
				}
				else
				{
					// Fourth tier: the jam and free-flow tolerance bands must not meet. With the
					// defaults this compares 180 against 35.
					bool i = a.JamDensity() - a.JamDensityRange() <= a.FreeFlowDensity() + a.FreeFlowRange();
					if (i)
					{
						b0 = RuntimeGuard.Lookup(1924352170);
					}
					else
					{
						b0 = null;
					}
				}
			}
		}

		return b0;
	}

	/// <summary>
	/// Human-readable summary of the resolved calibration.
	/// </summary>
	internal string Describe()
	{
		QueueModel a = this;
		System.Globalization.CultureInfo a0 = System.Globalization.CultureInfo.CurrentCulture;
		double b;
		// An invalid calibration returns its message plus a suffix, so the derived values below
		// are never computed from it.
		string? d = a.Validate();
		string e;
		bool i = d != null;
		if (i)
		{
			e = d + RuntimeGuard.Lookup(1924352204);
		}
		else
		{
			// Nine text pieces at even indexes alternate with eight values at odd indexes, all
			// formatted with one format string in the current culture. With the defaults the
			// values are about 109.1, 79.1, 57.1, 27.1, 12, 68, 2040 and 89.7.
			string[] j = new string[17];
			j[0] = RuntimeGuard.Lookup(1924352019);
			string[] n = j;
			int t = 1;
			b = a.PaceAt(10d);
			n[t] = b.ToString(RuntimeGuard.Lookup(1924548024), a0);
			j[2] = RuntimeGuard.Lookup(1924352112);
			string[] x = j;
			int y = 3;
			b = a.ExcessPace(10d);
			x[y] = b.ToString(RuntimeGuard.Lookup(1924548024), a0);
			j[4] = RuntimeGuard.Lookup(1924352086);
			string[] z = j;
			int @as = 5;
			b = a.PaceAt(30d);
			z[@as] = b.ToString(RuntimeGuard.Lookup(1924548024), a0);
			j[6] = RuntimeGuard.Lookup(1924536494);
			string[] by = j;
			int @do = 7;
			b = a.ExcessPace(30d);
			by[@do] = b.ToString(RuntimeGuard.Lookup(1924548024), a0);
			j[8] = RuntimeGuard.Lookup(1924352434);
			string[] id = j;
			int @if = 9;
			b = a.ShockWaveSpeed();
			id[@if] = b.ToString(RuntimeGuard.Lookup(1924548024), a0);
			j[10] = RuntimeGuard.Lookup(1924352391);
			string[] @in = j;
			int @is = 11;
			b = a.CriticalDensity();
			@in[@is] = b.ToString(RuntimeGuard.Lookup(1924548024), a0);
			j[12] = RuntimeGuard.Lookup(1924352482);
			string[] lc = j;
			int on = 13;
			b = a.CriticalFlow();
			lc[on] = b.ToString(RuntimeGuard.Lookup(1924548024), a0);
			j[14] = RuntimeGuard.Lookup(1924352466);
			string[] or = j;
			int pt = 15;
			b = a.DischargeHeadway();
			or[pt] = b.ToString(RuntimeGuard.Lookup(1924548024), a0);
			j[16] = RuntimeGuard.Lookup(1924352262);
			e = string.Concat(j);
		}

		return e;
	}

	#endregion Properties.

	#region Public methods.

	/// <summary>
	/// Returns one entry per speed in d, starting from ExcessPace of each speed. With tail
	/// correction on, entries whose next a value lies within 1 of their own b value form a run.
	/// When tail correction is on, a needs at least as many items as d and b one fewer.
	/// </summary>
	internal double[] SmoothSpeedProfile(System.Collections.Generic.IList<double> a, System.Collections.Generic.IList<double> b, System.Collections.Generic.IList<double> d)
	{
		QueueModel.SmoothingContext n = default;
		n.Speeds = d;
		n.Owner = this;
		int e, i, j;
		int t = n.Speeds.Count;
		n.Result = new double[t];
		for (j = 0; j < t; j++)
		{
			n.Result[j] = ExcessPace(n.Speeds[j]);
		}

		double[] x;
		bool z = !TailCorrection();
		if (z)
		{
			x = n.Result;
		}
		else
		{
			i = 0;
			while (i < t)
			{
				e = i;
				// Example: b[0] = 100.0 and a[1] = 100.4 give a gap of 0.4, which joins entries 0
				// and 1; a gap of exactly 1 ends the run.
				while (e + 1 < t && Math.Abs(a[e + 1] - b[e]) < 1.0)
				{
					e++;
				}

				bool by = e > i;
				if (by)
				{
					// The first entry is compared with the one after it and the last with the one
					// before it. CorrectLane reads only Speeds, so these two calls do not affect
					// each other, and a single-entry run keeps its ExcessPace value.
					CorrectLane(i, i + 1, ref n);
					CorrectLane(e, e - 1, ref n);
				}

				// Scanning resumes after the run, so runs never overlap.
				i = e + 1;
			}

			x = n.Result;
		}

		return x;
	}

	internal double JamSpacing()
	{
		// Defaults give 5280 / 200 = 26.4; Validate rejects a JamDensity of zero or below.
		return 5280.0 / JamDensity();
	}

	internal double PaceAt(double a)
	{
		// Negative speeds count as zero, so PaceAt(0) returns JamDensity. 88/60 converts mph to
		// feet per second. At 10 mph with the defaults: 26.4 + 1.5 × 14.67 = 48.4, and 5280 / 48.4
		// ≈ 109.1.
		return 5280.0 / (JamSpacing() + (TimeGapSeconds() * System.Math.Max(0.0, a) * (88.0 / 60.0)));
	}

	internal double ExcessPace(double a)
	{
		// Clamped at zero: at 30 mph the default PaceAt ≈ 57.1 gives 27.1.
		return System.Math.Max(0.0, PaceAt(a) - FreeFlowDensity());
	}

	internal double DensityForPace(double a)
	{
		// Inverse of PaceAt for positive input, clamped at zero. With the defaults, 30 gives (176
		// - 26.4) / 2.2 = 68. Zero or negative input returns positive infinity, and input above
		// JamDensity gives 0.
		return a <= 0.0 ? double.PositiveInfinity : System.Math.Max(0.0, ((5280.0 / a) - JamSpacing()) / (TimeGapSeconds() * (88.0 / 60.0)));
	}

	internal double CriticalDensity()
	{
		return DensityForPace(FreeFlowDensity());
	}

	internal double CriticalFlow()
	{
		// Defaults give 68 × 30 = 2040.
		return CriticalDensity() * FreeFlowDensity();
	}

	internal double ShockWaveSpeed()
	{
		// Defaults give 26.4 / 1.5 / 1.4667 = 12.
		return JamSpacing() / TimeGapSeconds() / (88.0 / 60.0);
	}

	internal double DischargeHeadway()
	{
		// Validate's third tier keeps the denominator above 1, so a validated calibration gives a
		// finite positive value, about 89.7 with the defaults.
		return 5280.0 / (PaceAt(CongestionQueueSpeedMph()) - FreeFlowDensity());
	}

	internal QueueModel LowerBound()
	{
		// No floors here. For a validated calibration, the second and fourth tiers keep JamDensity
		// - JamDensityRange above zero. Defaults give 180, 1.8 and 35.
		return WithParameters(JamDensity() - JamDensityRange(), TimeGapSeconds() + TimeGapRange(), FreeFlowDensity() + FreeFlowRange());
	}

	internal QueueModel UpperBound()
	{
		// The time gap is floored at 0.1 and free-flow density at 0. Defaults give 220, 1.2 and
		// 25.
		return WithParameters(JamDensity() + JamDensityRange(), System.Math.Max(0.1, TimeGapSeconds() - TimeGapRange()), System.Math.Max(0.0, FreeFlowDensity() - FreeFlowRange()));
	}

	private QueueModel WithParameters(double a, double b, double d)
	{
		// The clone keeps every other setting and both flags, and leaves the source bundle
		// unchanged.
		QueueModel e = (QueueModel)base.MemberwiseClone();
		e.SetJamDensity(a);
		e.SetTimeGapSeconds(b);
		e.SetFreeFlowDensity(d);
		return e;
	}
	#endregion Public methods.

	#region Static helpers.

	/// <summary>
	/// Returns 1 when any input is not positive, d does not exceed b, or a does not exceed b, and 0
	/// once a reaches d. Otherwise it returns a's reciprocal position between b and d, clamped to
	/// [0, 1]. Example: a = 40, b = 20, d = 68 gives (0.025 - 0.0147) / (0.05 - 0.0147) ≈ 0.29.
	/// </summary>
	internal static double ComputeQueueFraction(double a, double b, double d)
	{
		double e;
		bool i = !(a > 0.0) || !(b > 0.0) || !(d > b) || a <= b;
		double j;
		if (i)
		{
			j = 1.0;
		}
		else
		{
			bool n = a >= d;
			if (n)
			{
				j = 0.0;
			}
			else
			{
				e = ((1.0 / a) - (1.0 / d)) / ((1.0 / b) - (1.0 / d));
				j = System.Math.Max(0.0, System.Math.Min(1.0, e));
			}
		}

		return j;
	}

	/// <summary>
	/// Rewrites entry a only when its speed is above neighbour b's. With the defaults, speeds 40
	/// and 20 give 0.29 × ExcessPace(20) = 0.29 × 45 ≈ 13.1.
	/// </summary>
	private void CorrectLane(int a, int b, ref QueueModel.SmoothingContext d)
	{
		double e = d.Speeds[b];
		double i = d.Speeds[a];
		bool j = i > e;
		if (j)
		{
			d.Result[a] = ComputeQueueFraction(i, e, CriticalDensity()) * ExcessPace(e);
		}
	}

	internal double JamDensity()
	{
		return jamDensity;
	}

	private void SetJamDensity(double a)
	{
		jamDensity = a;
	}

	internal double TimeGapSeconds()
	{
		return timeGapSeconds;
	}

	private void SetTimeGapSeconds(double a)
	{
		timeGapSeconds = a;
	}

	internal double FreeFlowDensity()
	{
		return freeFlowDensity;
	}

	private void SetFreeFlowDensity(double a)
	{
		freeFlowDensity = a;
	}

	internal double SlowSpeedMph()
	{
		return slowSpeedMph;
	}

	private void SetSlowSpeedMph(double a)
	{
		slowSpeedMph = a;
	}

	internal int MinimumMinutes()
	{
		return minimumMinutes;
	}

	private void SetMinimumMinutes(int a)
	{
		minimumMinutes = a;
	}

	internal double DeepSpeedMph()
	{
		return deepSpeedMph;
	}

	private void SetDeepSpeedMph(double a)
	{
		deepSpeedMph = a;
	}

	internal double BottleneckDischargePerLane()
	{
		return bottleneckDischargePerLane;
	}

	private void SetBottleneckDischargePerLane(double a)
	{
		bottleneckDischargePerLane = a;
	}

	internal double CongestionCapacityPerLane()
	{
		return congestionCapacityPerLane;
	}

	private void SetCongestionCapacityPerLane(double a)
	{
		congestionCapacityPerLane = a;
	}

	internal double CongestionQueueSpeedMph()
	{
		return congestionQueueSpeedMph;
	}

	private void SetCongestionQueueSpeedMph(double a)
	{
		congestionQueueSpeedMph = a;
	}

	internal double JamDensityRange()
	{
		return jamDensityRange;
	}

	private void SetJamDensityRange(double a)
	{
		jamDensityRange = a;
	}

	internal double TimeGapRange()
	{
		return timeGapRange;
	}

	private void SetTimeGapRange(double a)
	{
		timeGapRange = a;
	}

	internal double FreeFlowRange()
	{
		return freeFlowRange;
	}

	private void SetFreeFlowRange(double a)
	{
		freeFlowRange = a;
	}

	internal double DisturbedDayRatio()
	{
		return disturbedDayRatio;
	}

	private void SetDisturbedDayRatio(double a)
	{
		disturbedDayRatio = a;
	}

	internal double DaysApartRatio()
	{
		return daysApartRatio;
	}

	private void SetDaysApartRatio(double a)
	{
		daysApartRatio = a;
	}

	internal bool TailCorrection()
	{
		return tailCorrection;
	}

	private void SetTailCorrection(bool a)
	{
		tailCorrection = a;
	}

	internal bool RatesAsCheck()
	{
		return ratesAsCheck;
	}

	private void SetRatesAsCheck(bool a)
	{
		ratesAsCheck = a;
	}

	/// <summary>
	/// Result is an array, so CorrectLane's writes land in the array that SmoothSpeedProfile
	/// returns.
	/// </summary>
	private struct SmoothingContext
	{
		public IList<double> Speeds;

		public double[] Result;

		public QueueModel Owner;
	}

	#endregion Static helpers.
}
