/*
 * Plain mutable holder of the interactive drawing tool's state: selections, hover and target
 * items, drag and snap flags, collected points and per-link offsets. Every member is a public
 * field and the class has no methods. Any consistency between fields therefore depends entirely on
 * the code that writes them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

/// <summary>交互绘图工具的当前状态。</summary>
internal sealed class DrawingToolState
{
    public Func<LinkModel, Color?> colorSelector;
    public VehicleInput2 layoutContext;
    public RouteChoice selection;
    public IList<SegmentPoint> selectedItems;
    public IList<long> selectedIds;
    public PolylinePosition startElement;
    public double scale;
    public PolylinePosition endElement;
    public bool isDragging;
    public bool isCreating;
    public bool isPreview;
    public IList<PolylinePosition> elements;
    public PolylinePosition hoverElement;
    public LinkModel hoverLink;
    /// <summary>
    /// Nullable, so "no drag offset" can be told apart from a zero vector.
    /// </summary>
    public Vector? dragOffset;
    public Point anchorPoint;
    public bool isSnapped;
    public LinkModel targetLink;
    public PolylinePosition targetElement;
    public bool isLocked;
    public PolylinePosition sourceElement;
    public int laneIndex;
    public Brush highlightBrush;
    public PolylinePosition previousElement;
    public PolylinePosition nextElement;
    public IList<long> previousIds;
    public PolylinePosition pivotElement;
    public int clickCount;
    public IList<Tuple<PolylinePosition, int>> indexedElements;
    public bool isAppending;
    public PolylinePosition originElement;
    public PolylinePosition destinationElement;
    public IList<long> destinationIds;
    public Brush outlineBrush;
    public IList<Tuple<LinkModel, double, double, int>> linkOffsets;
    public IList<Tuple<PolylinePosition, int, double>> weightedElements;
    public Point? lastPoint;
    public IList<Point> points;
    public IList<Point> controlPoints;
    public bool isClosed;
    public double length;
    public PolylinePosition markerElement;
    public int repeatCount;
    public double threshold;
    public bool isVisible;
    public NetworkEditor.ValidationReport toolOptions;
    public IList<Point> vertices;
    public IList<float> weights;
    public PolylinePosition firstElement;
    public PolylinePosition secondElement;
    /// <summary>
    /// Index fields start at -1, outside any valid list index, and the snap, label, auto-route and
    /// enabled options start switched on.
    /// </summary>
    public int selectedIndex = -1;
    public int hoverIndex = -1;
    public int targetIndex = -1;
    public bool snapEnabled = true;
    public bool showLabels = true;
    public bool autoRoute = true;
    public int lastRevision = -2;
    public bool isEnabled = true;
}
