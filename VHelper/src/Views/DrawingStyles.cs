/*
 * Central store of WPF colors, frozen brushes and pens used for drawing, plus helpers that turn
 * traffic measures such as speed, density and deviation into colors, gradients and pens. Most pens
 * and many brushes come from GetCachedPen or GetCachedPenBrush, which share PenCache so that one
 * frozen pen exists per color and thickness pair. Per-object line and label colors live in
 * application settings as ';'-separated key=color text; getters parse that text lazily and
 * re-parse only when it changes, while setters rewrite the setting and clear the cached text.
 * Static fields are initialized in textual order before the static constructor runs, and the
 * constructor sets dash styles, freezes brushes and pre-fills the cache. Pens that read color
 * overrides are captured once, so ReloadLinkPens must run after an override changes for those
 * fields to follow it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace Views
{
    public static class DrawingStyles
    {
        /// <summary>
        /// The key is the (color, thickness) tuple, and Tuple compares its items by value. Two
        /// requests with equal ARGB color and exactly equal thickness therefore get the same Pen
        /// object, while 0.1 + 0.2 and 0.3 count as different thicknesses. This field must stay
        /// above every initializer that calls GetCachedPen or GetCachedPenBrush, because static
        /// initializers run top to bottom and an earlier call would find it null. Nothing in this
        /// class removes entries.
        /// </summary>
        public static Dictionary<System.Tuple<System.Windows.Media.Color, double>, System.Windows.Media.Pen> PenCache = new Dictionary<System.Tuple<System.Windows.Media.Color, double>, System.Windows.Media.Pen>();
        /// <summary>
        /// Holds the setting text that objectColorOverrides was last parsed from.
        /// GetCachedOverrides re-parses whenever the current NetworkObjectColorOverrides text
        /// differs from it, and SetNetworkObjectColor sets it to null to force that.
        /// </summary>
        private static string objectColorOverridesText;
        /// <summary>
        /// Parsed object color overrides with case-insensitive keys. The same instance is handed to
        /// every caller of GetNetworkObjectColor, so it must be treated as read-only.
        /// </summary>
        private static Dictionary<string, System.Windows.Media.Color> objectColorOverrides;
        /// <summary>
        /// Plays the same role as objectColorOverridesText, but for the
        /// NetworkObjectLabelColorOverrides setting and labelColorOverrides.
        /// </summary>
        private static string labelColorOverridesText;
        private static Dictionary<string, System.Windows.Media.Color> labelColorOverrides;
        /// <summary>
        /// Holds the text of CustomNetworkObjectLabelColorTypes that customLabelTypes was built
        /// from. GetCustomLabelTypes rebuilds the set when the setting no longer matches it.
        /// </summary>
        private static string customLabelTypesText;
        /// <summary>
        /// Case-insensitive set of object types whose labels use a stored color instead of an
        /// automatic contrast color.
        /// </summary>
        private static HashSet<string> customLabelTypes;

        /// <summary>
        /// Base color used for volume and bandwidth display.
        /// </summary>
        public static Color VolumeBandwidthColor => VHelper.Properties.Settings.Default.VolumeBandwidthColor;

        /// <summary>
        /// Fixed palette built with FromRgb, so every entry is fully opaque. Several entries serve
        /// as fallbacks for GetNetworkObjectColor and as bases for WithAlpha, which keeps their RGB
        /// and swaps the alpha.
        /// </summary>
        public static readonly Color CrimsonColor = Color.FromRgb(190, 30, 45);
        public static readonly Color ForestGreenColor = Color.FromRgb(34, 139, 34);
        public static readonly Color BlueGrayColor = Color.FromRgb(69, 90, 100);
        public static readonly Color DarkSlateColor = Color.FromRgb(38, 50, 56);
        public static readonly Color CyanColor = Color.FromRgb(0, 188, 212);
        public static readonly Color PurpleColor = Color.FromRgb(106, 61, 154);
        public static readonly Color VioletColor = Color.FromRgb(123, 31, 162);
        public static readonly Color TealColor = Color.FromRgb(0, 124, 131);
        public static readonly Color BlueColor = Color.FromRgb(21, 101, 192);
        public static readonly Color MaroonColor = Color.FromRgb(128, 0, 0);
        public static readonly Color BrownColor = Color.FromRgb(127, 89, 63);
        public static readonly Color YellowColor = Colors.Yellow;
        public static readonly Color NavyColor = Color.FromRgb(0, 0, 128);
        public static readonly Color GrayColor = Colors.Gray;
        public static readonly Color WhiteColor = Colors.White;
        /// <summary>
        /// Has the same RGB as NavyColor. When neither object type has an override, NavyPen and
        /// NavyBluePen resolve to one cache entry and are the same Pen object.
        /// </summary>
        public static readonly Color DarkNavyColor = Color.FromRgb(0, 0, 128);
        /// <summary>
        /// Copies PurpleColor, which works only because PurpleColor is declared above. Moved
        /// higher, this field would read the default Color with all channels zero.
        /// </summary>
        public static readonly Color SecondaryPurpleColor = PurpleColor;
        public static readonly Color BrightYellowColor = Colors.Yellow;
        /// <summary>
        /// Has the same RGB as MaroonColor, so MaroonPen and DarkRedPen share a cached pen unless
        /// an override separates them.
        /// </summary>
        public static readonly Color DarkRedColor = Color.FromRgb(128, 0, 0);
        public static readonly Color OrangeColor = Color.FromRgb(255, 140, 0);
        public static readonly Color RedColor = Color.FromRgb(220, 30, 30);
        public static readonly Color MagentaColor = Color.FromRgb(150, 40, 170);
        public static readonly Color GreenColor = Color.FromRgb(0, 170, 60);
        public static readonly Color BlackColor = Colors.Black;
        public static readonly Color PinkColor = Color.FromRgb(255, 192, 192);
        public static readonly Color RoseColor = Color.FromRgb(178, 24, 43);
        public static readonly Color GoldColor = Color.FromRgb(214, 181, 0); // yellow
        public static readonly Color LimeColor = Color.FromRgb(102, 166, 30); // green
        public static readonly Color AmberColor = Color.FromRgb(230, 126, 34); // orange

        /// <summary>
        /// Label brushes are built once from settings when the type initializes and do not follow
        /// later settings changes. The static constructor freezes eleven of them.
        /// DetectorLabelBrush, ParkingLotLabelBrush, TtLabelBrush and the six level-of-service
        /// brushes stay unfrozen, so they remain changeable and bound to the thread that first
        /// touched this class.
        /// </summary>
        public static SolidColorBrush LinkLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.LinkLabelColor);
        public static SolidColorBrush ConnectorLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.ConnectorLabelColor);
        public static SolidColorBrush BusStopLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.BusStopLabelColor);
        public static SolidColorBrush DcpLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.DCPLabelColor);
        public static SolidColorBrush DsdLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.DSDLabelColor);
        public static SolidColorBrush DetectorLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.DetectorLabelColor);
        public static SolidColorBrush ParkingLotLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.ParkingLotLabelColor);
        public static SolidColorBrush InputLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.InputLabelColor);
        public static SolidColorBrush NodeLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.NodeLabelColor);
        public static SolidColorBrush QueueCounterLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.QueueCounterLabelColor);
        public static SolidColorBrush RoutingLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.RoutingLabelColor);
        public static SolidColorBrush SignalHeadLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.SignalHeadLabelColor);
        public static SolidColorBrush RsaLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.RSALabelColor);
        public static SolidColorBrush TtLabelBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.TTLabelColor);
        /// <summary>
        /// Returned by GetLevelOfServiceBrush and SpeedLabelBrush for the six band names, with the
        /// first band mapped to A and the last to F.
        /// </summary>
        public static SolidColorBrush LevelOfServiceABrush = new SolidColorBrush(VHelper.Properties.Settings.Default.LevelOfServiceAColor);
        public static SolidColorBrush LevelOfServiceBBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.LevelOfServiceBColor);
        public static SolidColorBrush LevelOfServiceCBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.LevelOfServiceCColor);
        public static SolidColorBrush LevelOfServiceDBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.LevelOfServiceDColor);
        public static SolidColorBrush LevelOfServiceEBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.LevelOfServiceEColor);
        public static SolidColorBrush LevelOfServiceFBrush = new SolidColorBrush(VHelper.Properties.Settings.Default.LevelOfServiceFColor);

        /// <summary>
        /// Starts red, but the static constructor sets its Opacity to 0. Anything stroked with
        /// HiddenPen, which holds this same brush object, is therefore drawn invisibly.
        /// </summary>
        public static Brush HiddenBrush = new SolidColorBrush(Colors.Red);
        public static Pen HiddenPen = new Pen(HiddenBrush, 1);
        /// <summary>
        /// These three pens get their dash pattern, flat caps and freeze from the Configure methods
        /// called by the static constructor. Until then they are plain solid pens.
        /// </summary>
        public static Pen RedDottedPen = new Pen(new SolidColorBrush(Colors.Red), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static Pen BlackDottedPen = new Pen(new SolidColorBrush(Colors.Black), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static Pen BlackDashedPen = new Pen(new SolidColorBrush(Colors.Black), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        /// <summary>
        /// Width comes from LaneMarkingWidth. ConfigureLaneMarkingPen later turns the line and gap
        /// lengths into a dash pattern and freezes the pen.
        /// </summary>
        public static Pen LaneMarkingPen = new Pen(new SolidColorBrush(VHelper.Properties.Settings.Default.LaneMarkingColor),
            VHelper.Properties.Settings.Default.LaneMarkingWidth);
        /// <summary>
        /// Built from the same settings as LaneMarkingPen but never given a dash style or frozen by
        /// this class. It strokes a solid line and can still be changed.
        /// </summary>
        public static Pen LaneMarkingWidePen = new Pen(new SolidColorBrush(VHelper.Properties.Settings.Default.LaneMarkingColor),
            VHelper.Properties.Settings.Default.LaneMarkingWidth);
        /// <summary>
        /// Keyed by the lane marking type key. BuildLaneMarkingPens clears and refills it for each
        /// network.
        /// </summary>
        public static Dictionary<int, System.Windows.Media.Pen> LaneMarkingPens = new Dictionary<int, System.Windows.Media.Pen>();

        /// <summary>
        /// Cached pens at BaseDrawingLineWidth. When that width equals 1, these are the same
        /// objects that the static constructor's warm-up calls return for Black, DarkBlue, Gray,
        /// OrangeRed and the other colors it pre-fills.
        /// </summary>
        public static System.Windows.Media.Pen BlackPen = GetCachedPen(System.Windows.Media.Colors.Black,
            VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen BluePen = GetCachedPen(System.Windows.Media.Colors.Blue,
            VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen DarkBluePen = GetCachedPen(System.Windows.Media.Colors.DarkBlue,
            VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen GrayPen = GetCachedPen(System.Windows.Media.Colors.Gray,
            VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen OrangeRedPen = GetCachedPen(System.Windows.Media.Colors.OrangeRed,
            VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen OrangePen = GetCachedPen(System.Windows.Media.Colors.Orange,
            VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        /// <summary>
        /// The color text comes from a resource string and is parsed by ColorConverter.
        /// ConvertFromString throws on text it cannot read, and a throw here escapes the type
        /// initializer as TypeInitializationException, leaving the whole class unusable for the
        /// rest of the process.
        /// </summary>
        public static System.Windows.Media.Pen NamedColorPen = GetCachedPen((System.Windows.Media.Color)
            System.Windows.Media.ColorConverter.ConvertFromString(ResourceStrings.GetString(752341881)), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);

        /// <summary>
        /// Thickness 0.5 is only part of the cache key. GetCachedPenBrush returns the frozen
        /// SolidColorBrush of the cached pen, so every brush lookup in this class uses 0.5 and
        /// shares one entry per color.
        /// </summary>
        public static System.Windows.Media.Brush CyanBrush = GetCachedPenBrush(CyanColor, 0.5);
        public static System.Windows.Media.Pen DarkSlatePen = GetCachedPen(DarkSlateColor, 0.5);
        public static System.Windows.Media.Pen LightGreenPen = GetCachedPen(System.Windows.Media.Colors.LightGreen, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen RedPen = GetCachedPen(System.Windows.Media.Colors.Red, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen RedThinPen = GetCachedPen(System.Windows.Media.Colors.Red, 1.0);
        public static System.Windows.Media.Pen YellowPen = GetCachedPen(System.Windows.Media.Colors.Yellow, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        /// <summary>
        /// Route and path pens here use fixed widths of 2, 3, 4 and 5, regardless of
        /// BaseDrawingLineWidth.
        /// </summary>
        public static System.Windows.Media.Pen StaticRoutePathPen = GetCachedPen(VHelper.Properties.Settings.Default.StaticRoutePathColor, 2.0);
        public static System.Windows.Media.Pen BlueGrayWidePen = GetCachedPen(BlueGrayColor, 4.0);
        public static System.Windows.Media.Pen ShortestPathPen = GetCachedPen(VHelper.Properties.Settings.Default.ShortestPathColor, 3.0);
        public static System.Windows.Media.Pen BlueGrayThickPen = GetCachedPen(BlueGrayColor, 5.0);
        /// <summary>
        /// Always at least 5 wide and 2 wider than the path pens below. A base width of 1.5 gives
        /// max(1.5, 3) + 2 = 5, and a base width of 4 gives 6.
        /// </summary>
        public static System.Windows.Media.Pen BlueGrayExtraPen = GetCachedPen(BlueGrayColor, Math.Max(VHelper.Properties.Settings.Default.BaseDrawingLineWidth, 3.0) + 2.0);
        /// <summary>
        /// Math.Max keeps these path pens at least 3 wide even when the base line width is thinner.
        /// </summary>
        public static System.Windows.Media.Pen TravelTimePathPen = GetCachedPen(VHelper.Properties.Settings.Default.TravelTimePathColor, Math.Max(VHelper.Properties.Settings.Default.BaseDrawingLineWidth, 3.0));
        public static System.Windows.Media.Pen TransitLinePathPen = GetCachedPen(VHelper.Properties.Settings.Default.TransitLinePathColor, Math.Max(VHelper.Properties.Settings.Default.BaseDrawingLineWidth, 3.0));
        public static System.Windows.Media.Pen DtaPathPen = GetCachedPen(VHelper.Properties.Settings.Default.DtaPathColor, Math.Max(VHelper.Properties.Settings.Default.BaseDrawingLineWidth, 3.0));
        public static System.Windows.Media.Pen CrimsonPen = GetCachedPen(CrimsonColor, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen ForestGreenPen = GetCachedPen(ForestGreenColor, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);

        /// <summary>
        /// Alpha 82 of 255 leaves about 32 percent opacity. The brush comes from the cached 0.5 pen
        /// of the translucent color, so the alpha is part of the cache key.
        /// </summary>
        public static readonly Brush CrimsonFadedBrush = GetCachedPenBrush(WithAlpha(CrimsonColor, 82), 0.5);
        public static readonly Pen CrimsonHairlinePen = GetCachedPen(CrimsonColor, 1.25);
        public static readonly Brush CrimsonLightBrush = GetCachedPenBrush(WithAlpha(CrimsonColor, 28), 0.5);
        /// <summary>
        /// CreateDashedPen bypasses the cache and builds a new frozen pen on each call; it is
        /// called once here.
        /// </summary>
        public static readonly Pen CrimsonLightPen = CreateDashedPen(WithAlpha(CrimsonColor, 180), 1.1);

        public static readonly Brush BlueFadedBrush = GetCachedPenBrush(WithAlpha(BlueColor, 69), 0.5);
        public static readonly Pen BlueThickPen = GetCachedPen(WithAlpha(BlueColor, 220), 1.25);

        public static readonly Brush CrimsonMidBrush = GetCachedPenBrush(WithAlpha(CrimsonColor, 77), 0.5);
        public static readonly Pen CrimsonMidPen = GetCachedPen(WithAlpha(CrimsonColor, 225), 1.25);

        public static readonly Pen BlueLightPen = CreateDashedPen(WithAlpha(BlueColor, 235), 1.1);
        public static readonly Pen BlueHeavyPen = GetCachedPen(WithAlpha(BlueColor, 235), 1.6);

        public static readonly Brush ForestGreenFadedBrush = GetCachedPenBrush(WithAlpha(ForestGreenColor, 92), 0.5);
        public static readonly Pen ForestGreenLightPen = GetCachedPen(WithAlpha(ForestGreenColor, 220), 0.8);

        public static readonly Brush CrimsonSoftBrush = GetCachedPenBrush(WithAlpha(CrimsonColor, 92), 0.5);
        public static readonly Pen CrimsonSoftPen = GetCachedPen(WithAlpha(CrimsonColor, 220), 0.8);

        public static System.Windows.Media.Pen WhitePen = GetCachedPen(System.Windows.Media.Colors.White, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static readonly Brush DarkSlateBrush = GetCachedPenBrush(DarkSlateColor, 0.5);
        /// <summary>
        /// These line pens can have their color overridden per object type through
        /// NetworkObjectColorOverrides. The resource string is the lookup key and the named palette
        /// color is the fallback. The fields are not readonly, so ReloadLinkPens can replace them.
        /// The override lookup works during type initialization because the cache fields start null
        /// and GetCachedOverrides treats a null cache as stale.
        /// </summary>
        public static System.Windows.Media.Pen MaroonPen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752141700), MaroonColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen NavyPen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752104567), NavyColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen YellowNamedPen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752141621), BrightYellowColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen WhiteNamedPen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752141741), WhiteColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen NavyBluePen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752141707), DarkNavyColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        /// <summary>
        /// VioletPen, TealPen and PinkPen take no override, and ReloadLinkPens does not rebuild
        /// them.
        /// </summary>
        public static System.Windows.Media.Pen VioletPen = GetCachedPen(VioletColor, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen TealPen = GetCachedPen(TealColor, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen OrangeLinePen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752341865), OrangeColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen RedLinePen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752341849), RedColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen GreenPen = GetCachedPen(GreenColor,  VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen MagentaPen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752341173), MagentaColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen DarkRedPen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752141613), DarkRedColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen BrownPen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752141432), BrownColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen YellowLinePen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752141777), YellowColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen GrayLinePen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752235657), GrayColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen BlackLinePen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752231526), BlackColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen PurpleLinePen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752141797), SecondaryPurpleColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen PinkPen = GetCachedPen(PinkColor, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen NamedColorAltPen = GetCachedPen((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ResourceStrings.GetString(752341125)), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);

        /// <summary>
        /// The Full pens use 191, about three quarters of 255, for their lit channels.
        /// </summary>
        public static System.Windows.Media.Pen FullRedPen = GetCachedPen(System.Windows.Media.Color.FromRgb(191, 0, 0),
            VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen FullGreenPen = GetCachedPen(System.Windows.Media.Color.FromRgb(0, 191, 0),
            VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen FullYellowPen = GetCachedPen(System.Windows.Media.Color.FromRgb(191, 191, 0),
            VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen MossPen = GetCachedPen(
            System.Windows.Media.Color.FromRgb(108, 159, 67), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen BrightOrangePen = GetCachedPen(System.Windows.Media.Color.FromRgb(255, 102, 0),
            VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen LimeGreenPen = GetCachedPen(System.Windows.Media.Color.FromRgb(50, 205, 50),
            VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen RoyalBluePen = GetCachedPen(System.Windows.Media.Color.FromRgb(64, 104, 225),
            VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen GoldPen = GetCachedPen(System.Windows.Media.Color.FromRgb(255, 215, 0),
            VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static System.Windows.Media.Pen NamedColorPen3 = GetCachedPen((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ResourceStrings.GetString(752341769)), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);

        public static Pen GhostWhitePen = GetCachedPen(System.Windows.Media.Colors.GhostWhite, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static Pen DimGrayPen = GetCachedPen(System.Windows.Media.Colors.DimGray, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static Pen SilverPen = GetCachedPen(System.Windows.Media.Colors.Silver, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        public static Pen DarkOrangePen = GetCachedPen(System.Windows.Media.Colors.DarkOrange, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);

        /// <summary>
        /// Runs once, after every field initializer above, so the pens it configures already exist.
        /// Each Configure method freezes its pen, and setting DashStyle on a frozen pen throws
        /// InvalidOperationException, so these calls can succeed only once.
        /// </summary>
        static DrawingStyles()
        {
            ConfigureLaneMarkingPen();
            ConfigureBlackDottedPen();
            ConfigureBlackDashedPen();
            ConfigureRedDottedPen();
            // This class never freezes HiddenBrush, which is what allows its opacity to be set
            // here after HiddenPen was built around it.
            HiddenBrush.Opacity = 0;

            // These are warm-up calls that only add width-1 pens to PenCache. Later banded
            // GetSpeedPen and GetDensityPen calls, and other width-1 lookups, then find those pens
            // already built. The returned pens are discarded.
            GetCachedPen(VHelper.Properties.Settings.Default.SpeedRangeColor1, 1);
            GetCachedPen(VHelper.Properties.Settings.Default.SpeedRangeColor2, 1);
            GetCachedPen(VHelper.Properties.Settings.Default.SpeedRangeColor3, 1);
            GetCachedPen(VHelper.Properties.Settings.Default.SpeedRangeColor4, 1);
            GetCachedPen(VHelper.Properties.Settings.Default.SpeedRangeColor5, 1);
            GetCachedPen(VHelper.Properties.Settings.Default.DensityRangeColor1, 1);
            GetCachedPen(VHelper.Properties.Settings.Default.DensityRangeColor2, 1);
            GetCachedPen(VHelper.Properties.Settings.Default.DensityRangeColor3, 1);
            GetCachedPen(VHelper.Properties.Settings.Default.DensityRangeColor4, 1);
            GetCachedPen(VHelper.Properties.Settings.Default.DensityRangeColor5, 1);
            GetCachedPen(System.Windows.Media.Color.FromRgb(108, 159, 67), 1);
            GetCachedPen(System.Windows.Media.Colors.Black, 1);
            GetCachedPen(System.Windows.Media.Colors.DarkBlue, 1);
            GetCachedPen(System.Windows.Media.Colors.Gray, 1);
            GetCachedPen(System.Windows.Media.Colors.Green, 1);
            GetCachedPen(System.Windows.Media.Colors.LightGray, 1);
            GetCachedPen(System.Windows.Media.Colors.OrangeRed, 1);
            GetCachedPen(System.Windows.Media.Colors.Red, 1);
            GetCachedPen(System.Windows.Media.Colors.White, 1);
            GetCachedPen(System.Windows.Media.Colors.Yellow, 1);

            // Freezing makes these brushes read-only and usable from any thread. Assigning their
            // Color afterwards throws InvalidOperationException.
            LinkLabelBrush.Freeze();
            ConnectorLabelBrush.Freeze();
            BusStopLabelBrush.Freeze();
            DcpLabelBrush.Freeze();
            DsdLabelBrush.Freeze();
            InputLabelBrush.Freeze();
            NodeLabelBrush.Freeze();
            QueueCounterLabelBrush.Freeze();
            RoutingLabelBrush.Freeze();
            RsaLabelBrush.Freeze();
            SignalHeadLabelBrush.Freeze();
        }

        /// <summary>
        /// Returns a darker, more saturated variant of the configured color via ToMutedColor. The
        /// setting is read on every call, so a change shows up on the next call.
        /// </summary>
        public static System.Windows.Media.Color VolumeBandwidthTint() => ToMutedColor(VolumeBandwidthColor);

        /// <summary>
        /// Each call goes through PenCache. The same brush object comes back while the setting is
        /// unchanged, and a new setting adds a new entry at alpha 120.
        /// </summary>
        public static System.Windows.Media.Brush VolumeBandwidthBrush() => GetCachedPenBrush(WithAlpha(VolumeBandwidthColor, 120), 0.5);
        /// <summary>
        /// The stroke uses the muted tint at alpha 230 and width 0.8, so the outline is darker and
        /// nearly opaque compared with the fill brush.
        /// </summary>
        public static System.Windows.Media.Pen VolumeBandwidthPen() => GetCachedPen(WithAlpha(VolumeBandwidthTint(), 230), 0.8);

        /// <summary>
        /// Re-resolves the override-dependent line pens after SetNetworkObjectColor or a width
        /// change, since the fields only hold pens fetched earlier. Code that copied an old pen
        /// reference keeps the old color, and the replaced pens remain in PenCache. GreenPen reads
        /// no override but is reassigned here anyway, so it still picks up a new
        /// BaseDrawingLineWidth.
        /// </summary>
        public static void ReloadLinkPens()
        {
            MaroonPen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752141700), MaroonColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            NavyPen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752104567), NavyColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            YellowNamedPen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752141621), BrightYellowColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            WhiteNamedPen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752141741), WhiteColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            NavyBluePen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752141707), DarkNavyColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            DarkRedPen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752141613), DarkRedColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            OrangeLinePen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752341865), OrangeColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            RedLinePen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752341849), RedColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            GreenPen = GetCachedPen(GreenColor, VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            MagentaPen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752341173), MagentaColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            BrownPen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752141432), BrownColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            YellowLinePen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752141777), YellowColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            GrayLinePen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752235657), GrayColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            BlackLinePen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752231526), BlackColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
            PurpleLinePen = GetCachedPen(GetNetworkObjectColor(ResourceStrings.GetString(752141797), SecondaryPurpleColor), VHelper.Properties.Settings.Default.BaseDrawingLineWidth);
        }

        public static void ConfigureLaneMarkingPen()
        {
            LaneMarkingPen.DashStyle = new DashStyle(new double[]
            {
                VHelper.Properties.Settings.Default.LaneMarkingLineLength / VHelper.Properties.Settings.Default.LaneMarkingWidth,
                VHelper.Properties.Settings.Default.LaneMarkingGapLength / VHelper.Properties.Settings.Default.LaneMarkingWidth
            }, 0);

            // Flat start and end caps stop the stroke exactly at the first and last points of the
            // path instead of extending past them.
            LaneMarkingPen.StartLineCap = PenLineCap.Flat; LaneMarkingPen.EndLineCap = PenLineCap.Flat;
            LaneMarkingPen.Freeze();
        }

        public static void ConfigureBlackDottedPen()
        {
            // The pattern is 2 on and 3 off in thickness units, with offset 3. The stroke begins 3
            // units into the 5-unit cycle, which is inside the gap, so each line opens with 2
            // units of gap before its first dot.
            BlackDottedPen.DashStyle = new DashStyle(new double[] { 2, 3 }, 3);
            BlackDottedPen.StartLineCap = PenLineCap.Flat; BlackDottedPen.EndLineCap = PenLineCap.Flat;
            BlackDottedPen.Freeze();
        }

        public static void ConfigureBlackDashedPen()
        {
            // The pattern is 8 on and 16 off with offset 2. The stroke enters the cycle 2 units
            // into the first dash, so its first visible dash is 6 units long.
            BlackDashedPen.DashStyle = new DashStyle(new double[] { 8, 16 }, 2);
            BlackDashedPen.StartLineCap = PenLineCap.Flat; BlackDashedPen.EndLineCap = PenLineCap.Flat;
            BlackDashedPen.Freeze();
        }

        /// <summary>
        /// Applies the same dot pattern and offset as ConfigureBlackDottedPen to RedDottedPen. It
        /// also freezes the pen, so it can run only once.
        /// </summary>
        public static void ConfigureRedDottedPen()
        {
            RedDottedPen.DashStyle = new DashStyle(new double[] { 2, 3 }, 3);
            RedDottedPen.StartLineCap = PenLineCap.Flat; RedDottedPen.EndLineCap = PenLineCap.Flat;
            RedDottedPen.Freeze();
        }

        /// <summary>
        /// Clears the dictionary first, then builds one frozen pen per lane marking type. The color
        /// text is a resource string prefix joined with the type's GetNote value and parsed by
        /// ColorConverter. If any combination is not a color, the exception escapes and the
        /// dictionary keeps only the types processed before it.
        /// </summary>
        public static void BuildLaneMarkingPens(VHelper.VISSIMNetwork network)
        {
            LaneMarkingPens.Clear();
            foreach (var markingType in network.LaneMarkingTypes)
            {
                var pen = new Pen(new SolidColorBrush((Color)(ColorConverter.ConvertFromString(ResourceStrings.GetString(752266898) + markingType.Value.GetNote()))), markingType.Value.GetWidth());
                // A positive depth makes the pen dashed; zero or negative depth leaves it solid.
                // Height and depth are divided by width for the same thickness-relative reason as
                // in ConfigureLaneMarkingPen, so width 0.2, height 3 and depth 5 give {15, 25}.
                if (markingType.Value.GetDepth() > 0)
                {
                    pen.DashStyle = new DashStyle(new double[] { markingType.Value.GetHeight() / markingType.Value.GetWidth(), markingType.Value.GetDepth() / markingType.Value.GetWidth() }, 0);
                }
                pen.Freeze();
                LaneMarkingPens.Add(markingType.Key, pen);
            }
        }

        /// <summary>
        /// Maps a speed to one of six band names using fixed upper bounds 10, 20, 35, 55 and 80,
        /// each inclusive. For example, 10 falls in the first band, 10.5 in the second, 80 in the
        /// fifth and 81 in the last. Negative speeds land in the first band, and NaN fails every
        /// comparison and gets the last band. These bounds are separate from the SpeedThreshold
        /// settings used by GetSpeedPen.
        /// </summary>
        public static string GetSpeedBandName(double speed)
        {
            if (speed <= 10) return ResourceStrings.GetString(752244065);
            if (speed <= 20) return ResourceStrings.GetString(752244073);
            if (speed <= 35) return ResourceStrings.GetString(752262152);
            if (speed <= 55) return ResourceStrings.GetString(752263785);
            if (speed <= 80) return ResourceStrings.GetString(752144632);
            return ResourceStrings.GetString(752326674);
        }

        /// <summary>
        /// The band name and the brush lookup use the same six resource strings in the same order,
        /// so speed 30 gives the third band and LevelOfServiceCBrush.
        /// </summary>
        public static SolidColorBrush SpeedLabelBrush(double speed) => GetLevelOfServiceBrush(GetSpeedBandName(speed));
        /// <summary>
        /// Uses ordinal, case-sensitive string equality. Any text that matches none of the six
        /// names, including null, gets the frozen system Brushes.Gray.
        /// </summary>
        public static SolidColorBrush GetLevelOfServiceBrush(string level)
        {
            if (level == ResourceStrings.GetString(752244065)) return LevelOfServiceABrush;
            if (level == ResourceStrings.GetString(752244073)) return LevelOfServiceBBrush;
            if (level == ResourceStrings.GetString(752262152)) return LevelOfServiceCBrush;
            if (level == ResourceStrings.GetString(752263785)) return LevelOfServiceDBrush;
            if (level == ResourceStrings.GetString(752144632)) return LevelOfServiceEBrush;
            if (level == ResourceStrings.GetString(752326674)) return LevelOfServiceFBrush;

            return Brushes.Gray;
        }

        /// <summary>
        /// Blends each channel linearly, alpha included, with weight 0 at start and 1 at end. From
        /// (0,0,0) to (200,100,0) over 0 to 10, value 5 gives weight 0.5 and (100,50,0), and the
        /// byte cast truncates fractions. Callers must keep value between start and end and the two
        /// apart: equal endpoints divide by zero, and the cast does not clamp a channel outside 0
        /// to 255. InterpolateSegment guards the first case for the threshold code.
        /// </summary>
        public static System.Windows.Media.Color InterpolateColor(System.Windows.Media.Color from, System.Windows.Media.Color to, double start, double end, double value)
        {
            double weight = (value - start) / (end - start);
            double remainder = 1 - weight;
            double alpha = remainder * from.A + weight * to.A;
            double red = remainder * from.R + weight * to.R;
            double green = remainder * from.G + weight * to.G;
            double blue = remainder * from.B + weight * to.B;
            return System.Windows.Media.Color.FromArgb((byte)alpha, (byte)red, (byte)green, (byte)blue);
        }

        /// <summary>
        /// Builds six stops for a smooth gradient: color1 at 0, color2 to color5 at each threshold
        /// divided by maximum and clamped to [0,1], and color6 at 1. Thresholds 20, 40, 60 and 80
        /// with maximum 100 give offsets 0, 0.2, 0.4, 0.6, 0.8 and 1, and a threshold of 150 would
        /// clamp to 1. The collection is frozen before return so it can be shared.
        /// </summary>
        public static System.Windows.Media.GradientStopCollection BuildGradientStops(double threshold1, double threshold2, double threshold3, double threshold4, double maximum, System.Windows.Media.Color color1, System.Windows.Media.Color color2,
            System.Windows.Media.Color color3, System.Windows.Media.Color color4, System.Windows.Media.Color color5, System.Windows.Media.Color color6)
        {
            System.Windows.Media.GradientStopCollection stops = new System.Windows.Media.GradientStopCollection(6)
            {
                new System.Windows.Media.GradientStop (color1, 0), new System.Windows.Media.GradientStop (color2, ClampRatio( threshold1, maximum)), new System.Windows.Media.GradientStop (color3,
                ClampRatio( threshold2, maximum)), new System.Windows.Media.GradientStop (color4, ClampRatio( threshold3, maximum)), new System.Windows.Media.GradientStop (color5, ClampRatio( threshold4, maximum)), new System.Windows.Media.GradientStop(color6,
                1.00)
            };
            stops.Freeze();
            return stops;
        }

        /// <summary>
        /// Returns the fraction of maximum limited to [0,1], and returns 0 instead of dividing when
        /// maximum is zero or less. For example, 150 of 100 gives 1, -5 of 100 gives 0, and 25 of
        /// 100 gives 0.25.
        /// </summary>
        public static double ClampRatio(double value, double maximum)
        {
            return maximum <= 0 ? 0 : Math.Max(0, Math.Min(1, value / maximum));
        }

        /// <summary>
        /// Start (0,0.5) and end (1,0.5) are relative to the filled area's bounds, so the stops run
        /// left to right across its full width, with colors blending between them.
        /// </summary>
        public static System.Windows.Media.LinearGradientBrush CreateGradientBrush(double threshold1, double threshold2, double threshold3, double threshold4, double maximum,
            Color color1, Color color2, Color color3, Color color4, Color color5, Color color6)
        {
            System.Windows.Media.LinearGradientBrush brush = new System.Windows.Media.LinearGradientBrush(BuildGradientStops(
                threshold1, threshold2, threshold3, threshold4, maximum, color1, color2, color3, color4, color5, color6), new System.Windows.Point(0, 0.5), new System.Windows.Point(1, 0.5));
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Produces six equal hard-edged bands, unlike CreateGradientBrush, which places stops at
        /// thresholds and blends between them.
        /// </summary>
        public static System.Windows.Media.LinearGradientBrush CreateSixStopBrush(System.Windows.Media.Color color1,
            System.Windows.Media.Color color2, System.Windows.Media.Color color3, System.Windows.Media.Color color4, System.Windows.Media.Color color5,
            System.Windows.Media.Color color6)
        {
            return CreateEvenStopGradientBrush(new System.Windows.Media.Color[] { color1, color2, color3, color4, color5, color6 });
        }

        // Multi-stop linear gradient with hard transitions at each quantile (no blending).
        public static System.Windows.Media.LinearGradientBrush CreateEvenStopGradientBrush(System.Windows.Media.Color[] colors)
        {
            // Null and an empty array are rejected with ArgumentException before any stop is
            // built, since the band width 1/Length needs at least one color.
            bool isNullOrEmpty = colors == null || colors.Length == 0;
            if (isNullOrEmpty) throw new System.ArgumentException(ResourceStrings.GetString(752015637), ResourceStrings.GetString(752015731));

            var stops = new System.Windows.Media.GradientStopCollection(colors.Length * 2);
            for (int index = 0; index < colors.Length; index++)
            {
                // Each band spans [index/Length, (index+1)/Length]; with four colors, index 1
                // covers 0.25 to 0.5. The next band starts at the same offset with its own color,
                // so two stops share each inner boundary.
                double start = (double)index / colors.Length;
                double end = (double)(index + 1) / colors.Length;

                // replicate color across [start, end] to avoid interpolation
                stops.Add(new System.Windows.Media.GradientStop(colors[index], start));
                stops.Add(new System.Windows.Media.GradientStop(colors[index], end));
            }
            stops.Freeze();

            // Runs horizontally across the filled bounds, as in CreateGradientBrush. Both the stop
            // collection and the brush are frozen.
            var brush = new System.Windows.Media.LinearGradientBrush(stops, new System.Windows.Point(0, 0.5), new System.Windows.Point(1, 0.5));
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Passes every argument through unchanged to CreateGradientBrush.
        /// </summary>
        public static System.Windows.Media.LinearGradientBrush CreateGradientBrushWithStops(double threshold1, double threshold2, double threshold3, double threshold4, double maximum,
            Color color1, Color color2, Color color3, Color color4, Color color5, Color color6)
        {
            return CreateGradientBrush(threshold1, threshold2, threshold3, threshold4, maximum, color1, color2, color3, color4, color5, color6);
        }

        /// <summary>
        /// Passes through to CreateSixStopBrush, which gives six even hard bands.
        /// </summary>
        public static System.Windows.Media.LinearGradientBrush CreateDefaultGradientBrush(System.Windows.Media.Color color1,
            System.Windows.Media.Color color2, System.Windows.Media.Color color3, System.Windows.Media.Color color4, System.Windows.Media.Color color5,
            System.Windows.Media.Color color6)
        {
            return CreateSixStopBrush(color1, color2, color3, color4, color5, color6);
        }

        /// <summary>
        /// Builds a piecewise color scale with anchors at 0 and at threshold1 to threshold5, which
        /// must ascend for the branches to select the right segment. A value of zero or less
        /// returns color1, a value at or above threshold5 returns color6, and anything in between
        /// blends the two anchor colors around it. With threshold1 10 and threshold2 20, value 15
        /// blends color2 and color3 half and half. NaN fails every comparison and returns color6.
        /// </summary>
        public static System.Windows.Media.Color InterpolateThresholdColor(double value, double threshold1, double threshold2, double threshold3, double threshold4,
            double threshold5, Color color1, Color color2, Color color3, Color color4, Color color5, Color color6)
        {
            System.Windows.Media.Color result;
            bool isZeroOrBelow = value <= 0;
            if (isZeroOrBelow)
            {
                result = color1;
            }
            else
            {
                bool belowFirst = value < threshold1;
                if (belowFirst)
                {
                    // The first segment runs from 0 to threshold1, so value 5 with threshold1 10
                    // is halfway from color1 to color2.
                    result = InterpolateSegment(color1, color2, 0, threshold1, value);
                }
                else
                {
                    bool belowSecond = value < threshold2;
                    if (belowSecond)
                    {
                        result = InterpolateSegment(color2, color3, threshold1, threshold2, value);
                    }
                    else
                    {
                        bool belowThird = value < threshold3;
                        if (belowThird)
                        {
                            result = InterpolateSegment(color3, color4, threshold2, threshold3, value);
                        }
                        else
                        {
                            bool belowFourth = value < threshold4;
                            if (belowFourth)
                            {
                                result = InterpolateSegment(color4, color5, threshold3, threshold4, value);
                            }
                            else
                            {
                                bool belowFifth = value < threshold5;
                                if (belowFifth)
                                {
                                    result = InterpolateSegment(color5, color6, threshold4, threshold5, value);
                                }
                                else
                                {
                                    result = color6;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the upper color when the segment has no width or is reversed, which keeps
        /// InterpolateColor from dividing by zero when two thresholds are equal. In the calls from
        /// InterpolateThresholdColor, value is at least start and below end, so the blend weight
        /// stays in [0,1).
        /// </summary>
        private static System.Windows.Media.Color InterpolateSegment(System.Windows.Media.Color from, System.Windows.Media.Color to, double start, double end, double value)
        {
            System.Windows.Media.Color result;
            if (end <= start)
                result = to;
            else
                result = InterpolateColor(from, to, start, end, value);
            return result;
        }

        /// <summary>
        /// Returns a width-1 cached pen for a speed. With useGradient, InterpolateThresholdColor
        /// blends the color along the SpeedThreshold settings, and each distinct blended color gets
        /// its own cache entry. Otherwise the speed picks one of six fixed colors by the highest
        /// threshold it reaches. With thresholds 10, 20, 30, 40 and 50, speed 35 reaches threshold3
        /// and gets SpeedRangeColor4, while speed 5 reaches none and gets SpeedRangeColor1.
        /// </summary>
        public static System.Windows.Media.Pen GetSpeedPen(double speed, bool useGradient)
        {
            System.Windows.Media.Pen pen;
            bool gradient = useGradient;
            if (gradient)
            {
                pen = GetCachedPen(InterpolateThresholdColor(speed, VHelper.Properties.Settings.Default.SpeedThreshold1, VHelper.Properties.Settings.Default.SpeedThreshold2, VHelper.Properties.Settings.Default.SpeedThreshold3, VHelper.Properties.Settings.Default.SpeedThreshold4,
                    VHelper.Properties.Settings.Default.SpeedThreshold5, VHelper.Properties.Settings.Default.SpeedRangeColor1, VHelper.Properties.Settings.Default.SpeedRangeColor2, VHelper.Properties.Settings.Default.SpeedRangeColor3, VHelper.Properties.Settings.Default.SpeedRangeColor4,
                    VHelper.Properties.Settings.Default.SpeedRangeColor5, VHelper.Properties.Settings.Default.SpeedRangeColor6), 1);
            }
            else
            {
                // The checks run from the top down, so with ascending thresholds the first true
                // test is the highest band reached. Each bound is inclusive.
                bool atFifth = speed >= VHelper.Properties.Settings.Default.SpeedThreshold5;
                if (atFifth)
                {
                    pen = GetCachedPen(VHelper.Properties.Settings.Default.SpeedRangeColor6, 1);
                }
                else
                {
                    bool atFourth = speed >= VHelper.Properties.Settings.Default.SpeedThreshold4;
                    if (atFourth)
                    {
                        pen = GetCachedPen(VHelper.Properties.Settings.Default.SpeedRangeColor5, 1);
                    }
                    else
                    {
                        bool atThird = speed >= VHelper.Properties.Settings.Default.SpeedThreshold3;
                        if (atThird)
                        {
                            pen = GetCachedPen(VHelper.Properties.Settings.Default.SpeedRangeColor4, 1);
                        }
                        else
                        {
                            bool atSecond = speed >= VHelper.Properties.Settings.Default.SpeedThreshold2;
                            if (atSecond)
                            {
                                pen = GetCachedPen(VHelper.Properties.Settings.Default.SpeedRangeColor3, 1);
                            }
                            else
                            {
                                bool atFirst = speed >= VHelper.Properties.Settings.Default.SpeedThreshold1;
                                if (atFirst)
                                {
                                    pen = GetCachedPen(VHelper.Properties.Settings.Default.SpeedRangeColor2, 1);
                                }
                                else
                                {
                                    pen = GetCachedPen(VHelper.Properties.Settings.Default.SpeedRangeColor1, 1);
                                }
                            }
                        }
                    }
                }
            }
            // This check runs after either branch, so any negative speed draws gray in both modes.
            // Zero is not negative and keeps its computed color.
            bool isNegative = speed < 0;
            if (isNegative)
            {
                pen = GetCachedPen(System.Windows.Media.Colors.Gray, 1);
            }
            return pen;
        }

        /// <summary>
        /// Chooses a text brush for a background. Two resource-string modes, compared
        /// case-insensitively, force white or DarkSlateBrush. Any other mode, including null, picks
        /// whichever of white and DarkSlateColor has the higher contrast ratio against the
        /// background, with ties going to white.
        /// </summary>
        public static System.Windows.Media.Brush GetContrastBrush(System.Windows.Media.Color background, string mode)
        {
            System.Windows.Media.Brush brush;
            bool isLight = string.Equals(mode, ResourceStrings.GetString(752015718), StringComparison.OrdinalIgnoreCase);
            if (isLight)
            {
                brush = System.Windows.Media.Brushes.White;
            }
            else
            {
                bool isDark = string.Equals(mode, ResourceStrings.GetString(752015722), StringComparison.OrdinalIgnoreCase);
                if (isDark)
                {
                    brush = DarkSlateBrush;
                }
                else
                {
                    // As a worked case, mid gray (128,128,128) has luminance about 0.216 and
                    // DarkSlateColor about 0.027. White scores 1.05 / 0.266 ≈ 3.95 against dark's
                    // 0.266 / 0.077 ≈ 3.45, so white is returned.
                    double backgroundLuminance = RelativeLuminance(background);
                    double darkLuminance = RelativeLuminance(DarkSlateColor);
                    // White's relative luminance is exactly 1.
                    double whiteContrast = ContrastRatio(backgroundLuminance, 1);
                    double darkContrast = ContrastRatio(backgroundLuminance, darkLuminance);
                    brush = whiteContrast >= darkContrast ? System.Windows.Media.Brushes.White : DarkSlateBrush;
                }
            }
            return brush;
        }

        /// <summary>
        /// Computes a WCAG-style contrast ratio from two relative luminances given in either order.
        /// The 0.05 terms keep black from dividing by zero, and results run from 1 for equal colors
        /// to 21 for black against white.
        /// </summary>
        private static double ContrastRatio(double first, double second)
        {
            double lighter = Math.Max(first, second);
            double darker = Math.Min(first, second);
            return (lighter + 0.05) / (darker + 0.05);
        }

        /// <summary>
        /// Computes the relative luminance of sRGB channels weighted 0.2126, 0.7152 and 0.0722.
        /// Alpha is ignored, so a translucent color is judged as if it were opaque.
        /// </summary>
        private static double RelativeLuminance(System.Windows.Media.Color color)
        {
            return 0.2126 * LinearizeChannel(color.R) + 0.7152 * LinearizeChannel(color.G) + 0.0722 * LinearizeChannel(color.B);
        }

        /// <summary>
        /// Undoes the sRGB transfer curve: small values are scaled linearly and the rest follow the
        /// 2.4 power curve. Channel 128 gives about 0.216.
        /// </summary>
        private static double LinearizeChannel(byte channel)
        {
            double value = channel / 255.0;
            return value <= 0.04045 ? value / 12.92 : Math.Pow((value + 0.055) / 1.055, 2.4);
        }

        /// <summary>
        /// Has the same structure as GetSpeedPen but is driven by the DensityThreshold and
        /// DensityRangeColor settings; the pen is width 1 and cached.
        /// </summary>
        public static System.Windows.Media.Pen GetDensityPen(double density, bool useGradient)
        {
            System.Windows.Media.Pen pen;
            bool gradient = useGradient;
            if (gradient)
            {
                pen = GetCachedPen(InterpolateThresholdColor(density, VHelper.Properties.Settings.Default.DensityThreshold1, VHelper.Properties.Settings.Default.DensityThreshold2, VHelper.Properties.Settings.Default.DensityThreshold3, VHelper.Properties.Settings.Default.DensityThreshold4,
                    VHelper.Properties.Settings.Default.DensityThreshold5, VHelper.Properties.Settings.Default.DensityRangeColor1, VHelper.Properties.Settings.Default.DensityRangeColor2, VHelper.Properties.Settings.Default.DensityRangeColor3, VHelper.Properties.Settings.Default.DensityRangeColor4,
                    VHelper.Properties.Settings.Default.DensityRangeColor5, VHelper.Properties.Settings.Default.DensityRangeColor6), 1);
            }
            else
            {
                bool atFifth = density >= VHelper.Properties.Settings.Default.DensityThreshold5;
                if (atFifth)
                {
                    pen = GetCachedPen(VHelper.Properties.Settings.Default.DensityRangeColor6, 1);
                }
                else
                {
                    bool atFourth = density >= VHelper.Properties.Settings.Default.DensityThreshold4;
                    if (atFourth)
                    {
                        pen = GetCachedPen(VHelper.Properties.Settings.Default.DensityRangeColor5, 1);
                    }
                    else
                    {
                        bool atThird = density >= VHelper.Properties.Settings.Default.DensityThreshold3;
                        if (atThird)
                        {
                            pen = GetCachedPen(VHelper.Properties.Settings.Default.DensityRangeColor4, 1);
                        }
                        else
                        {
                            bool atSecond = density >= VHelper.Properties.Settings.Default.DensityThreshold2;
                            if (atSecond)
                            {
                                pen = GetCachedPen(VHelper.Properties.Settings.Default.DensityRangeColor3, 1);
                            }
                            else
                            {
                                bool atFirst = density >= VHelper.Properties.Settings.Default.DensityThreshold1;
                                if (atFirst)
                                {
                                    pen = GetCachedPen(VHelper.Properties.Settings.Default.DensityRangeColor2, 1);
                                }
                                else
                                {
                                    pen = GetCachedPen(VHelper.Properties.Settings.Default.DensityRangeColor1, 1);
                                }
                            }
                        }
                    }
                }
            }
            // Only an exact zero is forced to gray, in either mode. Negative densities keep the
            // color their branch computed, and a tiny positive value such as 0.0001 is not gray.
            bool isZero = density == 0;
            if (isZero)
            {
                pen = GetCachedPen(System.Windows.Media.Colors.Gray, 1);
            }
            return pen;
        }

        /// <summary>
        /// Looks up the type, ignoring case, in the overrides parsed from
        /// NetworkObjectColorOverrides, and falls back to defaultColor when the type has no valid
        /// entry. The text is re-parsed only when it differs from the last parsed text, so repeated
        /// calls cost a string comparison and a dictionary lookup.
        /// </summary>
        public static System.Windows.Media.Color GetNetworkObjectColor(string objectType, System.Windows.Media.Color defaultColor)
        {
            var overrides = GetCachedOverrides(VHelper.Properties.Settings.Default.NetworkObjectColorOverrides, ref objectColorOverridesText, ref objectColorOverrides);
            var color = overrides.TryGetValue(objectType, out var found) ? found : defaultColor;
            return color;
        }

        /// <summary>
        /// Parses the supplied text afresh on every call and leaves the cached overrides untouched.
        /// </summary>
        internal static System.Windows.Media.Color GetColorOverride(string overrides, string objectType, System.Windows.Media.Color defaultColor)
        {
            var color = ParseColorOverrides(overrides).TryGetValue(objectType, out var found) ? found : defaultColor;
            return color;
        }
        /// <summary>
        /// Adds or replaces the type's entry in the setting text, then sets the cached text to null
        /// so the next GetNetworkObjectColor re-parses. Pens already built from the old color stay
        /// as they are until ReloadLinkPens runs, and the setting is not saved here.
        /// </summary>
        public static void SetNetworkObjectColor(string objectType, System.Windows.Media.Color color)
        {
            VHelper.Properties.Settings.Default.NetworkObjectColorOverrides = SetOverrideEntry(VHelper.Properties.Settings.Default.NetworkObjectColorOverrides, objectType, color);
            objectColorOverridesText = null;
        }

        /// <summary>
        /// Label counterpart of GetNetworkObjectColor, reading NetworkObjectLabelColorOverrides
        /// through its own cache fields.
        /// </summary>
        public static System.Windows.Media.Color GetLabelColor(string objectType, System.Windows.Media.Color defaultColor)
        {
            var overrides = GetCachedOverrides(VHelper.Properties.Settings.Default.NetworkObjectLabelColorOverrides, ref labelColorOverridesText, ref labelColorOverrides);
            var color = overrides.TryGetValue(objectType, out var found) ? found : defaultColor;
            return color;
        }

        /// <summary>
        /// Performs an uncached parse of the given text, like GetColorOverride.
        /// </summary>
        internal static System.Windows.Media.Color GetLabelColorOverride(string overrides, string objectType, System.Windows.Media.Color defaultColor)
        {
            var color = ParseColorOverrides(overrides).TryGetValue(objectType, out var found) ? found : defaultColor;
            return color;
        }
        /// <summary>
        /// Writes the label override into NetworkObjectLabelColorOverrides and invalidates the
        /// label cache. The setting is not saved here.
        /// </summary>
        public static void SetLabelColor(string objectType, System.Windows.Media.Color color)
        {
            VHelper.Properties.Settings.Default.NetworkObjectLabelColorOverrides = SetOverrideEntry(VHelper.Properties.Settings.Default.NetworkObjectLabelColorOverrides, objectType, color);
            labelColorOverridesText = null;
        }

        /// <summary>
        /// Tests membership, ignoring case, against the cached set parsed from
        /// CustomNetworkObjectLabelColorTypes.
        /// </summary>
        public static bool IsCustomLabelType(string objectType)
        {
            return GetCustomLabelTypes().Contains(objectType);
        }

        /// <summary>
        /// Parses the supplied text on every call instead of using the cached set.
        /// </summary>
        internal static bool HasLabelType(string labelTypes, string objectType)
        {
            return ParseLabelTypes(labelTypes).Contains(objectType);
        }

        /// <summary>
        /// Rebuilds the custom type list. Adding an existing type or removing an absent one changes
        /// nothing, since the set ignores duplicates and case. The remaining types are sorted and
        /// joined with a separator from a resource string. ParseLabelTypes splits only on ';', so
        /// that separator must contain ';' for the text to read back as separate types. Setting the
        /// cached text to null forces the next lookup to re-parse.
        /// </summary>
        public static void SetCustomLabelType(string objectType, bool isCustom)
        {
            var types = ParseLabelTypes(VHelper.Properties.Settings.Default.CustomNetworkObjectLabelColorTypes);
            var add = isCustom;
            if (add)
            {
                types.Add(objectType);
            }
            else
            {
                types.Remove(objectType);
            }
            VHelper.Properties.Settings.Default.CustomNetworkObjectLabelColorTypes = string.Join(ResourceStrings.GetString(752222873), types.OrderBy(type => type));
            customLabelTypesText = null;
        }

        /// <summary>
        /// Custom label types use their stored label color, or defaultLabelColor if none is stored.
        /// All other types get dark gray or white from GetContrastingTextColor. The cast holds
        /// because every pen this class adds to PenCache is built with a SolidColorBrush.
        /// </summary>
        public static System.Windows.Media.SolidColorBrush GetObjectLabelBrush(string objectType, System.Windows.Media.Color background, System.Windows.Media.Color defaultLabelColor)
        {
            var color = IsCustomLabelType(objectType) ? GetLabelColor(objectType, defaultLabelColor) : GetContrastingTextColor(background);
            return (System.Windows.Media.SolidColorBrush)GetCachedPenBrush(color, 0.5);
        }

        /// <summary>
        /// Picks whichever text color has the higher contrast against the background, measured
        /// against pure black (luminance 0) and white (luminance 1), with ties going to the dark
        /// color. The two ratios meet near luminance 0.179, so darker backgrounds get white. Mid
        /// gray (128,128,128), with luminance about 0.216, gets the dark color here, while
        /// GetContrastBrush picks white for it because it compares against DarkSlateColor. The dark
        /// result is (32,32,32), not pure black.
        /// </summary>
        public static System.Windows.Media.Color GetContrastingTextColor(System.Windows.Media.Color background)
        {
            double luminance = 0.2126 * ToLinearChannel(background.R) + 0.7152 * ToLinearChannel(background.G) + 0.0722 * ToLinearChannel(background.B);
            double blackContrast = (luminance + 0.05) / 0.05;
            double whiteContrast = 1.05 / (luminance + 0.05);
            return whiteContrast > blackContrast ? System.Windows.Media.Colors.White : System.Windows.Media.Color.FromRgb(32, 32, 32);
        }
        /// <summary>
        /// Uses cutoff 0.03928 where LinearizeChannel uses 0.04045. No byte falls between them:
        /// 10/255 ≈ 0.0392 is below both and 11/255 ≈ 0.0431 is above both, so the two functions
        /// give identical results for every channel value.
        /// </summary>
        private static double ToLinearChannel(byte channel)
        {
            double value = channel / 255.0;
            return value <= 0.03928 ? value / 12.92 : Math.Pow((value + 0.055) / 1.055, 2.4);
        }

        /// <summary>
        /// Shared lazy parser for both override caches; the ref parameters let each caller's own
        /// static fields be read and replaced. Null setting text is treated as empty, and the cache
        /// is rebuilt when it is missing or its source text no longer matches by value. The
        /// returned dictionary is the cache itself, so callers must not modify it.
        /// </summary>
        private static Dictionary<string, System.Windows.Media.Color> GetCachedOverrides(string source, ref string cachedSource, ref Dictionary<string, System.Windows.Media.Color> cache)
        {
            string text = source ?? string.Empty;
            bool stale = cache == null || cachedSource != text;
            if (stale)
            {
                cache = ParseColorOverrides(text);
                cachedSource = text;
            }
            return cache;
        }

        /// <summary>
        /// Applies the same lazy rule as GetCachedOverrides to the custom label type set.
        /// </summary>
        private static HashSet<string> GetCustomLabelTypes()
        {
            string text = VHelper.Properties.Settings.Default.CustomNetworkObjectLabelColorTypes ?? string.Empty;
            bool stale = customLabelTypes == null || customLabelTypesText != text;
            if (stale)
            {
                customLabelTypes = ParseLabelTypes(text);
                customLabelTypesText = text;
            }
            return customLabelTypes;
        }

        /// <summary>
        /// Parses the overrides, sets the key, then re-serializes them sorted by key as key=color
        /// pairs joined with a resource-string separator. Color.ToString gives #AARRGGBB text that
        /// ColorConverter reads back. Because parsing drops unreadable entries, malformed entries
        /// vanish from the rewritten text. The dictionary ignores case, so setting an existing key
        /// in another case replaces its color but keeps the spelling already stored.
        /// </summary>
        private static string SetOverrideEntry(string overrides, string key, System.Windows.Media.Color color)
        {
            Dictionary<string, System.Windows.Media.Color> entries = ParseColorOverrides(overrides);
            entries[key] = color;
            return string.Join(ResourceStrings.GetString(752222873), entries.OrderBy(entry => entry.Key).Select(entry => entry.Key + "=" + entry.Value));
        }

        /// <summary>
        /// Reads text such as Link=Red;Node=#FF00FF00. Empty segments are skipped, as is any
        /// segment whose first '=' is at its start or end, such as '=Red', 'Link=' or a bare
        /// 'Link'. Key and value are trimmed, keys compare without case, and a later entry for the
        /// same key replaces an earlier one.
        /// </summary>
        private static Dictionary<string, System.Windows.Media.Color> ParseColorOverrides(string overrides)
        {
            Dictionary<string, System.Windows.Media.Color> result = new Dictionary<string, System.Windows.Media.Color>(StringComparer.OrdinalIgnoreCase);
            foreach (string entry in (overrides ?? string.Empty).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int separator = entry.IndexOf('=');
                if (separator <= 0 || separator >= entry.Length - 1)
                {
                    continue;
                }
                string key = entry.Substring(0, separator).Trim();
                string value = entry.Substring(separator + 1).Trim();
                // Values that ColorConverter cannot read are dropped through the two caught
                // exception types, so one bad entry does not discard the others.
                try
                {
                    result[key] = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(value);
                }
                catch (FormatException)
                {
                }
                catch (NotSupportedException)
                {
                }
            }
            return result;
        }

        /// <summary>
        /// Splits on ';', drops empty segments, trims each name and builds a case-insensitive set,
        /// so ' Link ;link' yields one member.
        /// </summary>
        private static HashSet<string> ParseLabelTypes(string labelTypes)
        {
            return new HashSet<string>((labelTypes ?? string.Empty).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(type => type.Trim()), StringComparer.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Shares PenCache and its key with GetCachedPen and returns the cached pen's frozen brush.
        /// GetCachedPenBrush(c, 0.5) and GetCachedPen(c, 0.5) therefore return a pen and its brush
        /// from one entry.
        /// </summary>
        public static System.Windows.Media.Brush GetCachedPenBrush(System.Windows.Media.Color color, double thickness)
        {
            System.Tuple<System.Windows.Media.Color, double> key = System.Tuple.Create(color, thickness);
            bool cached = PenCache.ContainsKey(key);
            System.Windows.Media.Brush brush;
            if (cached)
            {
                brush = PenCache[key].Brush;
            }
            else
            {
                System.Windows.Media.Pen pen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(color), thickness);
                pen.Freeze();
                PenCache.Add(key, pen);
                brush = pen.Brush;
            }
            return brush;
        }
        /// <summary>
        /// Maps a signed deviation to a color. NaN or a magnitude under 1 gives a neutral gray.
        /// Magnitudes from 1 to under 3, 3 to under 5, 5 to under 7, and 7 or more pick index 0 to
        /// 3. Positive deviations index the first array and negative ones the second, so -4 picks
        /// the second entry of the second array and 7.5 the last entry of the first. Infinite
        /// values fall in index 3.
        /// </summary>
        public static System.Windows.Media.Color GetDeviationColor(double deviation)
        {
            double magnitude = Math.Abs(deviation);
            bool isNeutral = double.IsNaN(deviation) || magnitude < 1.0;
            if (isNeutral)
            {
                return Color.FromRgb(196, 200, 204);
            }

            int band = magnitude < 3.0 ? 0 : magnitude < 5.0 ? 1 : magnitude < 7.0 ? 2 : 3;
            return deviation > 0.0
                ? new[]
                {
                    Color.FromRgb(246, 194, 122),
                    Color.FromRgb(238, 138,  58),
                    Color.FromRgb(217,  80,  44),
                    Color.FromRgb(158,  27,  50),
                }[band]
                : new[]
                {
                    Color.FromRgb(187, 211, 236),
                    Color.FromRgb(127, 169, 217),
                    Color.FromRgb(63, 120, 191),
                    Color.FromRgb(29, 78, 143),
                }[band];
        }
        /// <summary>
        /// Returns the shared pen for a color and width, creating a solid, frozen one on first
        /// request. Freezing lets the same pen be used from any thread and by many drawings, and it
        /// means callers cannot change its dash style or caps. A styled pen needs its own Pen
        /// instance.
        /// </summary>
        public static System.Windows.Media.Pen GetCachedPen(System.Windows.Media.Color color, double thickness)
        {
            System.Tuple<System.Windows.Media.Color, double> key = System.Tuple.Create(color, thickness);
            bool cached = PenCache.ContainsKey(key);
            System.Windows.Media.Pen result;
            if (cached)
            {
                result = PenCache[key];
            }
            else
            {
                System.Windows.Media.Pen pen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(color), thickness);
                pen.Freeze();
                PenCache.Add(key, pen);
                result = pen;
            }
            return result;
        }

        /// <summary>
        /// Builds an uncached dashed pen with both brush and pen frozen. The {4, 3} pattern is in
        /// thickness units, so at thickness 1.1 the dashes are 4.4 long with 3.3 gaps.
        /// </summary>
        private static System.Windows.Media.Pen CreateDashedPen(System.Windows.Media.Color color, double thickness)
        {
            System.Windows.Media.SolidColorBrush brush = new System.Windows.Media.SolidColorBrush(color);
            brush.Freeze();
            System.Windows.Media.Pen pen;
            System.Windows.Media.Pen dashed = new System.Windows.Media.Pen(brush, thickness)
            {
                DashStyle = new System.Windows.Media.DashStyle(new double[] { 4, 3 }, 0)
            };
            pen = dashed;
            pen.Freeze();
            return pen;
        }

        /// <summary>
        /// Keeps RGB and replaces alpha; for example, 220 of 255 is about 86 percent opacity.
        /// </summary>
        private static System.Windows.Media.Color WithAlpha(System.Windows.Media.Color color, byte alpha)
        {
            return System.Windows.Media.Color.FromArgb(alpha, color.R, color.G, color.B);
        }
        /// <summary>
        /// Converts to HSV, keeps the hue, raises saturation by 0.15 up to 1 and scales value by
        /// 0.77, giving a darker, stronger color that is always opaque. For example, (200,100,50)
        /// has max 0.784, delta 0.588 and hue 20. Saturation becomes 0.75 + 0.15 = 0.9 and value
        /// 0.604, which FromHsv turns into (154,62,15). A gray has no hue and only darkens, so
        /// (200,200,200) becomes (154,154,154).
        /// </summary>
        public static System.Windows.Media.Color ToMutedColor(System.Windows.Media.Color color)
        {
            double max, hue;
            double red = color.R / 255.0;
            double green = color.G / 255.0;
            double delta;
            double blue = color.B / 255.0;
            max = Math.Max(red, Math.Max(green, blue));
            byte gray;
            System.Windows.Media.Color result;
            double min = Math.Min(red, Math.Min(green, blue));
            delta = max - min;
            double saturation,value;
            bool isGray = delta == 0;
            if (isGray)
            {
                gray = System.Convert.ToByte(max * 0.77 * 255);
                result = System.Windows.Media.Color.FromRgb(gray, gray, gray);
            }
            else
            {
                bool redIsMax = max == red;
                bool greenIsMax;
                if (redIsMax)
                {
                    // The C# % operator keeps the sign of the dividend, so this hue comes out
                    // negative when blue exceeds green, and the step below adds 360. For example,
                    // (255,0,128) gives about -30 and ends as about 330.
                    hue = 60 * ((green - blue) / delta % 6);
                }
                else
                {
                    greenIsMax = max == green;
                    if (greenIsMax)
                    {
                        hue = 60 * ((blue - red) / delta + 2);
                    }
                    else
                    {
                        hue = 60 * ((red - green) / delta + 4);
                    }
                }
                bool isNegative = hue < 0;
                if (isNegative)
                {
                    hue += 360;
                }

                // Saturation is measured before the 0.15 boost. max is above zero here because
                // delta is nonzero.
                saturation = Math.Min(1, (delta / max) + 0.15);
                value = max * 0.77;
                result = FromHsv(hue, saturation, value);
            }
            return result;
        }

        /// <summary>
        /// Performs the six-sector HSV to RGB conversion, with hue in degrees and saturation and
        /// value expected in [0,1]. Convert.ToByte rounds to the nearest byte and throws
        /// OverflowException once a scaled channel reaches 255.5, which a value of about 1.002 or
        /// more causes. Hue 360 behaves like 0.
        /// </summary>
        public static System.Windows.Media.Color FromHsv(double hue, double saturation, double value)
        {
            byte top, bottom;
            System.Windows.Media.Color result;
            // Gives the whole sextant of the hue, wrapped to 0 through 5, while fraction below is
            // the position within it. For example, hue 20 gives sector 0 and fraction 1/3.
            int sector = System.Convert.ToInt32(Math.Floor(hue / 60)) % 6;
            byte falling, rising;
            double fraction = (hue / 60) - Math.Floor(hue / 60);
            // Scales value once to the 0-255 range. top is the strongest channel and bottom the
            // weakest, while falling and rising are the channels moving between them across the
            // sector.
            value *= 255;
            top = System.Convert.ToByte(value);
            bottom = System.Convert.ToByte(value * (1 - saturation));
            falling = System.Convert.ToByte(value * (1 - (fraction * saturation)));
            rising = System.Convert.ToByte(value * (1 - ((1 - fraction) * saturation)));
            bool isSector0 = sector == 0;
            if (isSector0)
            {
                result = System.Windows.Media.Color.FromArgb(255, top, rising, bottom);
            }
            else
            {
                bool isSector1 = sector == 1;
                if (isSector1)
                {
                    result = System.Windows.Media.Color.FromArgb(255, falling, top, bottom);
                }
                else
                {
                    bool isSector2 = sector == 2;
                    if (isSector2)
                    {
                        result = System.Windows.Media.Color.FromArgb(255, bottom, top, rising);
                    }
                    else
                    {
                        bool isSector3 = sector == 3;
                        if (isSector3)
                        {
                            result = System.Windows.Media.Color.FromArgb(255, bottom, falling, top);
                        }
                        else
                        {
                            bool isSector4 = sector == 4;
                            if (isSector4)
                            {
                                result = System.Windows.Media.Color.FromArgb(255, rising, bottom, top);
                            }
                            else
                            {
                                // Sector 5 (300 to 360 degrees) is the remaining case: red stays
                                // at top while blue falls from top toward bottom as the fraction
                                // grows.
                                result = System.Windows.Media.Color.FromArgb(255, top, bottom, falling);
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}
