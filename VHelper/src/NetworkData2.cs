using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

/// <summary>
/// Holds the data gathered from a simulation network: demands, connectors,
/// links, detectors, controllers, zones, warnings and errors.
/// </summary>
public sealed partial class NetworkData2
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private VHelper.VISSIMNetwork simulationNetwork;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private NetworkShape control;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool routeValuesAreVolumes;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly Dictionary<long, List<RouteSegment3>> linkLookup = new Dictionary<long, List<RouteSegment3>>();
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly List<Link3> primaryDemands = new List<Link3>();
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly List<Link3> secondaryDemands = new List<Link3>();
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly List<RoadSegment> primaryConnectors = new List<RoadSegment>();
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly List<RoadSegment> secondaryConnectors = new List<RoadSegment>();
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly List<LinkPlacement> links = new List<LinkPlacement>();
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly List<DetectorItem> detectors = new List<DetectorItem>();
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly List<ControllerItem> controllers = new List<ControllerItem>();
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly List<TimedEntry> zones = new List<TimedEntry>();
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly List<string> warnings = new List<string>();
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly List<string> errors = new List<string>();
    /// <summary>
    /// Creates an empty, mutable network data container.
    /// </summary>
    public NetworkData2()
	{
	}
	/// <summary>
	/// Returns the mapping from a link number to its route segments.
	/// </summary>
	/// <returns>
	/// The link-number -> route-segments mapping.
	/// </returns>
	internal Dictionary<long, List<RouteSegment3>> GetLinkLookup()
	{
		return this.linkLookup;
	}
	/// <summary>
	/// Returns the simulation network the data was gathered from.
	/// </summary>
	public VHelper.VISSIMNetwork GetSimulationNetwork()
	{
		return this.simulationNetwork;
	}
	/// <summary>
	/// Sets the simulation network the data was gathered from.
	/// </summary>
	/// <param name="value">
	/// The value to set.
	/// </param>
	public void SetSimulationNetwork(VHelper.VISSIMNetwork value)
	{
		this.simulationNetwork = value;
	}
	/// <summary>
	/// Returns the control shape, if any.
	/// </summary>
	public NetworkShape GetControl()
	{
		return this.control;
	}
	/// <summary>
	/// Sets the control shape.
	/// </summary>
	/// <param name="value">
	/// The value to set.
	/// </param>
	public void SetControl(NetworkShape value)
	{
		this.control = value;
	}
	/// <summary>
	/// Gets or sets a value indicating whether route values are volumes.
	/// </summary>
	public bool RouteValuesAreVolumes
	{
		get
		{
			return this.routeValuesAreVolumes;
		}
		set
		{
			this.routeValuesAreVolumes = value;
		}
	}
	/// <summary>
	/// Returns the primary demands.
	/// </summary>
	public List<Link3> GetPrimaryDemands()
	{
		return this.primaryDemands;
	}
	/// <summary>
	/// Returns the secondary demands.
	/// </summary>
	public List<Link3> GetSecondaryDemands()
	{
		return this.secondaryDemands;
	}
	/// <summary>
	/// Returns the primary connectors.
	/// </summary>
	public List<RoadSegment> GetPrimaryConnectors()
	{
		return this.primaryConnectors;
	}
	/// <summary>
	/// Returns the secondary connectors.
	/// </summary>
	public List<RoadSegment> GetSecondaryConnectors()
	{
		return this.secondaryConnectors;
	}
	/// <summary>
	/// Returns the links.
	/// </summary>
	public List<LinkPlacement> Links
	{
		get
		{
			return this.links;
		}
	}
	/// <summary>
	/// Returns the detectors.
	/// </summary>
	public List<DetectorItem> Detectors
	{
		get
		{
			return this.detectors;
		}
	}
	/// <summary>
	/// Returns the controllers.
	/// </summary>
	public List<ControllerItem> Controllers
	{
		get
		{
			return this.controllers;
		}
	}
	/// <summary>
	/// Returns the zones.
	/// </summary>
	public List<TimedEntry> Zones
	{
		get
		{
			return this.zones;
		}
	}
	/// <summary>
	/// Returns the warnings.
	/// </summary>
	public List<string> Warnings
	{
		get
		{
			return this.warnings;
		}
	}
	/// <summary>
	/// Returns the errors.
	/// </summary>
	public List<string> Errors
	{
		get
		{
			return this.errors;
		}
	}
    /// <summary>
    /// Returns a value indicating whether errors were recorded.
    /// </summary>
    /// <returns>
    /// <c>true</c> if <see cref="Errors"/> is not empty,
    /// otherwise <c>false</c>.
    /// </returns>
    public bool HasErrors()
	{
		return this.Errors.Count > 0;
	}
	/// <summary>
	/// Returns the number of distinct link IDs.
	/// </summary>
	public int CountUniqueLinkIds()
	{
		return Links.Select(PredicateCache.LinkIdSelector ?? (PredicateCache.LinkIdSelector = PredicateCache.Instance.GetLinkId)).Distinct().Count();
	}
	/// <summary>
	/// Returns the number of flagged links.
	/// </summary>
	public int CountFlaggedLinks()
	{
		return Links.Count(PredicateCache.LinkFlagPredicate ?? (PredicateCache.LinkFlagPredicate = PredicateCache.Instance.IsEntering));
	}
	/// <summary>
	/// Returns the number of selected links.
	/// </summary>
	public int CountSelectedLinks()
	{
		return Links.Count(PredicateCache.LinkSelectedPredicate ?? (PredicateCache.LinkSelectedPredicate = PredicateCache.Instance.IsExiting));
	}
	/// <summary>
	/// Returns the number of distinct detector names (ordinal comparison) among
	/// the detectors that belong to a known link.
	/// </summary>
	public int CountDistinctDetectorNames()
	{
		ClosureScope scope = new ClosureScope();
		scope.LinkIds = new HashSet<long>(Links.Select(PredicateCache.LinkIdKeySelector ?? (PredicateCache.LinkIdKeySelector = PredicateCache.Instance.GetLinkKey)));
	    return Detectors
	        .Where(new Func<DetectorItem, bool>(scope.IsOnScopeLink))
	        .Select(PredicateCache.DetectorNameSelector ?? (PredicateCache.DetectorNameSelector = PredicateCache.Instance.GetDetectorName))
	        .Distinct(StringComparer.Ordinal)
	        .Count();
	}
	/// <summary>
	/// Returns the number of enabled detectors.
	/// </summary>
	public int CountEnabledDetectors()
	{
		return Detectors.Count(PredicateCache.DetectorFlagPredicate ?? (PredicateCache.DetectorFlagPredicate = PredicateCache.Instance.IsDetectorEnabled));
	}
	/// <summary>
	/// Returns the number of selected detectors.
	/// </summary>
	public int CountSelectedDetectors()
	{
		return Detectors.Count(PredicateCache.DetectorSelectedPredicate ?? (PredicateCache.DetectorSelectedPredicate = PredicateCache.Instance.IsPresenceDetector));
	}
	/// <summary>
	/// Returns the number of unavailable detectors.
	/// </summary>
	public int CountUnavailableDetectors()
	{
		return Detectors.Count(PredicateCache.DetectorUnavailablePredicate ?? (PredicateCache.DetectorUnavailablePredicate = PredicateCache.Instance.IsNotOccupancyDetector));
	}
	/// <summary>
	/// Returns the number of detectors in the tested state.
	/// </summary>
	public int CountDetectorsInState()
	{
		return Detectors.Count(PredicateCache.DetectorStatePredicate ?? (PredicateCache.DetectorStatePredicate = PredicateCache.Instance.IsPulseDetector));
	}
	/// <summary>
	/// Returns a short, human-readable summary of the data.
	/// </summary>
	public string Summary
	{
		get
		{
			return string.Format(CultureInfo.CurrentCulture, 
			    StringTable.Lookup(114493181),
			    (this.GetControl() == null) ? 0L : this.GetControl().ID, this.GetPrimaryDemands().Count, this.GetSecondaryDemands().Count,
			    this.CountUniqueLinkIds(), this.CountFlaggedLinks(), this.CountSelectedLinks(), this.CountDistinctDetectorNames());
		}
	}

	[Serializable]
	private sealed partial class PredicateCache
	{
		public static Func<LinkPlacement, long> LinkIdSelector;
		public static Func<LinkPlacement, bool> LinkFlagPredicate;
		public static Func<LinkPlacement, bool> LinkSelectedPredicate;
		public static Func<LinkPlacement, long> LinkIdKeySelector;
		public static Func<DetectorItem, string> DetectorNameSelector;
		public static Func<DetectorItem, bool> DetectorFlagPredicate;
		public static Func<DetectorItem, bool> DetectorSelectedPredicate;
		public static Func<DetectorItem, bool> DetectorUnavailablePredicate;
		public static Func<DetectorItem, bool> DetectorStatePredicate;
		public static readonly PredicateCache Instance = new PredicateCache();

		internal long GetLinkId(LinkPlacement link)
		{
			return link.LinkID;
		}

		/// <summary>
		/// Flagged links are the ones where vehicles enter the network.
		/// </summary>
		internal bool IsEntering(LinkPlacement link)
		{
			return link.GetVehicle() == BoundaryDirection.Entering;
		}

		/// <summary>
		/// Selected links are the ones where vehicles leave the network.
		/// </summary>
		internal bool IsExiting(LinkPlacement link)
		{
			return link.GetVehicle() == BoundaryDirection.Exiting;
		}

		internal long GetLinkKey(LinkPlacement link)
		{
			return link.LinkID;
		}

		internal string GetDetectorName(DetectorItem detector)
		{
			return detector.Name;
		}

		internal bool IsDetectorEnabled(DetectorItem detector)
		{
			return detector.IsEnabled;
		}

		internal bool IsPresenceDetector(DetectorItem detector)
		{
			return detector.IsPresenceDetector;
		}

		internal bool IsNotOccupancyDetector(DetectorItem detector)
		{
			return !detector.IsOccupancyDetector;
		}

		internal bool IsPulseDetector(DetectorItem detector)
		{
			return detector.DetectorType == VHelper.DetectorType.PULS;
		}
	}

	private sealed partial class ClosureScope
	{
		public HashSet<long> LinkIds;

		internal bool IsOnScopeLink(DetectorItem detector)
		{
			return LinkIds.Contains(detector.LinkID);
		}
	}
}

