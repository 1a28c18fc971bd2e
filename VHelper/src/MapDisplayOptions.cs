/*
 * Holds the map's label, colouring and queue-zone result switches, copied once from application
 * settings by FromSettings. Each value is a plain backing field with no validation or change
 * notification. The backing fields are hidden from the debugger so only the accessors appear. The
 * two travel-time flags are read and written through Get/Set methods rather than properties.
 */
using System.Diagnostics;
using VHelper.Properties;

internal sealed class MapDisplayOptions
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool showLinkLabel;

	/// <summary>
	/// The label and colour modes are free strings copied as they are; no set of allowed values is
	/// enforced here, and null passes through.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private string linkConnectorLabelMode;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private string linkColorMode;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool showNodeResultLabelsOnMap;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool useNodeEvaluationResultsForQueueZones;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool showTravelTimeLabels;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool showTravelTimeMeasurements;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool useQueueCounterResultsForQueueZones;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool showDataCollectionResultLabelsOnMap;

	public bool ShowLinkLabel
	{
		get
		{
			return showLinkLabel;
		}
		set
		{
			showLinkLabel = value;
		}
	}

	public string LinkConnectorLabelMode
	{
		get
		{
			return linkConnectorLabelMode;
		}
		set
		{
			linkConnectorLabelMode = value;
		}
	}

	public string LinkColorMode
	{
		get
		{
			return linkColorMode;
		}
		set
		{
			linkColorMode = value;
		}
	}

	public bool ShowNodeResultLabelsOnMap
	{
		get
		{
			return showNodeResultLabelsOnMap;
		}
		set
		{
			showNodeResultLabelsOnMap = value;
		}
	}

	public bool UseNodeEvaluationResultsForQueueZones
	{
		get
		{
			return useNodeEvaluationResultsForQueueZones;
		}
		set
		{
			useNodeEvaluationResultsForQueueZones = value;
		}
	}

	/// <summary>
	/// Filled from the ShowTravelTimeMeasurementLabels setting, whose name differs from this
	/// accessor's.
	/// </summary>
	public bool GetShowTravelTimeLabels()
	{
		return showTravelTimeLabels;
	}

	public void SetShowTravelTimeLabels(bool value)
	{
		showTravelTimeLabels = value;
	}

	public bool GetShowTravelTimeMeasurements()
	{
		return showTravelTimeMeasurements;
	}

	public void SetShowTravelTimeMeasurements(bool value)
	{
		showTravelTimeMeasurements = value;
	}

	public bool UseQueueCounterResultsForQueueZones
	{
		get
		{
			return useQueueCounterResultsForQueueZones;
		}
		set
		{
			useQueueCounterResultsForQueueZones = value;
		}
	}

	public bool ShowDataCollectionResultLabelsOnMap
	{
		get
		{
			return showDataCollectionResultLabelsOnMap;
		}
		set
		{
			showDataCollectionResultLabelsOnMap = value;
		}
	}

	/// <summary>
	/// Builds a snapshot, so later changes to settings are not reflected. settings must be
	/// non-null, since its members are read directly. Five values go through the object initializer
	/// and the rest through setters afterwards; the order has no effect because each write touches
	/// only its own field.
	/// </summary>
	public static MapDisplayOptions FromSettings(Settings settings)
	{
		MapDisplayOptions options = new MapDisplayOptions
		{
			ShowLinkLabel = settings.ShowLinkLabel,
			LinkConnectorLabelMode = settings.LinkConnectorLabelMode,
			LinkColorMode = settings.LinkColorMode,
			ShowNodeResultLabelsOnMap = settings.ShowNodeResultLabelsOnMap,
			UseNodeEvaluationResultsForQueueZones = settings.UseNodeEvaluationResultsForQueueZones
		};
		options.SetShowTravelTimeLabels(settings.ShowTravelTimeMeasurementLabels);
		options.SetShowTravelTimeMeasurements(settings.ShowTravelTimeMeasurements);
		options.UseQueueCounterResultsForQueueZones = settings.UseQueueCounterResultsForQueueZones;
		options.ShowDataCollectionResultLabelsOnMap = settings.ShowDataCollectionResultLabelsOnMap;
		return options;
	}
}
