/*
 * Static helpers for node diagram turn geometry and labels. Turn label text goes through
 * NormalizeSuffix and FindApproachPrefix, which return the canonical keys that GetDirectionVector
 * and MapSuffix switch on. Direction vectors feed OffsetPoint and GetKronaOffsetVector, which
 * shift points sideways. GetKronaUTurnPoint appends a line and an arc to a caller's
 * StreamGeometryContext. ResolveNodeLabel reads application settings and holds no state of its
 * own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VHelper;

public sealed partial class NodeDiagramRenderer
{
    /// <summary>
    /// Lists the four straight approaches first, then the four diagonal ones; FindApproachPrefix
    /// checks the same keys in a different order.
    /// </summary>
    public static readonly string[] ApproachKeys = { "EastToWest", "WestToEast", "NorthToSouth", "SouthToNorth", "EastToNorth", "EastToSouth", "WestToNorth", "WestToSouth" };

    /// <summary>
    /// A "TurnColors" source always yields "Volume". For "TurnLabels", only Delay, QueueLength and
    /// QueueLengthMax pass through, and any other metric becomes "Volume". Any other source falls
    /// back to the NodeDiagramLabel setting.
    /// </summary>
    public static string ResolveNodeLabel()
    {
        string labelField = VHelper.Properties.Settings.Default.MapTurnSource;
        if (labelField == "TurnColors")
            return "Volume";
        if (labelField == "TurnLabels")
            return VHelper.Properties.Settings.Default.MapTurnEvaluationMetric == "Delay" ||
                VHelper.Properties.Settings.Default.MapTurnEvaluationMetric == "QueueLength" ||
                VHelper.Properties.Settings.Default.MapTurnEvaluationMetric == "QueueLengthMax" ? VHelper.Properties.Settings.Default.MapTurnEvaluationMetric : "Volume";
        return VHelper.Properties.Settings.Default.NodeDiagramLabel;
    }

    /// <summary>
    /// The result is the unit perpendicular scaled by thickness times padding. For example, kv
    /// (3,0) gives ortho (0,1), and thickness 2 with padding 3 gives (0,6).
    /// </summary>
    private static Vector GetKronaOffsetVector(Vector kv, double kronaStrokeThickness, int kronaPadding)
    {
        var ortho = GetKronaOrthoVector(kv);
        return ortho * kronaStrokeThickness * kronaPadding;
    }

    private static Vector GetKronaOrthoVector(Vector v)
    {
        // Rotates v by 90 degrees, so (x,y) becomes (-y,x); the length check leaves a zero vector
        // as zero instead of normalizing it.
        var ortho = new Vector(-v.Y, v.X);
        if (ortho.LengthSquared > 0)
            ortho.Normalize();
        return ortho;
    }

    public static Point OffsetPoint(Point start, Vector unitVector, double stub, double kronaStrokePadding)
    {
        // A zero direction, such as the default GetDirectionVector returns for an unknown key,
        // leaves the point unmoved.
        if (unitVector.LengthSquared <= 0)
            return start;

        unitVector.Normalize();
        var unitOpp = unitVector;
        unitOpp.Negate();

        var ortho = GetKronaOrthoVector(unitVector);
        // Steps back against the direction by stub, then sideways by padding. For example, start
        // (10,10), unit (0,1), stub 5 and padding 2 give (8,5).
        return start + unitOpp * stub + ortho * kronaStrokePadding;
    }

    public static int DirectionSign(bool clockwise)
    {
        if (clockwise)
            return -1;
        return 1;
    }

    public static double LabelOffset(NodeDiagramOptions status, double fontsize)
    {
        return fontsize + (status.ScaledLabelFontSize() * 1.5) + status.LabelPadding();
    }

    public static string NormalizeSuffix(string label)
    {
        // Trims and upper-cases the label, so the suffix match ignores case; suffixes are tried A
        // to D and the first match wins.
        if (string.IsNullOrWhiteSpace(label))
            return string.Empty;
        string upper = label.Trim().ToUpperInvariant();
        if (upper.EndsWith("SUFFIX_A"))
            return "SUFFIX_A";
        if (upper.EndsWith("SUFFIX_B"))
            return "SUFFIX_B";
        if (upper.EndsWith("SUFFIX_C"))
            return "SUFFIX_C";
        if (upper.EndsWith("SUFFIX_D"))
            return "SUFFIX_D";
        return string.Empty;
    }

    public static string FindApproachPrefix(string label)
    {
        // StartsWith is called on label, so label must not be null; the key is returned in the
        // array's casing whatever the input's casing.
        string[] prefixes = { "EastToNorth", "EastToSouth", "WestToNorth", "WestToSouth", "EastToWest", "WestToEast", "SouthToNorth", "NorthToSouth" };
        foreach (string prefix in prefixes)
        {
            if (label.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return prefix;
        }
        return string.Empty;
    }

    public static Vector GetDirectionVector(string approach)
    {
        Vector direction;
        // Matching is exact and case-sensitive. Straight keys return unit vectors directly, while
        // diagonal keys are normalized below, so (1,1) becomes about (0.707,0.707).
        switch (approach)
        {
            case "EastToWest":
                return new Vector(0, 1);
            case "WestToEast":
                return new Vector(0, -1);
            case "SouthToNorth":
                return new Vector(1, 0);
            case "NorthToSouth":
                return new Vector(-1, 0);
            case "EastToNorth":
                direction = new Vector(1, 1);
                break;
            case "EastToSouth":
                direction = new Vector(-1, 1);
                break;
            case "WestToNorth":
                direction = new Vector(1, -1);
                break;
            case "WestToSouth":
                direction = new Vector(-1, -1);
                break;
            default:
                return default(Vector);
        }
        direction.Normalize();
        return direction;
    }

    private static void GetKronaUTurnPoint(StreamGeometryContext geometryContext, Point center, Vector unitVector1, double stub, double kronaStrokeThickness, out Point start)
    {
        // Draws a line from the figure's current point to center pushed along unitVector1 by the
        // stroke thickness.
        start = center + (unitVector1 * kronaStrokeThickness);
        geometryContext.LineTo(start, true, true);
        var matrix = System.Windows.Media.Matrix.Identity;
        matrix.Rotate(-90);
        // With Rotate(-90), (x,y) maps to (y,-x), so (1,0) becomes (0,-1).
        var unitVector2 = matrix.Transform(unitVector1);
        unitVector2.Normalize();
        // The fixed 2.5 radius arc ends stub away along the rotated vector; start holds that end
        // point so the caller can continue the figure from it.
        start = start + (unitVector2 * stub);
        geometryContext.ArcTo(start,
            new Size(2.5, 2.5), 180, false, SweepDirection.Counterclockwise, true, true);
    }

    public static string MapSuffix(string fromDirectionLabel, string suffix)
    {
        // Only the four straight approaches are handled; diagonal approaches or an unknown suffix
        // give an empty string. SUFFIX_B returns the incoming approach and SUFFIX_D its reverse,
        // so EastToWest with SUFFIX_A gives NorthToSouth.
        switch (fromDirectionLabel)
        {
            case "EastToWest":
                switch (suffix)
                {
                    case "SUFFIX_A":
                        return "NorthToSouth";
                    case "SUFFIX_B":
                        return "EastToWest";
                    case "SUFFIX_C":
                        return "SouthToNorth";
                    case "SUFFIX_D":
                        return "WestToEast";
                }
                break;

            case "WestToEast":
                switch (suffix)
                {
                    case "SUFFIX_A":
                        return "SouthToNorth";
                    case "SUFFIX_B":
                        return "WestToEast";
                    case "SUFFIX_C":
                        return "NorthToSouth";
                    case "SUFFIX_D":
                        return "EastToWest";
                }
                break;

            case "SouthToNorth":
                switch (suffix)
                {
                    case "SUFFIX_A":
                        return "EastToWest";
                    case "SUFFIX_B":
                        return "SouthToNorth";
                    case "SUFFIX_C":
                        return "WestToEast";
                    case "SUFFIX_D":
                        return "NorthToSouth";
                }
                break;

            case "NorthToSouth":
                switch (suffix)
                {
                    case "SUFFIX_A":
                        return "WestToEast";
                    case "SUFFIX_B":
                        return "NorthToSouth";
                    case "SUFFIX_C":
                        return "EastToWest";
                    case "SUFFIX_D":
                        return "SouthToNorth";
                }
                break;
        }
        return string.Empty;
    }
}