/// <summary>
/// Dialog for entering the run options (iterations, percentage and interval).
/// </summary>
internal sealed class VolumeInputDialog : Window
{
	private readonly IntegerUpDown iterationsUpDown;
	private readonly IntegerUpDown percentUpDown;
	private readonly IntegerUpDown intervalUpDown;
	private readonly Button okButton;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private RunOptions result;
    /// <summary>
    /// Creates a dialog pre-filled with the specified options.
    /// </summary>
    /// <param name="units">
    /// The unit setting used to label the interval field.
    /// </param>
    /// <param name="options">
    /// The options to pre-fill the dialog with.
    /// </param>
    /// <exception cref="T:System.ArgumentNullException">
    /// Thrown if <paramref name="options"/> is null.
    /// </exception>
    internal VolumeInputDialog(int units, RunOptions options)
	{
	    if (options == null)
			throw new ArgumentNullException(StringTable.Lookup(114313107));
	    Title = StringTable.Lookup(114313112);
		Background = SystemColors.WindowBrush;
		Width = 440.0;
		SizeToContent = SizeToContent.Height;
		ResizeMode = ResizeMode.NoResize;
		ShowInTaskbar = false;
		WindowStartupLocation = WindowStartupLocation.CenterOwner;
		var stackPanel = new StackPanel
		{
			Margin = new Thickness(16.0),
			Background = SystemColors.WindowBrush
		};
		stackPanel.Children.Add(new TextBlock {
		    Text = StringTable.Lookup(114313211), 
            TextWrapping = TextWrapping.Wrap,
			Margin = new Thickness(0.0, 0.0, 0.0, 12.0)
		});
		var grid = new Grid();
		grid.ColumnDefinitions.Add(new ColumnDefinition());
		grid.ColumnDefinitions.Add(new ColumnDefinition {
		    Width = new GridLength(85.0)
		});
		this.iterationsUpDown = AddSpinnerRow(grid, StringTable.Lookup(114309206),
			1, 100, options.GetIterations());
		this.percentUpDown = AddSpinnerRow(grid, StringTable.Lookup(114309211),
			0, 100, options.GetPercent());
		this.intervalUpDown = AddSpinnerRow(grid, StringTable.Lookup(114309564) + UnitConverter.ShortDistanceLabel(units) + StringTable.Lookup(114318631), 
		    30, 200, options.GetInterval());
		stackPanel.Children.Add(grid);
		var stackPanel2 = new StackPanel
		{
			Orientation = Orientation.Horizontal,
			HorizontalAlignment = HorizontalAlignment.Right,
			Margin = new Thickness(0.0, 12.0, 0.0, 0.0)
		};
		var button = new Button
		{
			Content = StringTable.Lookup(114309518),
			IsDefault = true,
			MinWidth = 110.0,
			Padding = new Thickness(8.0, 4.0, 8.0, 4.0)
		};
		Button button2 = button;
		button2.Click += new RoutedEventHandler(this.OnOkClick);
		this.okButton = button;
		stackPanel2.Children.Add(button);
		stackPanel2.Children.Add(new Button
		{
			Content = StringTable.Lookup(114309533),
			IsCancel = true,
			MinWidth = 75.0,
			Padding = new Thickness(8.0, 4.0, 8.0, 4.0),
			Margin = new Thickness(8.0, 0.0, 0.0, 0.0)
		});
		stackPanel.Children.Add(stackPanel2);
		this.Content = stackPanel;
		this.iterationsUpDown.ValueChanged += new RoutedPropertyChangedEventHandler<object>(this.OnIterationsChanged);
		this.percentUpDown.ValueChanged += new RoutedPropertyChangedEventHandler<object>(this.OnPercentChanged);
		this.intervalUpDown.ValueChanged += new RoutedPropertyChangedEventHandler<object>(this.OnIntervalChanged);
		this.UpdateOkButton();
	}
	/// <summary>
	/// Returns the options confirmed by the user.
	/// </summary>
	/// <returns>
	/// The confirmed <see cref="RunOptions"/> or <c>null</c> if none were
	/// confirmed.
	/// </returns>
	internal RunOptions GetResult()
	{
		return this.result;
	}
	/// <summary>
	/// Sets the options returned by <see cref="GetResult"/>.
	/// </summary>
	/// <param name="options">
	/// The options to return.
	/// </param>
	private void SetResult(RunOptions options)
	{
		this.result = options;
	}
	/// <summary>
	/// Appends a label/spinner row to the specified grid.
	/// </summary>
	/// <param name="grid">
	/// The grid receiving the new row (two columns).
	/// </param>
	/// <param name="text">
	/// The label text.
	/// </param>
	/// <param name="minimum">
	/// Minimum value.
	/// </param>
	/// <param name="maximum">
	/// Maximum value.
	/// </param>
	/// <param name="value">
	/// Initial value.
	/// </param>
	/// <returns>
	/// The created spinner.
	/// </returns>
	private static IntegerUpDown AddSpinnerRow(Grid grid, string text, int minimum, int maximum, int value)
	{
		int count = grid.RowDefinitions.Count;
		grid.RowDefinitions.Add(new RowDefinition {
		    Height = GridLength.Auto
		});
		var integerUpDown = new IntegerUpDown
		{
			Minimum = minimum,
			Maximum = maximum,
			Value = value,
			Margin = new Thickness(0.0, 0.0, 0.0, 8.0)
		};
		var integerUpDown2 = integerUpDown;
		var label = new Label
		{
			Content = text,
			Target = integerUpDown2,
			Padding = new Thickness(0.0, 2.0, 8.0, 8.0)
		};
		Grid.SetRow(label, count);
		Grid.SetRow(integerUpDown2, count);
		Grid.SetColumn(integerUpDown2, 1);
		grid.Children.Add(label);
		grid.Children.Add(integerUpDown2);
		return integerUpDown2;
	}
	/// <summary>
	/// Creates an options object based on the current dialog input.
	/// </summary>
	/// <returns>
	/// A <see cref="RunOptions"/> or <c>null</c> if the input is incomplete.
	/// </returns>
	private RunOptions CreateResult()
	{
		bool flag = iterationsUpDown.Value != null && percentUpDown.Value != null &&
		            intervalUpDown.Value != null;
		RunOptions options;
		if (!flag) {
			options = null;
		} else {
			options = new RunOptions(iterationsUpDown.Value.Value, percentUpDown.Value.Value, intervalUpDown.Value.Value);
		}
		return options;
	}
	/// <summary>
	/// Enables the "OK" button only if all spinners have a value.
	/// </summary>
	private void UpdateOkButton()
	{
		bool isEnabled = iterationsUpDown.Value != null && percentUpDown.Value != null &&
		                 intervalUpDown.Value != null;
		okButton.IsEnabled = isEnabled;
	}
	private void OnOkClick(object sender, RoutedEventArgs e)
	{
		this.SetResult(this.CreateResult());
		bool flag = this.GetResult() != null;
		if (flag) {
			DialogResult = true;
		}
	}
	private void OnIterationsChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
	{
		this.UpdateOkButton();
	}
	private void OnPercentChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
	{
		this.UpdateOkButton();
	}
	private void OnIntervalChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
	{
		this.UpdateOkButton();
	}
}

