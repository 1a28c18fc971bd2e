/*
 * Computes congestion-dependent cost quantities for one road link and backs a dialog that
 * validates edited settings and summarizes a drawn polygon. Link2 keeps plain state behind
 * properties and Get/Set pairs, and ComputeTravelTime reads Capacity, Flow, FreeFlowTime, Alpha,
 * Beta and the toll offset to return the quantity chosen by a CostMode value. Its per-node
 * dictionaries are changed in place by the Mark, Reset and Clear helpers. PolygonMeasureControl's
 * CollectResult parses its boxes in a fixed order and stops at the first failure.
 * BuildMeasurementPanel computes a polygon's area and classifies it as a rectangle, a circle or a
 * general shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VHelper;

/// <summary>
/// Holds one directed link's parameters and flow state. None of the setters validate their input,
/// so zero or negative capacity is only handled inside ComputeTravelTime.
/// </summary>
internal sealed class Link2
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private long fromNode;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private long toNode;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private string name;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private int lanes;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private double cost;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private double flow;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private double count;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private double delayOffset;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private double delayScale;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private double delayBias;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private double freeFlowTime;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private double capacity;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private double alpha;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private double beta;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private double speed;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private double tollRate;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private double length;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private double tollOffset;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private bool isBlocked;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private double gapValue;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private System.Collections.Generic.Dictionary<long, bool> visited;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private System.Collections.Generic.Dictionary<long, double> minFlowByNode;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private double weightA;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private double weightB;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private double weightC;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private System.Collections.Generic.Dictionary<long, double> nodeCosts;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private System.Collections.Generic.Dictionary<string, double> namedCosts;

    /// <summary>
    /// Zeroes every numeric field and creates empty dictionaries, so the per-node helpers can run
    /// at once without a null check.
    /// </summary>
    public Link2()
	{
		cost = 0.0;
		flow = 0.0;
		count = 0.0;
		delayOffset = 0.0;
		delayScale = 0.0;
		delayBias = 0.0;
		freeFlowTime = 0.0;
		capacity = 0.0;
		// These are the curve defaults. With Flow equal to Capacity, the travel time becomes
		// FreeFlowTime times 1.15.
		alpha = 0.15;
		beta = 4.0;
		speed = 0.0;
		tollRate = 0.0;
		length = 0.0;
		tollOffset = 0.0;
		isBlocked = false;
		gapValue = 0.0;
		visited = new System.Collections.Generic.Dictionary<long, bool>();
		minFlowByNode = new System.Collections.Generic.Dictionary<long, double>();
		weightA = 0.0;
		weightB = 0.0;
		weightC = 0.0;
		nodeCosts = new System.Collections.Generic.Dictionary<long, double>();
		namedCosts = new System.Collections.Generic.Dictionary<string, double>();
	}

    /// <summary>
    /// Chains to the parameterless constructor first, so any field not assigned here (Name, toll
    /// offset, weights) keeps its default.
    /// </summary>
    public Link2(long from, long to, double linkCapacity, double linkLength, double linkFreeFlowTime, double linkAlpha, double linkBeta, double toll, double linkSpeed, int laneCount)
		: this()
	{
		FromNode = from;
		ToNode = to;
		Capacity = linkCapacity;
		Length = linkLength;
		FreeFlowTime = linkFreeFlowTime;
		Alpha = linkAlpha;
		Beta = linkBeta;
		SetTollRate(toll);
		SetSpeed(linkSpeed);
		SetLanes(laneCount);
	}

    public long FromNode
	{
		get
		{
			return fromNode;
		}
		set
		{
			fromNode = value;
		}
	}

    public long ToNode
	{
		get
		{
			return toNode;
		}
		set
		{
			toNode = value;
		}
	}

    public string Name
	{
		get
		{
			return name;
		}
		set
		{
			name = value;
		}
	}

    public double Cost
	{
		get
		{
			return cost;
		}
		set
		{
			cost = value;
		}
	}

    public double Flow
	{
		get
		{
			return flow;
		}
		set
		{
			flow = value;
		}
	}

    public double Count
	{
		get
		{
			return count;
		}
		set
		{
			count = value;
		}
	}

    public double GetDelayOffset()
	{
		return delayOffset;
	}

    public void SetDelayOffset(double value)
	{
		delayOffset = value;
	}

    public double GetDelayScale()
	{
		return delayScale;
	}

    public void SetDelayScale(double value)
	{
		delayScale = value;
	}

    public double GetDelayBias()
	{
		return delayBias;
	}

    public void SetDelayBias(double value)
	{
		delayBias = value;
	}

    public double FreeFlowTime
	{
		get
		{
			return freeFlowTime;
		}
		set
		{
			freeFlowTime = value;
		}
	}

    public double Capacity
	{
		get
		{
			return capacity;
		}
		set
		{
			capacity = value;
		}
	}

    public double Alpha
	{
		get
		{
			return alpha;
		}
		set
		{
			alpha = value;
		}
	}

    public double Beta
	{
		get
		{
			return beta;
		}
		set
		{
			beta = value;
		}
	}

    public double GetSpeed()
	{
		return speed;
	}

    public void SetSpeed(double value)
	{
		speed = value;
	}

    public double GetTollRate()
	{
		return tollRate;
	}

    public void SetTollRate(double value)
	{
		tollRate = value;
	}

    public double Length
	{
		get
		{
			return length;
		}
		set
		{
			length = value;
		}
	}

    public double GetTollOffset()
	{
		return tollOffset;
	}

    public void SetTollOffset(double value)
	{
		tollOffset = value;
	}

    public int GetLanes()
	{
		return lanes;
	}

    public void SetLanes(int value)
	{
		lanes = value;
	}

    public bool GetIsBlocked()
	{
		return isBlocked;
	}

    public void SetIsBlocked(bool value)
	{
		isBlocked = value;
	}

    public double GetGapValue()
	{
		return gapValue;
	}

    public void SetGapValue(double value)
	{
		gapValue = value;
	}

    /// <summary>
    /// Returns the live dictionary, so callers that change it change this link's state; the setter
    /// swaps in the caller's instance as it is.
    /// </summary>
    public System.Collections.Generic.Dictionary<long, bool> GetVisited()
	{
		return visited;
	}

    public void SetVisited(System.Collections.Generic.Dictionary<long, bool> value)
	{
		visited = value;
	}

    public System.Collections.Generic.Dictionary<long, double> GetMinFlowByNode()
	{
		return minFlowByNode;
	}

    public void SetMinFlowByNode(System.Collections.Generic.Dictionary<long, double> value)
	{
		minFlowByNode = value;
	}

    public double GetWeightA()
	{
		return weightA;
	}

    public void SetWeightA(double value)
	{
		weightA = value;
	}

    public double GetWeightB()
	{
		return weightB;
	}

    public void SetWeightB(double value)
	{
		weightB = value;
	}

    public double GetWeightC()
	{
		return weightC;
	}

    public void SetWeightC(double value)
	{
		weightC = value;
	}

    public System.Collections.Generic.Dictionary<long, double> GetNodeCosts()
	{
		return nodeCosts;
	}

    public void SetNodeCosts(System.Collections.Generic.Dictionary<long, double> value)
	{
		nodeCosts = value;
	}

    public System.Collections.Generic.Dictionary<string, double> GetNamedCosts()
	{
		return namedCosts;
	}

    public void SetNamedCosts(System.Collections.Generic.Dictionary<string, double> value)
	{
		namedCosts = value;
	}

    /// <summary>
    /// Adds the node or overwrites its existing entry; either way the node ends up mapped to false,
    /// so repeated calls are harmless.
    /// </summary>
    public void MarkVisited(long node)
	{
		bool b = GetVisited().ContainsKey(node);
		if (b)
		{
			GetVisited()[node] = false;
		}
		else
		{
			GetVisited().Add(node, false);
		}
	}

    /// <summary>
    /// Adds the node with 0.0 or resets its existing value to 0.0, so a later lookup of this node
    /// never throws.
    /// </summary>
    public void ResetMinFlow(long node)
	{
		bool b = GetMinFlowByNode().ContainsKey(node);
		if (b)
		{
			GetMinFlowByNode()[node] = 0.0;
		}
		else
		{
			GetMinFlowByNode().Add(node, 0.0);
		}
	}

    public void ResetNodeCost(long node)
	{
		bool b = GetNodeCosts().ContainsKey(node);
		if (b)
		{
			GetNodeCosts()[node] = 0.0;
		}
		else
		{
			GetNodeCosts().Add(node, 0.0);
		}
	}

    /// <summary>
    /// Zeroes only an entry that already exists and is below the threshold; a missing node is not
    /// added, and an entry equal to the threshold is kept.
    /// </summary>
    public void ClearFlowBelow(long node, double threshold)
	{
		bool d = GetMinFlowByNode().ContainsKey(node) && GetMinFlowByNode()[node] < threshold;
		if (d)
		{
			GetMinFlowByNode()[node] = 0.0;
		}
	}

    /// <summary>
    /// Returns one quantity of the curve t(v) = tollOffset + FreeFlowTime·(1 +
    /// Alpha·(v/Capacity)^Beta). The mode picks the value, the slope, the integral, the second
    /// slope or the marginal cost.
    /// </summary>
    public double ComputeTravelTime(CostMode mode, bool derivative)
	{
		bool d = derivative;
		double result;
		if (d)
		{
			// With derivative set, only Derivative and SecondDerivative return here, and they skip
			// the capacity and zero-flow checks below. Every other mode falls through to the
			// checked path.
			switch (mode)
			{
				case CostMode.Derivative:
					result = FreeFlowTime * Alpha * Beta / Capacity * Math.Pow(Flow / Capacity, Beta - 1.0);
					return result;
				case CostMode.SecondDerivative:
					result = FreeFlowTime * Alpha * Beta * (Beta - 1.0) / Math.Pow(Capacity, Beta) * Math.Pow(Flow, Beta - 2.0);
					return result;
			}
		}
		// Any mode on a link with zero or negative capacity yields positive infinity, so no
		// division by Capacity happens below.
		bool n = Capacity <= 0.0;
		if (n)
		{
			result = double.PositiveInfinity;
		}
		else
		{
			switch (mode)
			{
				case CostMode.TravelTime:
				{
					// Zero or negative flow skips Math.Pow and returns the free-flow time plus the
					// toll offset.
					bool y = Flow <= 0.0;
					if (y)
					{
						result = FreeFlowTime + GetTollOffset();
						return result;
					}
					// Example: FreeFlowTime 10, Alpha 0.15, Beta 4, Flow = Capacity = 1000 and
					// offset 0 gives 10·(1+0.15·1) = 11.5.
					result = GetTollOffset() + FreeFlowTime * (1.0 + Alpha * Math.Pow(Flow / Capacity, Beta));
					return result;
				}
				case CostMode.Derivative:
				{
					bool z = Flow <= 0.0;
					if (z)
					{
						// At zero flow the slope is 0 whenever Beta is nonzero. Only Beta equal to
						// 0 takes the other formula.
						bool @as = Beta != 0.0;
						if (@as)
						{
							result = 0.0;
							return result;
						}
						result = FreeFlowTime * Alpha / Capacity;
						return result;
					}
					// Same inputs as above: 10·0.15·4/1000·1 = 0.006 per unit of flow.
					result = FreeFlowTime * Alpha * Beta / Capacity * Math.Pow(Flow / Capacity, Beta - 1.0);
					return result;
				}
				case CostMode.Integral:
				{
					bool by = Flow <= 0.0;
					if (by)
					{
						result = 0.0;
						return result;
					}
					// This is the flow times the mean cost, with Alpha divided by Beta+1. Same
					// inputs: 1000·(0 + 10·(1 + 0.03)) = 10300.
					result = Flow * (GetTollOffset() + FreeFlowTime * (1.0 + Alpha / (Beta + 1.0) * Math.Pow(Flow / Capacity, Beta)));
					return result;
				}
				case CostMode.SecondDerivative:
				{
					bool @do = Flow <= 0.0;
					if (@do)
					{
						result = 0.0;
						return result;
					}
					// Uses Capacity^Beta and Flow^(Beta−2) separately rather than a ratio. With
					// Beta 4 this equals FreeFlowTime·Alpha·12·Flow²/Capacity⁴.
					result = FreeFlowTime * Alpha * Beta * (Beta - 1.0) / Math.Pow(Capacity, Beta) * Math.Pow(Flow, Beta - 2.0);
					return result;
				}
				case CostMode.MarginalCost:
					// This is t(v) + v·t′(v) without the toll offset, and it has no zero-flow
					// branch. Same inputs give 10·(1+0.15·5) = 17.5, and zero flow with positive
					// Beta gives FreeFlowTime.
					result = FreeFlowTime * (1.0 + Alpha * (1.0 + Beta) * Math.Pow(Flow / Capacity, Beta));
					return result;
			}
			// Reached only for a mode value not matched above, with positive capacity; −1 marks
			// it.
			result = -1.0;
		}
		return result;
	}
}

    /// <summary>
    /// Edits a NetworkEditor.SignalData. CollectResult turns the form into a result or a failure,
    /// and BuildMeasurementPanel produces the read-only shape summary.
    /// </summary>
    internal sealed class PolygonMeasureControl : ValidatedDialogBase<NetworkEditor.SignalData>
    {
        /// <summary>
        /// Lays out the record's boxes above the read-only summary of the drawn polygon. Each combo
        /// offers the record's own value, so it is shown and kept.
        /// </summary>
        internal PolygonMeasureControl(VISSIMNetwork network, NetworkEditor.SignalData data, IList<Point> points, Func<NetworkEditor.SignalData, string> validate)
            : base("Obstacle", 420.0, 520.0, 380.0, 460.0, network, validate)
        {
            this.source = data ?? throw new ArgumentNullException(nameof(data));
            string unit = FormatShortDistance();
            this.idTextBox = CreateRightAlignedTextBox(data.id.ToString(System.Globalization.CultureInfo.CurrentCulture));
            this.nameTextBox = CreateTextBox(data.name);
            this.firstOptionCombo = CreateComboBoxByValue(new List<ComboOption> { new ComboOption(data.laneNumber, data.laneNumber.ToString(System.Globalization.CultureInfo.CurrentCulture)) }, data.laneNumber);
            this.secondOptionCombo = CreateComboBoxByValue(new List<ComboOption> { new ComboOption(data.typeCode, data.typeCode.ToString(System.Globalization.CultureInfo.CurrentCulture)) }, data.typeCode);
            this.firstValueTextBox = CreateRightAlignedTextBox(FormatDistanceValue(data.position, RuntimeGuard.Lookup(1924565114)));
            this.secondValueTextBox = CreateRightAlignedTextBox(FormatDistanceValue(data.length, RuntimeGuard.Lookup(1924565114)));
            this.optionalValueTextBox = CreateRightAlignedTextBox(data.height.HasValue ? FormatDistanceValue(data.height.Value, RuntimeGuard.Lookup(1924565114)) : string.Empty);
            StackPanel stackPanel = new StackPanel();
            stackPanel.Children.Add(CreateSection(string.Empty, new FrameworkElement[]
            {
                CreateLabeledRow(RuntimeGuard.Lookup(1924547804), this.idTextBox),
                CreateLabeledRow(RuntimeGuard.Lookup(1924535721), this.nameTextBox),
                CreateLabeledRow(RuntimeGuard.Lookup(1924416607), this.firstOptionCombo),
                CreateLabeledRow("Type", this.secondOptionCombo),
                CreateLabeledRow(RuntimeGuard.Lookup(1924344230), CreateRightLabeledRow(this.firstValueTextBox, unit)),
                CreateLabeledRow(RuntimeGuard.Lookup(1924298319), CreateRightLabeledRow(this.secondValueTextBox, unit)),
                CreateLabeledRow("Height", CreateRightLabeledRow(this.optionalValueTextBox, unit))
            }));
            stackPanel.Children.Add(BuildMeasurementPanel(points, unit));
            BuildDialogContent(stackPanel, null, null, 8.0);
            AttachFocusOnLoad(() => this.idTextBox);
        }

        /// <summary>
        /// One measurement row: the label docked left and the value filling the rest.
        /// </summary>
        private static DockPanel CreateMeasurementRow(string label, string value)
        {
            DockPanel panel = new DockPanel();
            TextBlock text = new TextBlock { Text = label, Margin = new Thickness(0.0, 0.0, 8.0, 0.0) };
            DockPanel.SetDock(text, Dock.Left);
            panel.Children.Add(text);
            panel.Children.Add(new TextBlock { Text = value, TextAlignment = TextAlignment.Right });
            return panel;
        }

        /// <summary>
        /// Validates in order: the id first, then the first value, the second value and, only if it
        /// is filled in, the optional value. The || chain stops at the first box that fails.
        /// </summary>
        protected override NetworkEditor.SignalData CollectResult()
        {
            long orig;
            // A non-numeric id returns the failure result before any value box is read.
            bool flag = !TryParseBoxLong(this.idTextBox, out orig);
            NetworkEditor.SignalData result;
            if (flag)
            {
                result = FailWithMessage(RuntimeGuard.Lookup(1924330589));
            }
            else
            {
                double value = 0.0;
                double value2 = 0.0;
                // A blank optional box is skipped during validation and later stored as null
                // instead of 0.0.
                bool flag2 = string.IsNullOrWhiteSpace(this.optionalValueTextBox.Text);
                // When source.height is null, NaN is passed as its reference value.
                bool flag3 = !TryUpdateValue(this.firstValueTextBox, this.source.position, out var n, RuntimeGuard.Lookup(1924565114)) || !TryUpdateValue(this.secondValueTextBox, this.source.length, out value2, RuntimeGuard.Lookup(1924565114)) || (!flag2 && !TryUpdateValue(this.optionalValueTextBox, this.source.height ?? double.NaN, out value, RuntimeGuard.Lookup(1924565114)));
                if (flag3)
                {
                    result = FailWithMessage(RuntimeGuard.Lookup(1924330919));
                }
                else
                {
                    // Every field is assigned only after all boxes have passed, so a failure
                    // leaves the object from Clone untouched by this method.
                    NetworkEditor.SignalData data = this.source.Clone();
                    data.id = orig;
                    data.name = this.nameTextBox.Text.Trim();
                    // Both combo selections are cast to int, so the option values must be numeric.
                    data.laneNumber = (int)GetSelectedOption(this.firstOptionCombo).Value;
                    data.typeCode = (int)GetSelectedOption(this.secondOptionCombo).Value;
                    data.position = n;
                    data.length = value2;
                    data.height = (flag2 ? null : new double?(value));
                    result = data;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a vertical panel of label/value rows for the polygon a, with b as the unit label
        /// appended to distances and area.
        /// </summary>
        private FrameworkElement BuildMeasurementPanel(IList<Point> a, string b)
        {
            double radius = 0.0;
            StackPanel host = new StackPanel();
            // Each row gets a 4-unit top margin and is appended in call order, so the order of the
            // add calls below is the display order.
            Action<string, string> add = delegate(string label, string value)
            {
                DockPanel dockPanel = CreateMeasurementRow(label, value);
                dockPanel.Margin = new Thickness(0.0, 4.0, 0.0, 0.0);
                host.Children.Add(dockPanel);
            };
            // A null input becomes an empty list, and ToList copies the points, so the caller's
            // list is never changed.
            List<Point> list = ((a != null) ? a.ToList<Point>() : null) ?? new List<Point>();
            List<Point> pts = list;
            FrameworkElement result;
            // Fewer than three points cannot enclose an area, so an empty panel is returned.
            bool flag = pts.Count < 3;
            if (flag)
            {
                result = host;
            }
            else
            {
                double value = 0.0;
                int num;
                // Sums cross terms around the closed outline; the modulo wraps the last vertex to
                // the first. For the unit square (0,0),(1,0),(1,1),(0,1) the terms are 0, 1, 1 and
                // 0.
                for (int i = 0; i < pts.Count; i = num + 1)
                {
                    Point point = pts[i];
                    Point point2 = pts[(i + 1) % pts.Count];
                    value += point.X * point2.Y - point2.X * point.Y;
                    num = i;
                }
                // Taking the absolute value makes the area independent of winding direction. The
                // square's sum of 2 becomes an area of 1.
                value = Math.Abs(value) / 2.0;
                // Vector.Multiply of two vectors is their dot product, so near zero means the
                // edges at pts[1] are perpendicular. A non-four-point shape gets MaxValue so that
                // it fails this test.
                double value2 = (pts.Count == 4) ? Math.Abs(Vector.Multiply(pts[1] - pts[0], pts[2] - pts[1])) : double.MaxValue;
                // The tolerance scales with the product of the edge lengths, with a floor of 1, so
                // large and small drawings are judged alike.
                bool flag2 = pts.Count == 4 && value2 < 1E-06 * Math.Max(1.0, (pts[1] - pts[0]).Length * (pts[2] - pts[1]).Length);
                if (flag2)
                {
                    // Also checks the corner at pts[2]. With two right angles at adjacent corners,
                    // four points are treated as a rectangle.
                    flag2 = (Math.Abs(Vector.Multiply(pts[2] - pts[1], pts[3] - pts[2])) < 1E-06 * Math.Max(1.0, (pts[2] - pts[1]).Length * (pts[3] - pts[2]).Length));
                }
                bool flag3 = flag2;
                if (flag3)
                {
                    add(RuntimeGuard.Lookup(1924523381), string.Empty);
                    // Only the first two edges are shown, because opposite sides of a rectangle
                    // match them.
                    add(RuntimeGuard.Lookup(1924298319), FormatDistanceValue((pts[1] - pts[0]).Length, RuntimeGuard.Lookup(1924565114)) + RuntimeGuard.Lookup(1924540373) + b);
                    add(RuntimeGuard.Lookup(1924300579), FormatDistanceValue((pts[2] - pts[1]).Length, RuntimeGuard.Lookup(1924565114)) + RuntimeGuard.Lookup(1924540373) + b);
                }
                else
                {
                    // The circle fit runs only on eight or more points, which also keeps
                    // TryFitCircle away from an empty list.
                    bool flag4 = pts.Count >= 8 && PolygonMeasureControl.TryFitCircle(pts, out radius);
                    if (flag4)
                    {
                        add(RuntimeGuard.Lookup(1924330707), string.Empty);
                        // The diameter is twice the mean vertex distance from the centroid.
                        add(RuntimeGuard.Lookup(1924330694), FormatDistanceValue(2.0 * radius, RuntimeGuard.Lookup(1924565114)) + RuntimeGuard.Lookup(1924540373) + b);
                    }
                    else
                    {
                        // Shapes that are neither a rectangle nor a circle report only their
                        // vertex count.
                        add(RuntimeGuard.Lookup(1924330551), string.Empty);
                        add(RuntimeGuard.Lookup(1924330533), pts.Count.ToString());
                    }
                }
                // When the short unit code is 1, the area is divided by 0.09290304, which is
                // 0.3048 squared, so a linear factor of 0.3048 is applied twice.
                double value3 = (GetShortDistanceUnit() == 1) ? (value / 0.09290304) : value;
                add(RuntimeGuard.Lookup(1924330539), value3.ToString(RuntimeGuard.Lookup(1924584663)) + RuntimeGuard.Lookup(1924540373) + b + RuntimeGuard.Lookup(1924330524));
                // A small, wrapped, dim footnote is appended last, below all the measurement rows.
                host.Children.Add(new TextBlock
                {
                    Text = RuntimeGuard.Lookup(1924330500),
                    Foreground = Brushes.DimGray,
                    FontSize = 11.0,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0.0, 6.0, 0.0, 0.0)
                });
                result = host;
            }
            return result;
        }

        /// <summary>
        /// Treats the points as a circle when every vertex lies nearly the same distance from their
        /// mean point. It returns that mean distance as the radius.
        /// </summary>
        private static bool TryFitCircle(IList<Point> a, out double b)
        {
            // The center is the plain average of the vertices, which matches the true center only
            // for evenly spaced points.
            Point point = new Point(a.Average((Point p) => p.X), a.Average((Point p) => p.Y));
            List<double> list = (from p in a
            select (p - point).Length).ToList<double>();
            b = list.Average();
            double num = list.Max() - list.Min();
            // The spread must be under 1% of the largest distance. For example, distances from
            // 9.96 to 10.04 give 0.08 < 0.1004, which is accepted.
            return num < 0.01 * list.Max<double>();
        }

        /// <summary>
        /// This is the starting data. Its position, length and height feed the value checks, and its Clone call
        /// supplies the object that CollectResult fills and returns.
        /// </summary>
        private readonly NetworkEditor.SignalData source;

        private readonly TextBox idTextBox;

        private readonly TextBox nameTextBox;

        private readonly TextBox firstValueTextBox;

        private readonly TextBox secondValueTextBox;

        private readonly TextBox optionalValueTextBox;

        private readonly ComboBox firstOptionCombo;

        private readonly ComboBox secondOptionCombo;
    }
