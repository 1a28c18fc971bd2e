/*
 * Holds the display options for node diagrams and derives three label sizes from
 * NodeLabelFontSize. Each size has a floor, so a small or unset font size still gives a usable
 * size.
 */
using System;

public sealed class NodeDisplaySettings
{
    private string nodeDiagramLabel;
    private bool showNodeResultsByApproach;
    private bool nodeOrthogonalize;
    private bool showLabels;
    private string nodeLabelPrecision;
    private double nodeLabelFontSize;
    private bool showLegend;

    public NodeDisplaySettings()
    {
    }

    public string NodeDiagramLabel
    {
        get
        {
            return nodeDiagramLabel;
        }
        set
        {
            nodeDiagramLabel = value;
        }
    }

    public bool ShowNodeResultsByApproach
    {
        get
        {
            return showNodeResultsByApproach;
        }
        set
        {
            showNodeResultsByApproach = value;
        }
    }

    public bool NodeOrthogonalize
    {
        get
        {
            return nodeOrthogonalize;
        }
        set
        {
            nodeOrthogonalize = value;
        }
    }

    public bool GetShowLabels()
    {
        return showLabels;
    }

    public void SetShowLabels(bool value)
    {
        showLabels = value;
    }

    /// <summary>
    /// Font size times 1.1, kept within 8 to 32. A size of 10 gives 11, 40 gives 32, and an unset
    /// size of 0 gives 8.
    /// </summary>
    public double GetClampedLabelSize()
    {
        return Math.Max(8.0, Math.Min(32.0, NodeLabelFontSize * 1.1));
    }

    /// <summary>
    /// Font size times 0.3, but at least 3. A size of 20 gives 6, while a size of 5 gives 3 because
    /// 1.5 is below the floor.
    /// </summary>
    public double GetSmallLabelSize()
    {
        return Math.Max(3.0, NodeLabelFontSize * 0.3);
    }

    /// <summary>
    /// Font size times 0.4, but at least 4. A size of 20 gives 8, a size of 5 gives 4, and an unset
    /// size of 0 gives 4.
    /// </summary>
    public double GetLargeLabelSize()
    {
        return Math.Max(4.0, NodeLabelFontSize * 0.4);
    }

    /// <summary>
    /// Stored as text exactly as given; nothing here parses or checks it.
    /// </summary>
    public string NodeLabelPrecision
    {
        get
        {
            return nodeLabelPrecision;
        }
        set
        {
            nodeLabelPrecision = value;
        }
    }

    public double NodeLabelFontSize
    {
        get
        {
            return nodeLabelFontSize;
        }
        set
        {
            nodeLabelFontSize = value;
        }
    }

    public bool GetShowLegend()
    {
        return showLegend;
    }

    public void SetShowLegend(bool value)
    {
        showLegend = value;
    }
}