/// <summary>
/// Lane and geometry data of a freeway segment on a link.
/// </summary>
public sealed class FreewaySegment2
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int laneNumber;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int startLane;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int endLane;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private long linkId;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double startX;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double startY;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private VHelper.FreewaySegmentType segmentType;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int pointCount;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double endX;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double endY;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double controlX;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double controlY;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double length;
	/// <summary>
	/// Creates a new, empty freeway segment.
	/// </summary>
	public FreewaySegment2()
	{
	}
	/// <summary>
	/// Returns the lane number.
	/// </summary>
	public int GetLaneNumber()
	{
		return this.laneNumber;
	}
	/// <summary>
	/// Sets the lane number.
	/// </summary>
	/// <param name="value">
	/// The value to set.
	/// </param>
	public void SetLaneNumber(int value)
	{
		this.laneNumber = value;
	}
	/// <summary>
	/// Returns the start lane.
	/// </summary>
	public int GetStartLane()
	{
		return this.startLane;
	}
	/// <summary>
	/// Sets the start lane.
	/// </summary>
	/// <param name="value">
	/// The value to set.
	/// </param>
	public void SetStartLane(int value)
	{
		this.startLane = value;
	}
	/// <summary>
	/// Returns the end lane.
	/// </summary>
	public int GetEndLane()
	{
		return this.endLane;
	}
	/// <summary>
	/// Sets the end lane.
	/// </summary>
	/// <param name="value">
	/// The value to set.
	/// </param>
	public void SetEndLane(int value)
	{
		this.endLane = value;
	}
	/// <summary>
	/// Gets or sets the number of the link.
	/// </summary>
	/// <value>
	/// The link number.
	/// </value>
	public long LinkID
	{
		get
		{
			return this.linkId;
		}
		set
		{
			this.linkId = value;
		}
	}
	/// <summary>
	/// Returns the X coordinate of the start.
	/// </summary>
	public double GetStartX()
	{
		return this.startX;
	}
	/// <summary>
	/// Sets the X coordinate of the start.
	/// </summary>
	/// <param name="value">
	/// The value to set.
	/// </param>
	public void SetStartX(double value)
	{
		this.startX = value;
	}
	/// <summary>
	/// Returns the Y coordinate of the start.
	/// </summary>
	public double GetStartY()
	{
		return this.startY;
	}
	/// <summary>
	/// Sets the Y coordinate of the start.
	/// </summary>
	/// <param name="value">
	/// The value to set.
	/// </param>
	public void SetStartY(double value)
	{
		this.startY = value;
	}
	/// <summary>
	/// Gets or sets the segment type.
	/// </summary>
	/// <value>
	/// The segment type.
	/// </value>
	public VHelper.FreewaySegmentType SegmentType
	{
		get
		{
			return this.segmentType;
		}
		set
		{
			this.segmentType = value;
		}
	}
	/// <summary>
	/// Returns the number of points.
	/// </summary>
	public int GetPointCount()
	{
		return this.pointCount;
	}
	/// <summary>
	/// Sets the number of points.
	/// </summary>
	/// <param name="value">
	/// The value to set.
	/// </param>
	public void SetPointCount(int value)
	{
		this.pointCount = value;
	}
	/// <summary>
	/// Returns the X coordinate of the end.
	/// </summary>
	public double GetEndX()
	{
		return this.endX;
	}
	/// <summary>
	/// Sets the X coordinate of the end.
	/// </summary>
	/// <param name="value">
	/// The value to set.
	/// </param>
	public void SetEndX(double value)
	{
		this.endX = value;
	}
	/// <summary>
	/// Returns the Y coordinate of the end.
	/// </summary>
	public double GetEndY()
	{
		return this.endY;
	}
	/// <summary>
	/// Sets the Y coordinate of the end.
	/// </summary>
	/// <param name="value">
	/// The value to set.
	/// </param>
	public void SetEndY(double value)
	{
		this.endY = value;
	}
	/// <summary>
	/// Returns the X coordinate of the control point.
	/// </summary>
	public double GetControlX()
	{
		return this.controlX;
	}
	/// <summary>
	/// Sets the X coordinate of the control point.
	/// </summary>
	/// <param name="value">
	/// The value to set.
	/// </param>
	public void SetControlX(double value)
	{
		this.controlX = value;
	}
	/// <summary>
	/// Returns the Y coordinate of the control point.
	/// </summary>
	public double GetControlY()
	{
		return this.controlY;
	}
	/// <summary>
	/// Sets the Y coordinate of the control point.
	/// </summary>
	/// <param name="value">
	/// The value to set.
	/// </param>
	public void SetControlY(double value)
	{
		this.controlY = value;
	}
	/// <summary>
	/// Returns the length.
	/// </summary>
	public double GetLength()
	{
		return this.length;
	}
	/// <summary>
	/// Sets the length.
	/// </summary>
	/// <param name="value">
	/// The value to set.
	/// </param>
	public void SetLength(double value)
	{
		this.length = value;
	}
}

/// <summary>
/// Holds a reference to a simulation network.
/// </summary>
internal sealed class NetworkHolder
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private VHelper.VISSIMNetwork network;
    /// <summary>
    /// Creates a new, empty holder.
    /// </summary>
    public NetworkHolder()
    {
    }
    /// <summary>
    /// Returns the held network.
    /// </summary>
    /// <returns>
    /// The held network.
    /// </returns>
    internal VHelper.VISSIMNetwork GetNetwork()
    {
        return this.network;
    }
    /// <summary>
    /// Sets the held network.
    /// </summary>
    /// <param name="value">
    /// The network to hold.
    /// </param>
    internal void SetNetwork(VHelper.VISSIMNetwork value)
    {
        this.network = value;
    }
}
