/*
 * Converts points between latitude/longitude, a Mercator plane and view coordinates, and flips y
 * between two bounds. The static methods project around a center, scale by that center's latitude
 * and shift by an offset. The instance methods pass viewStart as the center and either the origin
 * or viewEnd as the offset. The flip bounds come from FitMetrics that are given up front or built
 * once by a factory on first use. The With methods return new viewports and leave this one
 * unchanged.
 */
using System;
using System.Diagnostics;
using System.Runtime;
using System.Windows;

using MapControl;

public sealed class MercatorViewport
{
	private FitMetrics box;

	/// <summary>
	/// minY and maxY are the flip bounds, taken from the metrics' mean absolute error and
	/// correlation.
	/// </summary>
	private double minY;

	private double maxY;

	/// <summary>
	/// ApplyBox clears this, so the factory is not called again after a successful build.
	/// </summary>
	private Func<FitMetrics> boxFactory;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly Point viewStart;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly Point viewEnd;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly bool relative;

	private static readonly double WrapPeriod = 4.003017360414157E+07;

	private static readonly Point Origin = new Point(0.0, 0.0);

	public MercatorViewport(Point start, Point end, FitMetrics metrics, bool isRelative = false)
		: this(start, end, metrics, null, isRelative)
	{
	}

	internal static MercatorViewport CreateLazy(Func<FitMetrics> factory)
	{
		return new MercatorViewport(default(Point), default(Point), null, factory, false);
	}

	private MercatorViewport(Point start, Point end, FitMetrics metrics, Func<FitMetrics> factory, bool isRelative)
	{
		viewStart = start;
		viewEnd = end;
		relative = isRelative;
		if (metrics != null)
		{
			ApplyBox(metrics);
		}
		else
		{
			boxFactory = factory;
		}
	}

	private void ApplyBox(FitMetrics metrics)
	{
		minY = metrics.GetMeanAbsoluteError();
		maxY = metrics.GetCorrelation();
		FitMetrics copy = new FitMetrics();
		copy.SetBias(metrics.GetBias());
		copy.SetMeanAbsoluteError(metrics.GetMeanAbsoluteError());
		copy.SetRootMeanSquaredError(metrics.GetRootMeanSquaredError());
		copy.SetCorrelation(metrics.GetCorrelation());
		box = copy;
		boxFactory = null;
	}

	/// <summary>
	/// With neither a box nor a factory, as when the public constructor gets null metrics, any call
	/// that needs the bounds throws.
	/// </summary>
	private void EnsureBox()
	{
		if (box == null)
		{
			if (boxFactory == null)
			{
				throw new InvalidOperationException(RuntimeGuard.Lookup(1924634679));
			}
			ApplyBox(boxFactory());
		}
	}

	public Point GetViewStart()
	{
		return viewStart;
	}

	public Point GetViewEnd()
	{
		return viewEnd;
	}

	public bool IsRelative()
	{
		return relative;
	}

	public FitMetrics GetBox()
	{
		EnsureBox();
		return box;
	}

	public MercatorViewport WithBox(FitMetrics metrics)
	{
		return new MercatorViewport(GetViewStart(), GetViewEnd(), metrics, null, IsRelative());
	}

	/// <summary>
	/// Passes on the built box if there is one, or else the unbuilt factory, so each viewport may
	/// run that factory separately later.
	/// </summary>
	public MercatorViewport WithView(Point start, Point end, bool isRelative)
	{
		return new MercatorViewport(start, end, box, (box != null) ? null : boxFactory, isRelative);
	}

	/// <summary>
	/// Mirrors y between the bounds. With minY 10 and maxY 50, y 20 becomes 40, and applying it
	/// twice gives y back.
	/// </summary>
	public double ToScreenY(double y)
	{
		if (box == null)
		{
			EnsureBox();
		}
		return maxY - y + minY;
	}

	public Point ToRelative(double x, double y)
	{
		return new Point(x - GetViewEnd().X, ToScreenY(y - GetViewEnd().Y));
	}

	/// <summary>
	/// Undoes ToRelative. With bounds 0 and 100 and viewEnd (5, 10), ToRelative(20, 30) gives (15,
	/// 80), and ToAbsolute(15, 80) gives (20, 30) again.
	/// </summary>
	public Point ToAbsolute(double x, double y)
	{
		return new Point(x + GetViewEnd().X, ToScreenY(y) + GetViewEnd().Y);
	}

	public Point ResolvePoint(double x, double y, bool isRelative)
	{
		if (isRelative)
		{
			return new Point(x, y);
		}
		return ToRelative(x, y);
	}

	public Point ResolvePointValue(Point point, bool isRelative)
	{
		if (isRelative)
		{
			return point;
		}
		return ToAbsolute(point.X, point.Y);
	}

	/// <summary>
	/// Flips y before unprojecting, which is the reverse of ToGeoPointScreen: that method projects
	/// first and flips afterwards.
	/// </summary>
	public Point ToScreenPoint(Point point)
	{
		return ToMapPoint(point.X, ToScreenY(point.Y));
	}

	public Point ToMapPoint(double x, double y)
	{
		return UnprojectFromView(x, y, GetViewStart(), Origin);
	}

	public Point ToMapPointRelative(double x, double y)
	{
		return UnprojectFromView(x, y, GetViewStart(), GetViewEnd());
	}

