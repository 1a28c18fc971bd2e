/*
 * The map's shared pens and brushes that the corridor editor's main window renews when the display
 * settings change (MainWindow2.ApplyMapPens, ApplyLevelOfServiceBrushes). Each starts as the window
 * makes it there: the same colour and width, from the same settings, frozen so that it can be used
 * from any thread. A pen the window replaces when its width or colour no longer matches the
 * settings is replaced the same way here.
 * The five highlight colours and the path outline colour are named by nothing else in the program;
 * the values below are chosen here (distinct, plainly visible colours).
 */
using System;
using System.Windows.Media;
using VHelper.Properties;

namespace CorridorEditor
{
    internal static partial class BrushFactory
    {
        internal static Color FirstHighlightColor = Colors.Magenta;
        internal static Color SecondHighlightColor = Colors.Cyan;
        internal static Color ThirdHighlightColor = Colors.DeepPink;
        internal static Color FourthHighlightColor = Colors.DodgerBlue;
        internal static Color FifthHighlightColor = Colors.Chartreuse;
        internal static Color PathOutlineColor = Colors.White;

        internal static Pen LaneMarkingPen = CreateLaneMarkingPen();
        internal static Pen LaneMarkingAreaPen = CreatePen(Settings.Default.LaneMarkingColor, Settings.Default.LaneMarkingWidth);
        internal static Pen SignalPen = CreatePen(Colors.Red, Settings.Default.BaseDrawingLineWidth);
        internal static Pen BlackOutlinePen = CreatePen(Colors.Black, Settings.Default.BaseDrawingLineWidth);
        internal static Pen BlackPen = CreatePen(Colors.Black, Settings.Default.BaseDrawingLineWidth);
        internal static Pen BluePen = CreatePen(Colors.Blue, Settings.Default.BaseDrawingLineWidth);
        internal static Pen DarkBluePen = CreatePen(Colors.DarkBlue, Settings.Default.BaseDrawingLineWidth);
        internal static Pen DarkOrangePen = CreatePen(Colors.DarkOrange, Settings.Default.BaseDrawingLineWidth);
        internal static Pen DimGrayPen = CreatePen(Colors.DimGray, Settings.Default.BaseDrawingLineWidth);
        internal static Pen GreenPen = CreatePen(Color.FromRgb(108, 159, 67), Settings.Default.BaseDrawingLineWidth);
        internal static Pen BrightOrangePen = CreatePen(Color.FromRgb(255, 102, 0), Settings.Default.BaseDrawingLineWidth);
        internal static Pen LimeGreenPen = CreatePen(Color.FromRgb(50, 205, 50), Settings.Default.BaseDrawingLineWidth);
        internal static Pen RoyalBluePen = CreatePen(Color.FromRgb(64, 104, 225), Settings.Default.BaseDrawingLineWidth);
        internal static Pen GoldPen = CreatePen(Color.FromRgb(255, 215, 0), Settings.Default.BaseDrawingLineWidth);
        internal static Pen GhostWhitePen = CreatePen(Colors.GhostWhite, Settings.Default.BaseDrawingLineWidth);
        internal static Pen GrayPen = CreatePen(Colors.Gray, Settings.Default.BaseDrawingLineWidth);
        internal static Pen SlateBluePen = CreatePen((Color)ColorConverter.ConvertFromString("#FF658A9A"), Settings.Default.BaseDrawingLineWidth);
        internal static Pen OrangeRedPen = CreatePen(Colors.OrangeRed, Settings.Default.BaseDrawingLineWidth);
        internal static Pen OrangePen = CreatePen(Colors.Orange, Settings.Default.BaseDrawingLineWidth);
        internal static Pen TanPen = CreatePen((Color)ColorConverter.ConvertFromString("#FFB18D74"), Settings.Default.BaseDrawingLineWidth);
        internal static Pen LightGreenPen = CreatePen(Colors.LightGreen, Settings.Default.BaseDrawingLineWidth);
        internal static Pen RedPen = CreatePen(Colors.Red, Settings.Default.BaseDrawingLineWidth);
        internal static Pen YellowPen = CreatePen(Colors.Yellow, Settings.Default.BaseDrawingLineWidth);
        internal static Pen StaticRoutePathPen = CreatePen(Settings.Default.StaticRoutePathColor, 2);
        internal static Pen ShortestPathPen = CreatePen(Settings.Default.ShortestPathColor, 3);
        internal static Pen PathOutlinePen = CreatePen(PathOutlineColor, PathWidth() + 2);
        internal static Pen TravelTimePathPen = CreatePen(Settings.Default.TravelTimePathColor, PathWidth());
        internal static Pen TransitLinePathPen = CreatePen(Settings.Default.TransitLinePathColor, PathWidth());
        internal static Pen DtaPathPen = CreatePen(Settings.Default.DtaPathColor, PathWidth());
        internal static Pen SilverPen = CreatePen(Colors.Silver, Settings.Default.BaseDrawingLineWidth);
        internal static Pen WhitePen = CreatePen(Colors.White, Settings.Default.BaseDrawingLineWidth);
        internal static Pen FirstHighlightPen = CreatePen(FirstHighlightColor, Settings.Default.BaseDrawingLineWidth);
        internal static Pen SecondHighlightPen = CreatePen(SecondHighlightColor, Settings.Default.BaseDrawingLineWidth);
        internal static Pen ThirdHighlightPen = CreatePen(ThirdHighlightColor, Settings.Default.BaseDrawingLineWidth);
        internal static Pen FourthHighlightPen = CreatePen(FourthHighlightColor, Settings.Default.BaseDrawingLineWidth);
        internal static Pen FifthHighlightPen = CreatePen(FifthHighlightColor, Settings.Default.BaseDrawingLineWidth);
        internal static Pen TangerinePen = CreatePen((Color)ColorConverter.ConvertFromString("#FFE67221"), Settings.Default.BaseDrawingLineWidth);
        internal static Pen PaleGreenPen = CreatePen((Color)ColorConverter.ConvertFromString("#FFB7D3BC"), Settings.Default.BaseDrawingLineWidth);
        internal static Pen RosyBrownPen = CreatePen((Color)ColorConverter.ConvertFromString("#FFB18D89"), Settings.Default.BaseDrawingLineWidth);
        internal static Pen DarkRedPen = CreatePen(Color.FromRgb(191, 0, 0), Settings.Default.BaseDrawingLineWidth);
        internal static Pen DarkGreenPen = CreatePen(Color.FromRgb(0, 191, 0), Settings.Default.BaseDrawingLineWidth);
        internal static Pen OlivePen = CreatePen(Color.FromRgb(191, 191, 0), Settings.Default.BaseDrawingLineWidth);

