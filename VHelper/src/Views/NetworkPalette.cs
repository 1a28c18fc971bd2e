/*
 * Gathers the colours, brushes and pens the network views draw with, and freezes most of them so
 * they can be shared. The static constructor builds the fixed pens through a cache keyed by colour
 * and thickness. Style-dependent pens are fetched from RenderStyles.Current or DisplaySettings on
 * every call. Lane-marking pens are built once per network object and held weakly beside it. The
 * rest is colour arithmetic (contrast, blending, Lab distance, darkening through HSV) and reading
 * and writing the semicolon-separated override strings kept in the application settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using VHelper;

namespace Views;

public static partial class
NetworkPalette
{
/// <summary>
/// Shared by GetCachedPen and GetCachedBrush, so a brush request also stores a pen of that colour
/// and thickness. It is set at its declaration, which runs before the static constructor that first
/// fills it.
/// </summary>
public static Dictionary<Tuple<Color, double>, Pen>
PenCache
= new();

public static readonly Color
Crimson = Color.FromRgb(190, 30, 45),
ForestGreen = Color.FromRgb(34, 139, 34),
Firebrick = Colors.Firebrick,
Slate = Color.FromRgb(69, 90, 100),
DarkSlate = Color.FromRgb(38, 50, 56),
Cyan = Color.FromRgb(0, 188, 212),
Purple = Color.FromRgb(106, 61, 154),
Violet = Color.FromRgb(123, 31, 162),
Teal = Color.FromRgb(0, 124, 131),
Blue = Color.FromRgb(21, 101, 192),
Maroon = Color.FromRgb(128, 0, 0),
Brown = Color.FromRgb(127, 89, 63),
Yellow = Colors.Yellow,
Navy = Color.FromRgb(0, 0, 128),
Gray = Colors.Gray,
White = Colors.White,
SecondaryNavy = Color.FromRgb(0, 0, 128),
SecondaryPurple = Purple,
SecondaryYellow = Colors.Yellow,
SecondaryMaroon = Color.FromRgb(128, 0, 0),
DarkOrange = Color.FromRgb(255, 140, 0),
BrightRed = Color.FromRgb(220, 30, 30),
Orchid = Color.FromRgb(150, 40, 170),
Emerald = Color.FromRgb(0, 170, 60),
Black = Colors.Black,
LightPink = Color.FromRgb(255, 192, 192),
DeepRed = Color.FromRgb(178, 24, 43),
Gold = Color.FromRgb(214, 181, 0),
Olive = Color.FromRgb(102, 166, 30),
Amber = Color.FromRgb(230, 126, 34),
MidnightBlue = Color.FromRgb(25, 25, 112),
RoyalBlue = Color.FromRgb(65, 105, 225);

public static Brush
TransparentBrush;

public static Pen
TransparentPen;

public static Brush
CyanBrush;

public static Pen
DarkSlatePen;

public static Pen
RedPen;

public static Pen
SlatePenThick;

public static Pen
SlatePenWide;

public static readonly Brush
RedBrushLight;

public static readonly Pen
RedPenThin;

public static readonly Brush
RedBrushFaint;

public static readonly Pen
RedDashedPen;

public static readonly Brush
BlueBrushFaint;

public static readonly Pen
BluePen;

public static readonly Brush
RedBrushMid;

public static readonly Pen
RedPenMid;

public static readonly Pen
BlueDashedPen;

public static readonly Pen
BluePenBold;

public static readonly Brush
GreenBrushFaint;

public static readonly Pen
GreenPen;

public static readonly Brush
RedBrushSoft;

public static readonly Pen
RedPenSoft;

public static readonly Brush
DarkSlateBrush;

static
NetworkPalette()
{
// With opacity 0 the brush draws nothing whatever its colour, so strokes made with TransparentPen
// stay invisible.
TransparentBrush = new SolidColorBrush(Colors.Red);
TransparentBrush.Opacity = 0;

TransparentPen = new Pen(TransparentBrush, 1);

NetworkPens = new();

CyanBrush = GetCachedBrush(Cyan, 0.5);
DarkSlatePen = GetCachedPen(DarkSlate, 0.5);
RedPen = GetCachedPen(Colors.Red, 1);
SlatePenThick = GetCachedPen(Slate, 4);
SlatePenWide = GetCachedPen(Slate, 5);

// WithAlpha keeps Crimson's RGB and swaps in the given alpha, so 82 of 255 gives a fill about one
// third opaque. For a brush, the 0.5 thickness only forms part of the cache key.
RedBrushLight = GetCachedBrush(WithAlpha(Crimson, 82), 0.5);
RedPenThin = GetCachedPen(Crimson, 1.25);
RedBrushFaint = GetCachedBrush(WithAlpha(Crimson, 28), 0.5);
// Dashed pens bypass PenCache, so each of these fields holds its own frozen pen.
RedDashedPen = CreateDashedPen(WithAlpha(Crimson, 180), 1.1);

BlueBrushFaint = GetCachedBrush(WithAlpha(Blue, 69), 0.5);
BluePen = GetCachedPen(WithAlpha(Blue, 220), 1.25);
RedBrushMid = GetCachedBrush(WithAlpha(Crimson, 77), 0.5);
RedPenMid = GetCachedPen(WithAlpha(Crimson, 225), 1.25);
BlueDashedPen = CreateDashedPen(WithAlpha(Blue, 235), 1.1);
BluePenBold = GetCachedPen(WithAlpha(Blue, 235), 1.6);

GreenBrushFaint = GetCachedBrush(WithAlpha(ForestGreen, 92), 0.5);
GreenPen = GetCachedPen(WithAlpha(ForestGreen, 220), 0.8);

RedBrushSoft = GetCachedBrush(WithAlpha(Crimson, 92), 0.5);
RedPenSoft = GetCachedPen(WithAlpha(Crimson, 220), 0.8);

DarkSlateBrush = GetCachedBrush(DarkSlate, 0.5);
}

/// <summary>
/// These getters forward to RenderStyles.Current on each call and cache nothing, so they follow
/// whichever style is current when called.
/// </summary>
public static Color
VolumeBandwidthColor
{get {return RenderStyles.Current.VolumeBandwidthColor;}}

public static Color GetThemeColor()
{return RenderStyles.Current.GetBandwidthFillColor();}

public static SolidColorBrush GetPrimaryBrush()
{return RenderStyles.Current.GetSeptenaryBrush();}

public static SolidColorBrush GetSecondaryBrush()
{return RenderStyles.Current.GetOctonaryBrush();}

public static SolidColorBrush GetTertiaryBrush()
{return RenderStyles.Current.GetLabelBrush();}

public static Pen GetLanePen()
{return RenderStyles.Current.GetBlackPen();}

public static Pen GetCenterLinePen()
{return RenderStyles.Current.GetDarkBluePen();}

public static Pen GetEdgePen()
{return RenderStyles.Current.GetGrayPen();}

public static Pen GetConnectorPen()
{return RenderStyles.Current.GetNamedPenB();}

public static Pen GetBoundaryPen()
{return RenderStyles.Current.GetStaticRoutePen();}

public static Brush GetBrush()
{return RenderStyles.Current.GetBandwidthBrush();}

public static Pen GetArrowPen()
{return RenderStyles.Current.GetHaloPen();}

/// <summary>
/// Resolves a legend item's style through the DisplaySettings instance and asks it for a pen. Every
/// legend-based getter below passes through here.
/// </summary>
static Pen GetLegendPen(
LegendItem z)
{return DisplaySettings.GetSettingsInstance(null).GetLegendEntry(z).GetPen();}

public static Pen GetStopLinePen()
{return GetLegendPen(VisualStyles.PriorityRuleStyle);}

public static Pen GetSignalPen()
{return GetLegendPen(VisualStyles.SignalHeadStyle);}

public static Pen GetCrossingPen()
{return GetLegendPen(VisualStyles.ConnectorStyle);}

public static Pen GetDetectorPen()
{return GetLegendPen(VisualStyles.DetectorStyle);}

public static Pen GetIslandPen()
{return GetLegendPen(VisualStyles.StreetStyle);}

public static Pen GetMedianPen()
{return RenderStyles.Current.GetExtraColorPenC();}

public static Pen GetShoulderPen()
{return RenderStyles.Current.GetExtraColorPenD();}

public static Pen GetHeadwayPen()
{return GetLegendPen(VisualStyles.PhaseStyle);}

public static Pen GetQueuePen()
{return GetLegendPen(VisualStyles.LinkStyle);}

public static Pen GetTurnPen()
{return RenderStyles.Current.GetExtraColorPenE();}

public static Pen GetZonePen()
{return GetLegendPen(VisualStyles.ZoneStyle);}

public static Pen GetPlatformPen()
{return GetLegendPen(VisualStyles.RouteStyle);}

public static Pen GetRampPen()
{return GetLegendPen(VisualStyles.InputFlowStyle);}

public static Pen GetWalkwayPen()
{return GetLegendPen(VisualStyles.VehicleCompositionStyle);}

public static Pen GetLoopPen()
{return GetLegendPen(VisualStyles.SectionStyle);}

public static Pen GetBusPen()
{return GetLegendPen(VisualStyles.VehicleInputStyle);}

public static Pen GetTramPen()
{return GetLegendPen(VisualStyles.VehicleTypeStyle);}

public static Pen GetBorderPen()
{return RenderStyles.Current.GetExtraColorPenF();}

public static Pen GetKerbPen()
{return RenderStyles.Current.GetPaleGreenPen();}

public static Pen GetOverlayPen()
{return RenderStyles.Current.GetDarkRedPen();}

public static Pen GetGuidePen()
{return RenderStyles.Current.GetDarkGreenPen();}

public static Pen GetHighlightPen()
{return RenderStyles.Current.GetDarkYellowPen();}

public static Pen GetHatchPen()
{return RenderStyles.Current.GetOliveGreenPen();}

static readonly
ConditionalWeakTable<
VISSIMNetwork,
Dictionary<int, Pen>>
NetworkPens;

public static Dictionary<int, Pen>
GetPensForNetwork(VISSIMNetwork m)
{
	// GetValue runs CreateNetworkPens only the first time a network object is seen, and later
	// calls return the same dictionary. The entry is dropped when that object is collected.
	return NetworkPens.GetValue(m, CreateNetworkPens);
}

/// <summary>
/// Builds one frozen pen per lane-marking type, keyed by that type's key. The note supplies the
/// hex colour after a leading '#', the width supplies the thickness, and a positive depth (the gap)
/// turns on dashing, with the height as the dash length.
/// </summary>
static Dictionary<int, Pen>
CreateNetworkPens(VISSIMNetwork m)
{	Dictionary<int, Pen> d;
	Pen p;

	d = new();

	foreach (var f in m.LaneMarkingTypes)
	{
	try
	{
		// A label the converter rejects raises FormatException, and that marking type is then left
		// out of the dictionary instead of failing the whole network.
		p = new Pen(new SolidColorBrush((Color)ColorConverter.ConvertFromString(@"#" + f.Value.GetNote())), f.Value.GetWidth());
	}
	catch (FormatException)
	{
		continue;
	}

	// WPF measures dashes in multiples of the pen thickness, so the raw lengths are divided by it.
	// A dash of 3 and a gap of 2 at thickness 0.5 becomes {6, 4}, which still draws 3 and 2 units.
	if (f.Value.GetDepth() > 0)
	{p.DashStyle = new DashStyle(new[] {f.Value.GetHeight()/f.Value.GetWidth(), f.Value.GetDepth()/f.Value.GetWidth()}, 0);}

	p.Freeze();

	d[f.Key] = p;
	}

	return d;
}

/// <summary>
/// Picks one of six fixed strings by upper-inclusive thresholds of 10, 20, 35, 55 and 80. For
/// example, 35 falls in the third band and 35.1 in the fourth. Anything above 80 gets the last
/// band, and so does NaN, because every comparison with it is false.
/// </summary>
public static string GetSpeedBandLabel(double l)
{var r

= l <= 10 ? @"(#FF0088FF, #FF0070B8, #FF005890)" :
l <= 20 ?	@"(#FF00FF00, #FF00A200, #FF007500)" :
l <= 35 ?	@"(#FF5CFF00, #FF3DC50E, #FF288C12)" :
l <= 55 ?	@"(#FFF7FF3D, #FFB5BB19, #FF858A11)" :
l <= 80 ?	@"(#FFFFC81D, #FFC39715, #FF9F7A0D)" :
		@"(#FFFF3636, #FFAE2F33, #FF831F27)";

	return r;
}

public static Color BlendColors(
Color	aTop,
Color	aBottom,
double	aTopValue,
double	aBottomValue,
double	aValue)
{
	// x is how far aValue lies from aTopValue toward aBottomValue. With a top of 0, a bottom of
	// 100 and a value of 25, x is 0.25, so every channel is 75% aTop and 25% aBottom.
	var x = (aValue - aTopValue) / (aBottomValue - aTopValue);
	var y = 1.0 - x;

	var a = y*aTop.A + x*aBottom.A;
	var r = y*aTop.R + x*aBottom.R;
	var l = y*aTop.G + x*aBottom.G;
	var c = y*aTop.B + x*aBottom.B;

	// The byte casts truncate rather than round, so a channel computed as 127.9 becomes 127.
	return Color.FromArgb((byte)a, (byte)r, (byte)l, (byte)c);
}

public static LinearGradientBrush CreateGradientBrush(Color[] cc)
{
	if (cc==null || cc.Length==0)
	throw new ArgumentException("Array must contain at least one color.", nameof(cc));

	GradientStopCollection gg;

	gg = new GradientStopCollection(cc.Length * 2);

	// Each colour gets two stops at the edges of its equal share, which gives hard-edged bands
	// rather than blends. With four colours, the second colour covers 0.25 to 0.5.
	for (int v = 0; v<cc.Length; v++)
	{
	var x = (double)v         / cc.Length;
	var y = (double)(v + 1) / cc.Length;
	gg.Add(new(cc[v], x));
	gg.Add(new(cc[v], y));
	}

	gg.Freeze();

	// The points are relative to the bounding box, so the bands run left to right across whatever
	// is filled.
	var cv = new LinearGradientBrush(gg, new(0.0, 0.5), new(1.0, 0.5));

	cv.Freeze();
	return   (cv);
}

public static Brush GetContrastBrush(
Color l,
string s)
{Brush b;

	// Names are matched ignoring case. "Black" yields DarkSlateBrush, not pure black.
	if (string.Equals(
	s,
	@"White",
	StringComparison.OrdinalIgnoreCase))
	{
		b = Brushes.White;
	}
	else
	{
		if (string.Equals(
		s,
		@"Black",
		StringComparison.OrdinalIgnoreCase))
		{
			b = DarkSlateBrush;
		}
		else
		{
			// Otherwise the contrast of l against white (luminance 1) is compared with its
			// contrast against DarkSlate, and white wins ties.
			double a = GetRelativeLuminance(l);
			double w = GetRelativeLuminance(DarkSlate);

			double x = GetContrastRatio(a, 1);
			double y = GetContrastRatio(a, w);

			b = x >= y ? Brushes.White : DarkSlateBrush;
		}
	}

	return   (b);
}

static double GetContrastRatio(
double a,
double b)
{
	double x = Math.Max(a, b);
	double y = Math.Min(a, b);

	// This is the WCAG contrast ratio. Taking the max and min first makes the argument order
	// irrelevant, and the result runs from 1 for equal luminances to 21 for black against white.
	return (x + 0.05) / (y + 0.05);
}

static double GetRelativeLuminance(
Color l)
{
	// The channels are weighted after linearising, giving 0 for black and 1 for white. Alpha is
	// ignored.
	var y = 0.2126 * LinearizeChannel(l.R) +
		0.7152 * LinearizeChannel(l.G) +
		0.0722 * LinearizeChannel(l.B) ;

	return  (y);
}

static double LinearizeChannel(byte c)
{
	double x = c / 255.0;
	double y;

	// This is sRGB decoding: low values scale linearly and the rest follow the 2.4 power curve, so
	// 255 maps to 1.
	if (x <= 0.04045)
	     y = x / 12.92;
	else y = Math.Pow((x + 0.055) / 1.055, 2.4);

	return  y;
}

public static Color GetObjectColor(
string	a,
Color	d)
{
	return DisplaySettings.GetSettingsInstance(null).GetObjectColor(a, d);
}

internal static Color GetOverrideColor(
string	a,
string	b,
Color	c)
{
	Color	v;

	// a is a serialised override string, b is the key and c is the default. The whole string is
	// parsed on every call, and a missing or unparsable entry returns c.
	var x
	=	
	ParseColorOverrides(a).TryGetValue(b, out v)
	? v : c;
	
	return	 (x);
}

/// <summary>
/// Reads the stored string, sets or replaces the entry for b, and writes the rewritten string back
/// to the setting.
/// </summary>
public static void SetObjectColorOverride(
string	b,
Color	c)
{VHelper.Properties.Settings.Default
.NetworkObjectColorOverrides
= UpdateColorOverrides(
 VHelper.Properties.Settings.Default
.NetworkObjectColorOverrides, b, c);}

public static Color GetObjectLabelColor(
string	n,
Color	d)
{
	return DisplaySettings.GetSettingsInstance(null).GetObjectLabelColor(n, d);
}

internal static Color GetLabelColorOverride(
string	a,
string	b,
Color	c)
{
	Color	v;

	var x
	=	
	ParseColorOverrides(a).TryGetValue(b, out v)
	? v : c;
	
	return	 (x);
}

public static void SetObjectLabelColorOverride(
string	b,
Color	c)
{VHelper.Properties.Settings.Default
.NetworkObjectLabelColorOverrides
= UpdateColorOverrides(
 VHelper.Properties.Settings.Default
.NetworkObjectLabelColorOverrides, b, c);}

public static bool IsCustomLabelColorType(string n)
{
	return DisplaySettings.GetSettingsInstance(null).IsCustomLabelColorType(n);
}

internal static bool HasCustomLabelColorType(string a, string b)
{
	// Membership ignores case because ParseTypeSet builds the set with an ordinal ignore-case
	// comparer.
	return ParseTypeSet(a).Contains(b);
}

public static void SetCustomLabelColorType(
string	n,
bool	d)
{
	var s
	=	ParseTypeSet(
		VHelper.Properties.Settings.Default
		.CustomNetworkObjectLabelColorTypes);

	// Adding a name already present, or removing one that is absent, leaves the set unchanged, so
	// repeated calls are harmless.
	if (d)
	{
		s.Add(n);
	}
	else
	{
		s.Remove(n);
	}

	// Storing the names sorted and joined by ';' gives the same text for the same set.
	VHelper.Properties.Settings.Default
	.CustomNetworkObjectLabelColorTypes
	=	string.Join(
		@";",
		s.OrderBy(n => n));
}

public static Color GetContrastingTextColor(Color l)
{
	var y = 0.2126 * LinearizeChannelWcag(l.R) +
		0.7152 * LinearizeChannelWcag(l.G) +
		0.0722 * LinearizeChannelWcag(l.B) ;

	// Black is taken as luminance 0. White is chosen only when it wins strictly; otherwise a dark
	// gray is returned. For example, pure white scores 21 against black and 1 against white, so it
	// gets the gray.
	var contrastBlack = (y + 0.05) / (0 + 0.05);
	var contrastWhite = (1 + 0.05) / (y + 0.05);

	return
	contrastWhite > contrastBlack
	?  Colors.White
	: Color.FromRgb(32, 32, 32);
}

internal static
Color?
GetSimilarColorFallback(Color a, Color b)
{
	// Below a Lab distance of 25 the colours count as too alike, and a readable colour for b is
	// returned. Null means a can be kept.
	if(GetColorDistance(a, b) < 25)
	return
	GetContrastingTextColor(b);

	return null;
}

internal static
double
GetColorDistance(Color aColor, Color bColor)
{
	double[] lab1 = LabColor(aColor);
	double[] lab2 = LabColor(bColor);

	// This is the Euclidean distance in L*a*b*, the CIE76 colour difference.
	return Math.Sqrt(
	(lab1[0] - lab2[0]) * (lab1[0] - lab2[0]) +
	(lab1[1] - lab2[1]) * (lab1[1] - lab2[1]) +
	(lab1[2] - lab2[2]) * (lab1[2] - lab2[2]));
}

static double[] LabColor(Color color)
{
	double R = LinearizeChannel(color.R);
	double G=  LinearizeChannel(color.G);
	double B = LinearizeChannel(color.B);

	// Lab companding uses the cube root above 0.008856 and, below it, a straight line that meets
	// the cube root at that point.
	Func<double, double> f = x =>
	x> 0.008856
	? Math.Pow(x , 1.0/3)
	: (903.3 * x + 16) / 116;

	// Converts linear sRGB to XYZ with the D65 matrix. X and Z are divided by the white point, so
	// white comes out as L* 100 with a* and b* at 0.
	double X = f((0.4124*R + 0.3576*G + 0.1805*B) / 0.95047);
	double Y = f((0.2126*R + 0.7152*G + 0.0722*B));
	double Z = f((0.0193*R + 0.1192*G + 0.9505*B) / 1.08883);

	return
	[
	116 * Y - 16,
	500 * (X - Y),
	200 * (Y - Z),
	];
}

/// <summary>
/// This differs from LinearizeChannel only in its 0.03928 threshold. No byte falls between the two
/// thresholds (10/255 is 0.0392 and 11/255 is 0.0431), so both give identical results.
/// </summary>
static double LinearizeChannelWcag(byte c)
{
	double x = c / 255.0;
	double y;

	if (x <= 0.03928)
	     y = x / 12.92;
	else y = Math.Pow((x + 0.055) / 1.055, 2.4);

	return  y;
}

static string
UpdateColorOverrides(string a, string n, Color
c)
{
	var d = ParseColorOverrides(a);
	// The dictionary ignores case, so an existing key spelled differently keeps its stored
	// spelling but takes the new colour.
	d[n] = c;

	// Color.ToString gives the #AARRGGBB form, which ColorConverter reads back in
	// ParseColorOverrides. Sorting by key keeps the text stable.
	return string.Join(
	@";",
	d
	.OrderBy(p => p.Key)
	.Select(p => p.Key +
	@"=" +
	p.Value.ToString())
	)	 ;
}

internal static
Dictionary<string, Color>
ParseColorOverrides(string a)
{
	var l = new Dictionary<string, Color>(
	StringComparer.OrdinalIgnoreCase);
	// Null is read as empty, and the empty segments left by ";;" or a trailing ';' are dropped.
	foreach (var a_ in (a ?? string.Empty).Split(new[] {';'},
	StringSplitOptions.RemoveEmptyEntries))
	{
		var i = a_.IndexOf('=');

		// Skips entries with no '=', an empty key, or nothing after the '='. Only the first '='
		// splits an entry, and a later duplicate key overwrites an earlier one.
		if (i <= 0 || i >= a_.Length - 1)
		continue;

		var cod
		= a_.Substring(
		0, i).Trim();

		var vok
		= a_.Substring(
		i + 1).Trim();

		// An unparsable colour drops only its own entry and keeps the rest.
		try
		{
			l[cod] = (Color) ColorConverter
			.ConvertFromString(vok);
		}
		catch (FormatException)
		{
		}
		catch (NotSupportedException)
		{
		}
	}

	return	l;
}

internal static
HashSet<string>
ParseTypeSet(string a)
{var hashSet
	= new HashSet<string>(
	(a ?? string.Empty).Split(new[] { ';' },
	StringSplitOptions.RemoveEmptyEntries)
	.Select(d => d.Trim()),
	StringComparer.OrdinalIgnoreCase);

	return hashSet;
}

public static Brush GetCachedBrush(
Color aColor, double aThickness)
{var k = Tuple.Create(
aColor, aThickness);

	// The brush comes from a cached pen, so a brush and a pen requested with the same colour and
	// thickness share one SolidColorBrush.
	if (PenCache.ContainsKey(k))
	return PenCache[k].Brush;

	var p = new Pen(
	new SolidColorBrush(aColor), aThickness);
	// Freezing the pen also freezes its brush, so callers get a brush they cannot modify.
	p.Freeze();
	PenCache.Add(k, p);

	return p.Brush;
}

public static Pen GetCachedPen(
Color aColor, double aThickness)
{var k = Tuple.Create(
aColor, aThickness);

	if (PenCache.ContainsKey(k))
	return PenCache[k];

	var p = new Pen(
	new SolidColorBrush(aColor), aThickness);
	p.Freeze();
	PenCache.Add(k, p);

	return p;
}

static Pen CreateDashedPen(
Color aColor, double aThickness)
{
var e = new SolidColorBrush(aColor);
		e.Freeze();

var p0 = new Pen(e, aThickness);
		// The dash is 4 and the gap is 3 in thickness units, so at a thickness of 1.1 the pen
		// draws 4.4 on and 3.3 off.
		p0.DashStyle = new(new double[] { 4, 3 }, 0);

		p0.Freeze();

	return p0;
}

internal static
Color WithAlpha(
Color	c,
byte		d)
{
	return
	Color.FromArgb(d, c.R, c.G, c.B);
}

/// <summary>
/// Darkens a colour and always returns it opaque. Grays are scaled to 77% brightness. Other colours
/// keep their hue, gain 0.15 saturation up to a cap of 1, and have their value scaled to 77%. For
/// example, pure red gives hue 0, saturation 1 and value 0.77, which becomes (196, 0, 0).
/// </summary>
public static Color ShadeColor(Color a)
{
        double r = a.R / 255.0;
	double g = a.G / 255.0;
	double b = a.B / 255.0;

	double mx = Math.Max(r, Math.Max(g, b));
	double mn = Math.Min(r, Math.Min(g, b));
	double df = mx - mn;

	double hue;
	// A df of 0 means all channels are equal, so the hue is undefined; this branch also avoids
	// dividing by zero.
	if (df == 0)
	{
		byte bw = Convert.ToByte(mx * 0.77 * 255);
		return Color.FromRgb(bw,bw,bw);
	}
	else if (mx == r)
	    hue = 60 * ((g - b) / df % 6);
	else if (mx == g)
	    hue = 60 * ((b - r) / df + 2);
	else hue = 60 * ((r - g) / df + 4);

	// The C# remainder keeps the sign of its left operand, so a negative hue is possible here. For
	// example, (255, 0, 128) gives about -30, which becomes 330.
	if (hue < 0)
	    hue += 360;

	double sat = Math.Min(1.0, df/mx + 0.15);

	double vol = mx * 0.77;

	return
	HsvToColor(hue, sat, vol);
}

public static Color HsvToColor(double h, double s, double v)
{
	// i is the 60-degree sector, and %6 maps a hue of exactly 360 back to sector 0. f is the
	// position within that sector.
	int i = Convert.ToInt32(Math.Floor(h / 60.0))%6;
	double f = h / 60.0 - Math.Floor(h / 60.0);

	// s and v must lie in the range 0 to 1. Convert.ToByte rounds to the nearest value and throws
	// OverflowException if a channel goes past 255.
	v = v * 255;
	byte vv = Convert.ToByte(v);
	byte p  = Convert.ToByte(v * (1 - s));
	byte q  = Convert.ToByte(v * (1 - f * s));
	byte t  = Convert.ToByte(v * (1 - (1 - f) * s));

	// Each sector decides which channel gets the full value vv, which gets the minimum p, and
	// which gets the rising t or falling q.
	if (i == 0)
	     return
	      Color.FromArgb(255, vv, t ,p);
	else if (i == 1)
	     return
	      Color.FromArgb(255, q, vv, p);
	else if (i == 2)
	     return
	      Color.FromArgb(255, p , vv, t);
	else if (i == 3)
	     return
	      Color.FromArgb(255, p , q, vv);
	else if (i == 4)
	     return
	      Color.FromArgb(255, t , p, vv);
	else return
	      Color.FromArgb(255, vv, p, q);
}

}
