/*
 * Builds WPF drawings of turn-movement arrows and their text labels for one node diagram, and
 * measures how much room they take. Turns are copied into ApproachGeometry values, and every
 * drawing path meets in DrawApproachCore, which draws the arrow shaft, an optional U-turn arc, the
 * head and a rotated label. The approach and row vectors are Y-flipped and, when NodeOrthogonalize
 * is set, taken from the alternative vector pair. Label text depends on NodeDiagramLabel, and
 * ResolveLabelText chooses that kind from the settings. BuildScenarioMap sorts turns into one
 * group per direction name.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

public static class DiagramDrawing
{
    /// <summary>
    /// Eight direction names. ParseDirection maps the first four to the axis unit vectors and the
    /// last four to normalized diagonals, and BuildScenarioMap makes one group for each, in this
    /// order.
    /// </summary>
    public static readonly string[] DirectionNames = new[] { RuntimeGuard.Lookup(1924536657), RuntimeGuard.Lookup(1924536643), RuntimeGuard.Lookup(1924536650), RuntimeGuard.Lookup(1924536664), RuntimeGuard.Lookup(1924558720), RuntimeGuard.Lookup(1924558730), RuntimeGuard.Lookup(1924558844), RuntimeGuard.Lookup(1924601955) };
    public static string GetCurrentLabel()
    {
        // Reads the three persisted settings each time it is called, so a change to them takes
        // effect on the next call.
        return ResolveLabelText(VHelper.Properties.Settings.Default.MapTurnSource, VHelper.Properties.Settings.Default.MapTurnEvaluationMetric, VHelper.Properties.Settings.Default.NodeDiagramLabel);
    }

    /// <summary>
    /// Picks the label kind: one source value always gives a fixed label, another uses the metric
    /// when it is one of the three recognized kinds, and any other source returns the fallback
    /// unchanged.
    /// </summary>
    internal static string ResolveLabelText(string source, string metric, string fallback)
    {
        bool sign;
        string value;
        sign = source == RuntimeGuard.Lookup(1924572620);
        if (sign)
        {
            value = RuntimeGuard.Lookup(1924535807);
        }
        else
        {
            bool sign1;
            sign1 = source == RuntimeGuard.Lookup(1924300238);
            if (sign1)
            {
                // An unrecognized metric falls back to the kind that GetTurnLabel renders as the
                // plain volume count.
                value = metric == RuntimeGuard.Lookup(1924523489) || metric == RuntimeGuard.Lookup(1924523477) || metric == RuntimeGuard.Lookup(1924523470) ? metric : RuntimeGuard.Lookup(1924535688);
            }
            else
            {
                value = fallback;
            }
        }
        return value;
    }

    /// <summary>
    /// Draws either one aggregated label for the whole approach or one arrow per turn, stepping the
    /// origin sideways between rows. The color argument is used only as the spacing multiplier
    /// passed to GetRowOffset.
    /// </summary>
    public static void DrawLabelSeries(DrawingVisual visual, Point origin, System.Collections.Generic.IEnumerable<QueueCounterRecord> turns, double color, int rowCount, Pen pen, double laneWidth, Typeface typeface, NodeDisplaySettings mapConfig)
    {
        // A null sequence is treated like an empty one, and an empty list draws nothing.
        var turnList = turns != null ? turns.ToList() : new System.Collections.Generic.List<QueueCounterRecord>();
        bool sign;
        sign = turnList.Count == 0;
        if (sign)
        {
        }
        else
        {
            QueueCounterRecord firstTurn;
            firstTurn = turnList[0];
            bool sign1;
            // Aggregation applies only to the label kind that GetTurnLabel reads from Delay, and
            // only when results are shown by approach. The first turn supplies the axis and the
            // direction label.
            sign1 = mapConfig.NodeDiagramLabel == RuntimeGuard.Lookup(1924523489) && mapConfig.ShowNodeResultsByApproach;
            if (sign1)
            {
                System.Windows.Vector incomingAxis;
                incomingAxis = firstTurn.GetFromOffset();
                bool sign2;
                sign2 = mapConfig.NodeOrthogonalize;
                if (sign2)
                {
                    incomingAxis = firstTurn.GetFromVector();
                }
                // GetOffset acts as the weight. For turns with GetOffset 100 and 300 and Delay 10
                // and 30, the result is (1000 + 9000) / 400 = 25.
                double totalVolume;
                totalVolume = turnList.Sum(t => t.GetOffset());
                double volumeWeightedColor;
                volumeWeightedColor = 0;
                bool sign3;
                // A total of zero leaves the value at 0 and avoids a division by zero.
                sign3 = totalVolume > 0;
                if (sign3)
                {
                    double weightedColor;
                    weightedColor = turnList.Sum(t => t.Delay.GetValueOrDefault() * t.GetOffset());
                    volumeWeightedColor = weightedColor / totalVolume;
                }
                DrawLabelText(visual, origin, volumeWeightedColor, firstTurn.FromDirectionLabel, incomingAxis, laneWidth, typeface, mapConfig);
            }
            else
            {
                System.Windows.Vector axis;
                // The axis comes from the first turn only, so every row in the series shares one
                // direction.
                axis = GetFlowDirection(firstTurn, mapConfig);
                System.Windows.Vector rowOffset;
                rowOffset = GetRowOffset(axis, color, rowCount);
                System.Collections.Generic.IEnumerator<QueueCounterRecord> enumerator;
                enumerator = turnList.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        QueueCounterRecord turn;
                        turn = enumerator.Current;
                        {
                            DrawTurn(visual, origin, turn, pen, laneWidth, typeface, mapConfig);
                            // The origin moves after each turn is drawn, so row n sits n row
                            // offsets from the starting point.
                            origin += rowOffset;
                        }
                    }
                }
                finally
                {
                    enumerator?.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Steps sideways across the axis. For axis (1,0), a multiplier of 2 and rowCount 3, the
    /// perpendicular is (0,1) and the offset is (0,6).
    /// </summary>
    private static System.Windows.Vector GetRowOffset(System.Windows.Vector axis, double spacingMultiplier, int rowCount)
    {
        var perpendicular = GetPerpendicular(axis);
        return perpendicular * spacingMultiplier * rowCount;
    }

    /// <summary>
    /// Rotates the axis by 90 degrees as (-Y, X). A zero vector is returned as it is, because
    /// normalizing it would give NaN components.
    /// </summary>
    private static System.Windows.Vector GetPerpendicular(System.Windows.Vector axis)
    {
        var perpendicular = new System.Windows.Vector(-axis.Y, axis.X);
        bool sign;
        sign = perpendicular.LengthSquared > 0;
        if (sign)
        {
            perpendicular.Normalize();
        }
        return perpendicular;
    }

    /// <summary>
    /// Moves the point backwards along the axis and sideways along its perpendicular. For axis
    /// (2,0), labelDistance 5 and lateralOffset 3, the result is origin + (-5, 3). A zero axis
    /// returns the origin unchanged.
    /// </summary>
    public static System.Windows.Point OffsetPoint(System.Windows.Point origin, System.Windows.Vector axis, double labelDistance, double lateralOffset)
    {
        System.Windows.Vector normalizedAxis;
        System.Windows.Vector perpendicular;
        bool sign;
        sign = axis.LengthSquared <= 0;
        System.Windows.Point position;
        if (sign)
        {
            position = origin;
        }
        else
        {
            // The axis is a struct passed by value, so normalizing it here does not change the
            // caller's vector.
            axis.Normalize();
            normalizedAxis = axis;
            normalizedAxis.Negate();
            perpendicular = GetPerpendicular(axis);
            position = origin + normalizedAxis * labelDistance + perpendicular * lateralOffset;
        }
        return position;
    }

    /// <summary>
    /// Maps true to -1 and false to 1, for use as a sign multiplier.
    /// </summary>
    public static int Sign(bool negate)
    {
        int multiplier;
        multiplier = negate ? -1 : 1;
        return multiplier;
    }

    /// <summary>
    /// Sums the lane width, one and a half clamped label sizes and one small label size. Lane width
    /// 10, clamped size 20 and small size 4 give 44.
    /// </summary>
    public static double GetLabelOffset(NodeDisplaySettings mapConfig, double laneWidth)
    {
        double laneDifference;
        laneDifference = laneWidth + mapConfig.GetClampedLabelSize() * 1.5 + mapConfig.GetSmallLabelSize();
        return laneDifference;
    }

    internal static double MeasureExtent(System.Collections.Generic.IEnumerable<ApproachGeometry> arrows, NodeDisplaySettings mapConfig, double laneWidth, Typeface typeface)
    {
        double height;
        height = MeasureExtentCore(arrows, mapConfig, laneWidth, typeface);
        return height;
    }

    /// <summary>
    /// Builds an ApproachGeometry for each turn the same way drawing does, so the measurement
    /// matches what DrawTurn would draw.
    /// </summary>
    internal static double MeasureExtent(System.Collections.Generic.IEnumerable<QueueCounterRecord> turns, NodeDisplaySettings mapConfig, double laneWidth, Typeface typeface)
    {
        return MeasureExtentCore(turns.Select(t => CreateApproach(t, mapConfig)), mapConfig, laneWidth, typeface);
    }

    /// <summary>
    /// Measures the spread of the drawn arrows across their own axis. Each arrow is drawn into a
    /// throwaway visual, and the corners of its bounds are projected onto the perpendicular.
    /// </summary>
    private static double MeasureExtentCore(System.Collections.Generic.IEnumerable<ApproachGeometry> arrows, NodeDisplaySettings mapConfig, double laneWidth, Typeface typeface)
    {
        double height;
        // Sets a minimum height. A clamped size of 20 and a font size of 10 give max(13, 12) = 13.
        height = Math.Max(mapConfig.GetClampedLabelSize() / 2 + 3, mapConfig.NodeLabelFontSize * 1.2);
        double minY;
        // Both limits start at 0, so the projected range always includes the arrow origin.
        minY = 0;
        double maxY;
        maxY = 0;
        System.Collections.Generic.IEnumerator<ApproachGeometry> enumerator;
        enumerator = arrows.GetEnumerator();
        try
        {
            while (enumerator.MoveNext())
            {
                ApproachGeometry arrow;
                arrow = enumerator.Current;
                {
                    DrawingVisual arrowVisual;
                    arrowVisual = new DrawingVisual();
                    // Draws at the default point (0,0), so the bounds are relative to the arrow's
                    // origin, just as in OffsetPoint-style placement.
                    DrawApproachCore(arrowVisual, default(System.Windows.Point), arrow, Views.NetworkPalette.GetLanePen(), laneWidth, typeface, mapConfig);
                    bool sign;
                    System.Windows.Rect visualBounds;
                    visualBounds = arrowVisual.DescendantBounds;
                    System.Windows.Vector arrowAxis;
                    System.Windows.Vector arrowOrigin;
                    GetApproachVectors(arrow, mapConfig, out arrowAxis, out arrowOrigin);
                    // Arrows with empty bounds or an almost zero axis add nothing to the extent.
                    sign = visualBounds.IsEmpty || arrowAxis.LengthSquared < 1.00E-06;
                    if (sign)
                    {
                    }
                    else
                    {
                        arrowAxis.Normalize();
                        System.Windows.Vector perpendicular;
                        perpendicular = GetPerpendicular(arrowAxis);
                        foreach (System.Windows.Point corner in new[] { visualBounds.TopLeft, visualBounds.TopRight, visualBounds.BottomLeft, visualBounds.BottomRight })
                        {
                            double projected;
                            // A dot product with the unit perpendicular gives each corner's signed
                            // sideways distance from the origin.
                            projected = Vector.Multiply((Vector)corner, perpendicular);
                            minY = Math.Min(minY, projected);
                            maxY = Math.Max(maxY, projected);
                        }
                    }
                }
            }
        }
        finally
        {
            enumerator?.Dispose();
        }
        {
            height = Math.Max(height, maxY - minY);
            {
                double result;
                // One small label size is added as a margin on top of the larger of the minimum
                // height and the measured range.
                result = height + mapConfig.GetSmallLabelSize();
                return result;
            }
        }
    }

    /// <summary>
    /// Returns the first of four known suffixes that the trimmed, upper-cased direction ends with.
    /// The checks run in a fixed order, and null, blank or unmatched input returns an empty string.
    /// </summary>
    public static string ExtractSuffix(string turnDirection)
    {
        string normalized;
        bool sign;
        sign = string.IsNullOrWhiteSpace(turnDirection);
        string result;
        if (sign)
        {
            result = string.Empty;
        }
        else
        {
            normalized = turnDirection.Trim().ToUpperInvariant();
            bool sign1;
            sign1 = normalized.EndsWith(RuntimeGuard.Lookup(1924560101));
            if (sign1)
            {
                result = RuntimeGuard.Lookup(1924560101);
            }
            else
            {
                bool sign2;
                sign2 = normalized.EndsWith(RuntimeGuard.Lookup(1924560125));
                if (sign2)
                {
                    result = RuntimeGuard.Lookup(1924560125);
                }
                else
                {
                    bool sign3;
                    sign3 = normalized.EndsWith(RuntimeGuard.Lookup(1924537021));
                    if (sign3)
                    {
                        result = RuntimeGuard.Lookup(1924537021);
                    }
                    else
                    {
                        bool sign4;
                        sign4 = normalized.EndsWith(RuntimeGuard.Lookup(1924556248));
                        if (sign4)
                        {
                            result = RuntimeGuard.Lookup(1924556248);
                        }
                        else
                        {
                            result = string.Empty;
                        }
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// A turn counts as a U-turn when its suffix is the last of the four checked by ExtractSuffix,
    /// or when its angle is more than 150 degrees either way.
    /// </summary>
    internal static bool NeedsFlip(string turnDirection, double turnAngle)
    {
        return ExtractSuffix(turnDirection) == RuntimeGuard.Lookup(1924556248) || Math.Abs(turnAngle) > 150;
    }

    /// <summary>
    /// Replaces the angle of a U-turn with ±180 and leaves other angles as they are. An angle of
    /// 160 becomes -180 when isRightHandTraffic is true and 180 otherwise, while 90 stays 90.
    /// </summary>
    internal static double ApplyFlip(string turnDirection, double turnAngle, bool isRightHandTraffic)
    {
        return NeedsFlip(turnDirection, turnAngle) ? isRightHandTraffic ? -180 : 180 : turnAngle;
    }

    internal static double GetAngle(ApproachGeometry approach, bool isRightHandTraffic)
    {
        // Passes the approach's note and its GetLaneWidth value to ApplyFlip as the direction and
        // the angle.
        return ApplyFlip(approach.GetNote(), approach.GetLaneWidth(), isRightHandTraffic);
    }

    /// <summary>
    /// Returns the first name that the description starts with, ignoring case, and an empty string
    /// when none matches. The last four DirectionNames entries are tried before the first four, so
    /// the order decides which one wins when several match. The description must not be null.
    /// </summary>
    public static string MatchPrefix(string lengthDescription)
    {
        var prefixes = new[]
        {
            RuntimeGuard.Lookup(1924558720),
            RuntimeGuard.Lookup(1924558730),
            RuntimeGuard.Lookup(1924558844),
            RuntimeGuard.Lookup(1924601955),
            RuntimeGuard.Lookup(1924536657),
            RuntimeGuard.Lookup(1924536643),
            RuntimeGuard.Lookup(1924536664),
            RuntimeGuard.Lookup(1924536650),
        };
        foreach (string prefix in prefixes)
        {
            bool sign;
            sign = lengthDescription.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
            if (sign)
            {
                string result;
                result = prefix;
                return result;
            }
        }
        string emptyResult;
        emptyResult = string.Empty;
        return emptyResult;
    }

    /// <summary>
    /// Turns a direction name into a unit vector: the first four DirectionNames give (0,1), (0,-1),
    /// (1,0) and (-1,0), and the last four give the diagonals scaled to length 1. The match is
    /// exact and case-sensitive.
    /// </summary>
    public static Vector ParseDirection(string direction)
    {
        Vector result;
        var scale = new Vector(1, 1);
        if (direction == RuntimeGuard.Lookup(1924536657))
        {
            result = new Vector(0, 1);
        }
        else if (direction == RuntimeGuard.Lookup(1924536643))
        {
            result = new Vector(0, -1);
        }
        else if (direction == RuntimeGuard.Lookup(1924536664))
        {
            result = new Vector(1, 0);
        }
        else if (direction == RuntimeGuard.Lookup(1924536650))
        {
            result = new Vector(-1, 0);
        }
        else if (direction == RuntimeGuard.Lookup(1924558720))
        {
            scale = new Vector(1, 1);
            scale.Normalize();
            result = scale;
        }
        else if (direction == RuntimeGuard.Lookup(1924558730))
        {
            scale = new Vector(-1, 1);
            scale.Normalize();
            result = scale;
        }
        else if (direction == RuntimeGuard.Lookup(1924558844))
        {
            scale = new Vector(1, -1);
            scale.Normalize();
            result = scale;
        }
        else if (direction == RuntimeGuard.Lookup(1924601955))
        {
            scale = new Vector(-1, -1);
            scale.Normalize();
            result = scale;
        }
        else
        {
            // An unknown name gives the zero vector, which the zero-length guards elsewhere treat
            // as having no direction.
            result = default;
        }
        return result;
    }

    /// <summary>
    /// Draws a single value label for a whole approach. The text is the formatted value, a
    /// separator and the speed band label. Its position depends on the direction name, and it is
    /// rotated to follow the incoming axis.
    /// </summary>
    public static void DrawLabelText(DrawingVisual visual, Point label, double value, string direction, System.Windows.Vector incomingAxis, double padding, Typeface typeface, NodeDisplaySettings mapConfig)
    {
        FormattedText formattedText;
        var labelVisual = new DrawingVisual();
        int gap;
        Point textOrigin;
        TransformGroup transformGroup;
        var context = labelVisual.RenderOpen();
        string text;
        text = AppUtilities.FormatWithUnit(value, mapConfig.NodeLabelPrecision) + RuntimeGuard.Lookup(1924552451) + Views.NetworkPalette.GetSpeedBandLabel(value);
        // The caller passes the unflipped axis, so the Y flip happens here before the angle is
        // measured.
        incomingAxis = RoadGeometry.FlipY(incomingAxis);
        gap = 9;
        formattedText = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, mapConfig.NodeLabelFontSize, Brushes.Black, padding);
        formattedText.TextAlignment = TextAlignment.Center;
        // Offset (0, gap) is the default placement. Two directions shift the text sideways by the
        // gap plus its width, and three others shift it by its height plus the gap.
        textOrigin = RoadGeometry.OffsetPoint(label, 0, gap);
        bool sign;
        sign = direction == RuntimeGuard.Lookup(1924536650);
        if (sign)
        {
            textOrigin = RoadGeometry.OffsetPoint(label, gap + formattedText.Width, -formattedText.Height / 2);
        }
        else
        {
            bool sign1;
            sign1 = direction == RuntimeGuard.Lookup(1924536664);
            if (sign1)
            {
                textOrigin = RoadGeometry.OffsetPoint(label, -gap - formattedText.Width, -formattedText.Height / 2);
            }
            else
            {
                bool sign2;
                sign2 = direction == RuntimeGuard.Lookup(1924536643) || direction == RuntimeGuard.Lookup(1924601955) || direction == RuntimeGuard.Lookup(1924558844);
                if (sign2)
                {
                    textOrigin = RoadGeometry.OffsetPoint(label, 0, -formattedText.Height - gap);
                }
            }
        }
        context.DrawText(formattedText, textOrigin);
        context.Close();
        bool sign3;
        // The two directions that place the text sideways are never rotated.
        sign3 = direction != RuntimeGuard.Lookup(1924536650) && direction != RuntimeGuard.Lookup(1924536664);
        if (sign3)
        {
            transformGroup = new TransformGroup();
            var axis = incomingAxis;
            // AngleBetween returns degrees in the range (-180, 180]. Values of 90 or more lose 180
            // and values below -90 gain 180, so 135 becomes -45 and -120 becomes 60, which keeps
            // the text from being drawn upside down.
            double bearing = System.Windows.Vector.AngleBetween(new System.Windows.Vector(1, 0), axis);
            bool sign4;
            sign4 = bearing >= 90 && bearing <= 270;
            if (sign4)
            {
                bearing -= 180;
            }
            else
            {
                bool sign5;
                sign5 = bearing > -180 && bearing < -90;
                if (sign5)
                {
                    bearing += 180;
                }
            }
            // The rotation turns about the text origin rather than the visual's origin, so the
            // label stays anchored where it was placed.
            transformGroup.Children.Add(new RotateTransform(bearing, textOrigin.X, textOrigin.Y));
            bool sign6;
            sign6 = mapConfig.NodeOrthogonalize && (direction == RuntimeGuard.Lookup(1924536657) || direction == RuntimeGuard.Lookup(1924536643));
            if (sign6)
            {
                // Only in orthogonal mode, and only for the first two direction names, the rotated
                // text is shifted by half its height and half its width.
                transformGroup.Children.Add(new TranslateTransform(-formattedText.Height / 2, formattedText.Width / 2));
            }
            labelVisual.Transform = transformGroup;
        }
        // The drawing is frozen once it is complete and before the visual is attached.
        labelVisual.Drawing.Freeze();
        visual.Children.Add(labelVisual);
    }

    /// <summary>
    /// Takes the turn's axis from GetFromOffset, or from GetFromVector in orthogonal mode, then
    /// flips Y and normalizes it unless it has zero length.
    /// </summary>
    public static System.Windows.Vector GetFlowDirection(QueueCounterRecord turn, NodeDisplaySettings mapConfig)
    {
        var axis = turn.GetFromOffset();
        bool sign;
        sign = mapConfig.NodeOrthogonalize;
        if (sign)
        {
            axis = turn.GetFromVector();
        }
        axis = RoadGeometry.FlipY(axis);
        sign = axis.LengthSquared > 0;
        if (sign)
        {
            axis.Normalize();
        }
        return axis;
    }

    private static void DrawTurn(DrawingVisual visual, System.Windows.Point origin, QueueCounterRecord turn, Pen pen, double padding, Typeface typeface, NodeDisplaySettings mapConfig)
    {
        bool sign;
        sign = turn == null;
        if (sign)
        {
            // Unlike DrawApproach, which skips a null arrow, a null turn is rejected here with an
            // exception.
            throw new ArgumentNullException(RuntimeGuard.Lookup(1924301546));
        }
        var arrow = CreateApproach(turn, mapConfig);
        DrawApproachCore(visual, origin, arrow, pen, padding, typeface, mapConfig);
    }

    /// <summary>
    /// Copies a turn's vectors into an ApproachGeometry. In orthogonal mode, GetApproachVectors
    /// later reads the right and stop vectors, which come from GetFromVector and GetToVector.
    /// GetOffset is stored through SetLaneWidth, and GetAngle reads it back from there.
    /// </summary>
    private static ApproachGeometry CreateApproach(QueueCounterRecord turn, NodeDisplaySettings mapConfig)
    {
        var arrow = new ApproachGeometry();
        arrow.SetApproachVector(turn.GetFromOffset());
        arrow.SetLeftVector(turn.GetToOffset());
        arrow.SetRightVector(turn.GetFromVector());
        arrow.SetStopVector(turn.GetToVector());
        arrow.SetStopPoint(turn.GetFromPoint());
        arrow.FromDirectionLabel = turn.FromDirectionLabel;
        arrow.SetLaneWidth(turn.GetOffset());
        arrow.SetTag(GetTurnLabel(turn, mapConfig));
        ApproachGeometry result;
        result = arrow;
        return result;
    }

    /// <summary>
    /// Formats the label for one arrow from NodeDiagramLabel. One kind prints Volume with invariant
    /// culture, and the other three format Delay, QueueLength or QueueLengthMax using the
    /// configured precision.
    /// </summary>
    private static string GetTurnLabel(QueueCounterRecord turn, NodeDisplaySettings mapConfig)
    {
        string labelKind;
        string text;
        labelKind = mapConfig.NodeDiagramLabel;
        if (labelKind == RuntimeGuard.Lookup(1924535688))
        {
            text = turn.Volume.ToString(CultureInfo.InvariantCulture);
        }
        else
        {
            double delay;
            delay = 0;
            if (labelKind == RuntimeGuard.Lookup(1924523489))
            {
                if (turn.Delay == null)
                {
                    // A missing delay gives an empty label instead of a formatted zero.
                    return string.Empty;
                }
                delay = turn.Delay.Value;
            }
            else if (labelKind == RuntimeGuard.Lookup(1924523477))
            {
                delay = turn.QueueLength;
            }
            else if (labelKind == RuntimeGuard.Lookup(1924523470))
            {
                delay = turn.QueueLengthMax;
            }
            // An unrecognized label kind leaves the value at 0, so it still prints a formatted
            // zero.
            text = AppUtilities.FormatWithUnit(delay, mapConfig.NodeLabelPrecision);
        }
        string result;
        result = text;
        return result;
    }

    /// <summary>
    /// Draws a row of prebuilt arrows, stepping sideways between them. The axis always comes from
    /// the first arrow's approach vector, whatever NodeOrthogonalize is set to. The arrows sequence
    /// must not be null.
    /// </summary>
    public static void DrawSegmentLabels(DrawingVisual visual, Point origin, System.Collections.Generic.IEnumerable<ApproachGeometry> arrows, double color, int rowCount, Pen pen, double laneWidth, Typeface typeface, bool faded, NodeDisplaySettings mapConfig)
    {
        var arrowList = arrows.ToList();
        System.Windows.Vector offsetBetweenRows, unitAxis;
        bool sign;
        sign = arrowList.Count == 0;
        if (sign)
        {
        }
        else
        {
            unitAxis = RoadGeometry.FlipY(arrowList[0].GetApproachVector());
            bool sign1;
            sign1 = unitAxis.LengthSquared > 0;
            if (sign1)
            {
                unitAxis.Normalize();
            }
            // The color argument is used as the row spacing multiplier, the same way
            // DrawLabelSeries uses it.
            offsetBetweenRows = GetRowOffset(unitAxis, color, rowCount);
            bool sign2;
            System.Collections.Generic.IEnumerator<ApproachGeometry> enumerator;
            enumerator = arrowList.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    ApproachGeometry arrow;
                    arrow = enumerator.Current;
                    {
                        // When faded is set, arrows carrying one particular tag are skipped but
                        // still take up their row, so the arrows after them keep their positions.
                        sign2 = faded && arrow.GetTag() == RuntimeGuard.Lookup(1924554142);
                        if (sign2)
                        {
                            origin += offsetBetweenRows;
                        }
                        else
                        {
                            DrawApproach(visual, origin, arrow, pen, laneWidth, typeface, mapConfig);
                            origin += offsetBetweenRows;
                        }
                    }
                }
            }
            finally
            {
                enumerator?.Dispose();
            }
        }
    }

    /// <summary>
    /// Quietly skips a null arrow, so one missing entry does not stop the rest of the row.
    /// </summary>
    private static void DrawApproach(DrawingVisual visual, System.Windows.Point origin, ApproachGeometry arrow, Pen pen, double padding, Typeface typeface, NodeDisplaySettings mapConfig)
    {
        bool sign;
        sign = arrow == null;
        if (sign)
        {
            return;
        }
        else
        {
            DrawApproachCore(visual, origin, arrow, pen, padding, typeface, mapConfig);
        }
    }

    /// <summary>
    /// Draws one arrow into a child visual. A straight shaft or a U-turn goes along the head
    /// direction, then a segment of half the clamped size goes along the normal and ends in the
    /// standard head. The label is attached as a child of the same visual.
    /// </summary>
    private static void DrawApproachCore(DrawingVisual visual, System.Windows.Point origin, ApproachGeometry arrow, Pen pen, double padding, Typeface typeface, NodeDisplaySettings mapConfig)
    {
        StreamGeometryContext context;
        StreamGeometry arrowGeometry;
        double tail;
        System.Windows.Vector headDirection;
        DrawingContext drawingContext;
        System.Windows.Point arrowHeadBase, arrowHead;
        System.Windows.Vector arrowOrigin;
        double turnAngle;
        DrawingVisual labelPart;
        bool sign;
        sign = arrow == null;
        if (sign)
        {
            throw new ArgumentNullException(RuntimeGuard.Lookup(1924301535));
        }
        tail = mapConfig.GetClampedLabelSize() / 2;
        GetApproachVectors(arrow, mapConfig, out headDirection, out arrowOrigin);
        // Gives the signed angle in degrees from the approach vector to the left vector. It is
        // always measured from the raw vectors, even in orthogonal mode.
        turnAngle = Vector.AngleBetween(arrow.GetApproachVector(), arrow.GetLeftVector());
        labelPart = new DrawingVisual();
        drawingContext = labelPart.RenderOpen();
        arrowGeometry = new StreamGeometry();
        context = arrowGeometry.Open();
        context.BeginFigure(origin, false, false);
        // With a clamped size of 20 and a head direction of (0,-1) from (0,0), the head base is
        // (0,-20). A normal of (1,0) and a tail of 10 then put the head at (10,-20).
        arrowHeadBase = origin + headDirection * mapConfig.GetClampedLabelSize();
        bool sign1;
        sign1 = NeedsFlip(arrow.GetNote(), turnAngle);
        if (sign1)
        {
            // For a U-turn, DrawUTurn draws the shaft itself and replaces the head base with the
            // end of its arc.
            DrawUTurn(context, origin, headDirection, tail, mapConfig.GetClampedLabelSize(), mapConfig.GetShowLabels(), out arrowHeadBase);
        }
        else
        {
            context.LineTo(arrowHeadBase, true, true);
        }
        arrowHead = arrowHeadBase + arrowOrigin * tail;
        context.LineTo(arrowHead, true, true);
        DrawingHelper.AddStandardArrowHead(context, arrowHead, arrowOrigin);
        context.Close();
        arrowGeometry.Freeze();
        drawingContext.DrawGeometry(pen.Brush, pen, arrowGeometry);
        drawingContext.Close();
        // The Drawing content is available only after the context is closed, which is why the
        // freeze comes after Close.
        labelPart.Drawing.Freeze();
        var label = CreateApproachLabel(origin, arrow, headDirection, padding, typeface, mapConfig);
        labelPart.Children.Add(label);
        visual.Children.Add(labelPart);
    }

    /// <summary>
    /// Builds a text visual centred on its own origin, rotates it to read along the direction, and
    /// moves it back from the arrow origin. A null tag draws an empty label.
    /// </summary>
    private static DrawingVisual CreateApproachLabel(System.Windows.Point origin, ApproachGeometry arrow, System.Windows.Vector direction, double height, Typeface typeface, NodeDisplaySettings mapConfig)
    {
        var labelVisual = new DrawingVisual();
        var labelText = new FormattedText(arrow.GetTag() ?? string.Empty, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, mapConfig.NodeLabelFontSize, Brushes.Black, height);
        using (var context = labelVisual.RenderOpen())
        {
            // Drawing the text at minus half its size centres it on (0,0), so the rotation turns
            // about the text's middle.
            context.DrawText(labelText, new System.Windows.Point(-labelText.Width / 2, -labelText.Height / 2));
        }
        bool sign;
        sign = direction.LengthSquared > 0;
        if (sign)
        {
            direction.Normalize();
        }
        double angle;
        angle = System.Windows.Vector.AngleBetween(new System.Windows.Vector(1, 0), direction);
        bool sign1;
        // Keeps the angle in [-90, 90) the same way DrawLabelText does. For example, 180 becomes 0
        // and -135 becomes 45, so the text is never upside down.
        sign1 = angle >= 90;
        if (sign1)
        {
            angle -= 180;
        }
        else
        {
            bool sign2;
            sign2 = angle < -90;
            if (sign2)
            {
                angle += 180;
            }
        }
        // For text 30 wide, a small label size of 4 and a direction of (1,0), the label centre is
        // placed at origin - (19, 0).
        var labelOrigin = origin - direction * (labelText.Width / 2 + mapConfig.GetSmallLabelSize());
        TransformGroup transformGroup;
        transformGroup = new TransformGroup();
        // The rotation is added before the translation, so the text turns about its centre first
        // and is then moved into place.
        transformGroup.Children.Add(new RotateTransform(angle));
        transformGroup.Children.Add(new TranslateTransform(labelOrigin.X, labelOrigin.Y));
        labelVisual.Transform = transformGroup;
        labelVisual.Drawing?.Freeze();
        return labelVisual;
    }

    /// <summary>
    /// Returns the approach and left vectors, or the right and stop vectors in orthogonal mode,
    /// with both Y-flipped for drawing.
    /// </summary>
    private static void GetApproachVectors(ApproachGeometry arrow, NodeDisplaySettings mapConfig, out System.Windows.Vector direction, out System.Windows.Vector normal)
    {
        direction = arrow.GetApproachVector();
        normal = arrow.GetLeftVector();
        bool sign;
        sign = mapConfig.NodeOrthogonalize;
        if (sign)
        {
            direction = arrow.GetRightVector();
            normal = arrow.GetStopVector();
        }
        direction = RoadGeometry.FlipY(direction);
        normal = RoadGeometry.FlipY(normal);
    }

    /// <summary>
    /// Draws the shaft to the tip, then a 180-degree arc to a point that is tail units away, turned
    /// 90 degrees from the direction. The arc's end point becomes the new head base.
    /// </summary>
    private static void DrawUTurn(StreamGeometryContext context, System.Windows.Point origin, System.Windows.Vector direction, double tail, double size, bool isRightHandTraffic, out System.Windows.Point arrowHeadBase)
    {
        var arrowHeadTip = origin + direction * size;
        context.LineTo(arrowHeadTip, true, true);
        var rotationMatrix = System.Windows.Media.Matrix.Identity;
        // WPF matrices rotate row vectors, so +90 turns (0,-1) into (1,0). With a tail of 10 and
        // the tip at (0,-20), the base lands at (10,-20).
        rotationMatrix.Rotate(isRightHandTraffic ? 90 : -90);
        var outDirection = rotationMatrix.Transform(direction);
        outDirection.Normalize();
        arrowHeadBase = arrowHeadTip + outDirection * tail;
        // The arc radius is fixed at 2.5. When the tail is longer than 5, WPF enlarges the radius
        // so the arc still reaches the end point.
        context.ArcTo(arrowHeadBase, new System.Windows.Size(2.5, 2.5), 180, false, isRightHandTraffic ? SweepDirection.Clockwise : SweepDirection.Counterclockwise, true, true);
    }

    /// <summary>
    /// Returns one group for every DirectionNames entry, even when the group is empty, keyed
    /// case-insensitively. Turns whose FromDirectionLabel matches none of the names appear in no group.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, ItemGroup> BuildScenarioMap(System.Collections.Generic.IEnumerable<QueueCounterRecord> turns, bool setCommunality)
    {
        var turnList = turns != null ? turns.ToList() : new System.Collections.Generic.List<QueueCounterRecord>();
        var result = new System.Collections.Generic.Dictionary<string, ItemGroup>(StringComparer.OrdinalIgnoreCase);
        string[] directions;
        directions = DirectionNames;
        int i;
        for (i = 0; i < directions.Length; i++)
        {
            var endingAngle = directions[i];
            // The match is exact and case-sensitive, even though the dictionary keys ignore case.
            // Each pass declares its own variable, so every filter captures its own name.
            var matches = turnList.Where(t => t.FromDirectionLabel == endingAngle);
            bool sort;
            sort = setCommunality;
            if (sort)
            {
                // Sorts by ascending delay when that flag is set, and otherwise by descending
                // delay.
                matches = matches.OrderBy(t => t.Delay.GetValueOrDefault());
            }
            else
            {
                matches = matches.OrderByDescending(t => t.Delay.GetValueOrDefault());
            }
            var group = new ItemGroup();
            group.SetName(endingAngle);
            group.SetItems(matches.ToList());
            // The query runs in ToList before the group is stored, so the stored list does not
            // change when the source changes later.
            result.Add(endingAngle, group);
        }
        return result;
    }

    public static string CombinePaths(string value1, string value2)
    {
        string result;
        // Only forwards the two values to RoadGeometry.ApplyTurnCode and returns its result.
        result = RoadGeometry.ApplyTurnCode(value1, value2);
        return result;
    }
}