        internal static SolidColorBrush LosABrush = CreateBrush(Settings.Default.LevelOfServiceAColor);
        internal static SolidColorBrush LosBBrush = CreateBrush(Settings.Default.LevelOfServiceBColor);
        internal static SolidColorBrush LosCBrush = CreateBrush(Settings.Default.LevelOfServiceCColor);
        internal static SolidColorBrush LosDBrush = CreateBrush(Settings.Default.LevelOfServiceDColor);
        internal static SolidColorBrush LosEBrush = CreateBrush(Settings.Default.LevelOfServiceEColor);
        internal static SolidColorBrush LosFBrush = CreateBrush(Settings.Default.LevelOfServiceFColor);
        internal static SolidColorBrush LinkLabelBrush = CreateBrush(Settings.Default.LinkLabelColor);
        internal static SolidColorBrush ConnectorLabelBrush = CreateBrush(Settings.Default.ConnectorLabelColor);
        internal static SolidColorBrush BusStopLabelBrush = CreateBrush(Settings.Default.BusStopLabelColor);
        internal static SolidColorBrush DcpLabelBrush = CreateBrush(Settings.Default.DCPLabelColor);
        internal static SolidColorBrush DetectorLabelBrush = CreateBrush(Settings.Default.DetectorLabelColor);
        internal static SolidColorBrush ParkingLotLabelBrush = CreateBrush(Settings.Default.ParkingLotLabelColor);
        internal static SolidColorBrush DsdLabelBrush = CreateBrush(Settings.Default.DSDLabelColor);
        internal static SolidColorBrush InputLabelBrush = CreateBrush(Settings.Default.InputLabelColor);
        internal static SolidColorBrush NodeLabelBrush = CreateBrush(Settings.Default.NodeLabelColor);
        internal static SolidColorBrush QueueCounterLabelBrush = CreateBrush(Settings.Default.QueueCounterLabelColor);
        internal static SolidColorBrush RoutingLabelBrush = CreateBrush(Settings.Default.RoutingLabelColor);
        internal static SolidColorBrush RsaLabelBrush = CreateBrush(Settings.Default.RSALabelColor);
        internal static SolidColorBrush SignalHeadLabelBrush = CreateBrush(Settings.Default.SignalHeadLabelColor);
        internal static SolidColorBrush TravelTimeLabelBrush = CreateBrush(Settings.Default.TTLabelColor);

        // A solid pen of the colour and width, frozen.
        internal static Pen CreatePen(Color color, double thickness)
        {
            Pen pen = new Pen(new SolidColorBrush(color), thickness);
            pen.Freeze();
            return pen;
        }

        // The lane marking pen's dashes are the marking's line and gap lengths in units of its width
        // (a pen's dashes scale with its thickness), as ApplyMapPens compares them.
        internal static void UpdateLaneMarkingPens()
        {
            if (LaneMarkingPen.IsFrozen)
            {
                LaneMarkingPen = LaneMarkingPen.Clone();
            }
            LaneMarkingPen.DashStyle = new DashStyle(new double[]
            {
                Settings.Default.LaneMarkingLineLength / Settings.Default.LaneMarkingWidth,
                Settings.Default.LaneMarkingGapLength / Settings.Default.LaneMarkingWidth
            }, 0);
            LaneMarkingPen.Freeze();
        }

        private static Pen CreateLaneMarkingPen()
        {
            LaneMarkingPen = new Pen(new SolidColorBrush(Settings.Default.LaneMarkingColor), Settings.Default.LaneMarkingWidth);
            UpdateLaneMarkingPens();
            return LaneMarkingPen;
        }

        // Paths are drawn at least 3 wide (ApplyMapPens).
        private static double PathWidth()
        {
            return Math.Max(Settings.Default.BaseDrawingLineWidth, 3);
        }

        private static SolidColorBrush CreateBrush(Color color)
        {
            SolidColorBrush brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}