	public Point ToAbsolutePoint(Point point, bool isRelative)
	{
		if (isRelative)
		{
			return ToMapPointRelative(point.X, point.Y);
		}
		return ToScreenPoint(point);
	}

	public Point ToGeoPoint(double latitude, double longitude)
	{
		return ProjectToView(latitude, longitude, GetViewStart(), Origin);
	}

	public Point ToGeoPointScreen(double latitude, double longitude)
	{
		Point point = ToGeoPoint(latitude, longitude);
		return new Point(point.X, ToScreenY(point.Y));
	}

	public Point ToGeoPointView(double latitude, double longitude)
	{
		return ProjectToView(latitude, longitude, GetViewStart(), GetViewEnd());
	}

	/// <summary>
	/// Returns null for missing or non-finite metrics. The corners are bias with mean absolute
	/// error and root mean squared error with correlation, and each corner passes latitude before
	/// longitude.
	/// </summary>
	public BoundingBox GetBoundingBox(FitMetrics metrics)
	{
		if (metrics == null || !RoadGeometry.IsBoundsFinite(metrics))
		{
			return null;
		}
		Point point = ToMapPoint(metrics.GetBias(), metrics.GetMeanAbsoluteError());
		Point point2 = ToMapPoint(metrics.GetRootMeanSquaredError(), metrics.GetCorrelation());
		return new BoundingBox(point.Y, point.X, point2.Y, point2.X);
	}

	/// <summary>
	/// Turns center.Y back into a latitude and returns 1/cos of it, so the scale is 1 at y 0 and
	/// grows away from it.
	/// </summary>
	public static double GetScale(Point center)
	{
		double num = (2.0 * Math.Atan(Math.Exp(1.001120232 * center.Y / 6378137.0)) - Math.PI / 2.0) / (Math.PI / 180.0);
		return 1.0 / Math.Cos(num / 180.0 * Math.PI);
	}

	public static Point ProjectLatLon(double latitude, double longitude)
	{
		double x = longitude * 6378137.0 * (Math.PI / 180.0) / 1.001120232;
		double y = Math.Log(Math.Tan((latitude * Math.PI / 180.0 + Math.PI / 2.0) / 2.0)) * 6378137.0 / 1.001120232;
		return new Point(x, y);
	}

	public static Point ProjectToView(double latitude, double longitude, Point center, Point offset)
	{
		double num = GetScale(center);
		double x = longitude * 6378137.0 * (Math.PI / 180.0) / 1.001120232;
		double x2 = Math.Log(Math.Tan((latitude * Math.PI / 180.0 + Math.PI / 2.0) / 2.0)) * 6378137.0 / 1.001120232;
		// Moves x to the copy nearest center.X, so a point on the far side of the wrap still lands
		// next to the center.
		x = WrapX(x, center.X);
		double x3 = (x - center.X) / num + offset.X;
		double y = (x2 - center.Y) / num + offset.Y;
		return new Point(x3, y);
	}

	private static double WrapX(double x, double centerX)
	{
		if (double.IsNaN(x) || double.IsInfinity(x) || double.IsNaN(centerX) || double.IsInfinity(centerX))
		{
			return x;
		}
		// Rounds to the nearest whole number of periods. A gap of 0.6 periods gives one shift and
		// a gap of 0.4 gives none.
		double num = Math.Round((centerX - x) / WrapPeriod);
		return x + num * WrapPeriod;
	}

	public static Point UnprojectFromView(double x, double y, Point center, Point offset)
	{
		double num = GetScale(center);
		double num2 = (x - offset.X) * num + center.X;
		double num3 = (y - offset.Y) * num + center.Y;
		double num4 = 1.001120232 * num2 / (Math.PI / 180.0) / 6378137.0;
		if (!double.IsNaN(num4) && !double.IsInfinity(num4) && Math.Abs(num4) > 180.0)
		{
			// Brings longitude back into [-180, 180]: 190 becomes -170 and -545 becomes 175.
			num4 -= Math.Sign(num4) * Math.Ceiling((Math.Abs(num4) - 180.0) / 360.0) * 360.0;
		}
		double latitude = (2.0 * Math.Atan(Math.Exp(1.001120232 * num3 / 6378137.0)) - Math.PI / 2.0) / (Math.PI / 180.0);
		// Longitude is returned as X and latitude as Y, which is why ReprojectPoint passes geo.Y
		// as the latitude.
		return new Point(num4, latitude);
	}

	public static Point ReprojectPoint(Point point, Point fromCenter, Point fromOffset, Point toCenter, Point toOffset)
	{
		Point geo = UnprojectFromView(point.X, point.Y, fromCenter, fromOffset);
		return ProjectToView(geo.Y, geo.X, toCenter, toOffset);
	}

	/// <summary>
	/// Throws rather than return a ratio that is NaN, infinite, zero or negative, for example when
	/// one scale overflows.
	/// </summary>
	public static double GetScaleRatio(Point first, Point second)
	{
		double num = GetScale(first) / GetScale(second);
		if (double.IsNaN(num) || double.IsInfinity(num) || num <= 0.0)
		{
			throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924634629), RuntimeGuard.Lookup(1924634638));
		}
		return num;
	}
}
