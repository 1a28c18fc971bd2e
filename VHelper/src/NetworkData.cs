/*
 * Groups the result tables for one network. The constructor creates each table with this object as
 * its owner. GetTables lists seven of them in a fixed order so that ResetTables can clear them
 * together; diagnostics and settings are left out, so a reset does not touch them. FindRun
 * searches the run rows, and ReportIssue files messages against the network.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime;
using System.Windows;

using VHelper;

public sealed class NetworkData
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly VISSIMNetwork network;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly bool ownsNetwork;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly LaneRecordCache links;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly NodeTurnStore nodes;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly DetectorCache connectors;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly LinkSpeedStore zones;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly FilteredRowList<SimulationRecord> runRows;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly FilteredRowList<SimulationSummary> resultRows;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly FilteredRowList<FileHeader> dataRows;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly NamedItemStore diagnostics;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly ResultSet settings;

	internal NetworkData(VISSIMNetwork network, bool ownsNetwork = true)
	{
		// A null network throws before any table is built, so every table can rely on GetNetwork
		// returning a value.
		this.network = network ?? throw new ArgumentNullException(RuntimeGuard.Lookup(1924391880));
		this.ownsNetwork = ownsNetwork;
		links = new LaneRecordCache(this);
		nodes = new NodeTurnStore(this);
		connectors = new DetectorCache(this);
		zones = new LinkSpeedStore(this);
		runRows = new FilteredRowList<SimulationRecord>(this, (SimulationRecord x) => x.SimRun + "#" + x.ID + "#" + x.StartTime, LinkEvalIterators.SaveNetwork);
		resultRows = new FilteredRowList<SimulationSummary>(this, (SimulationSummary x) => x.SimRun + "#" + x.StartTime, LinkEvalIterators.SaveNetwork);
		dataRows = new FilteredRowList<FileHeader>(this, (FileHeader x) => x.SimRun, null);
		diagnostics = new NamedItemStore();
		settings = new ResultSet();
	}

	/// <summary>
	/// Differs from the normal constructor only in setting ownsNetwork to false.
	/// </summary>
	internal static NetworkData CreateReadOnly(VISSIMNetwork network)
	{
		return new NetworkData(network, false);
	}

	public VISSIMNetwork GetNetwork()
	{
		return network;
	}

	internal bool OwnsNetwork()
	{
		return ownsNetwork;
	}

	public LaneRecordCache Links => links;

	public NodeTurnStore GetNodes()
	{
		return nodes;
	}

	public DetectorCache GetConnectors()
	{
		return connectors;
	}

	public LinkSpeedStore GetZones()
	{
		return zones;
	}

	public FilteredRowList<SimulationRecord> GetRunRows()
	{
		return runRows;
	}

	public FilteredRowList<SimulationSummary> GetResultRows()
	{
		return resultRows;
	}

	public FilteredRowList<FileHeader> GetDataRows()
	{
		return dataRows;
	}

	public NamedItemStore GetDiagnostics()
	{
		return diagnostics;
	}

	public ResultSet GetSettings()
	{
		return settings;
	}

	/// <summary>
	/// Builds a new array on each call, and ResetTables clears the tables in this order.
	/// </summary>
	public IEnumerable<NetworkTable> GetTables()
	{
		return new NetworkTable[7] { GetZones(), Links, GetNodes(), GetConnectors(), GetDataRows(), GetRunRows(), GetResultRows() };
	}

	public void ResetTables()
	{
		foreach (NetworkTable item in GetTables())
		{
			item.ResetRows();
		}
	}

	/// <summary>
	/// Matches on both id and start time. A match whose SimRun equals the looked-up value is
	/// returned at once. Otherwise the first match in row order is returned, or null if there is
	/// none.
	/// </summary>
	public SimulationRecord FindRun(long id, int startTime)
	{
		SimulationRecord fallback = null;
		foreach (SimulationRecord item in GetRunRows().Rows)
		{
			if (item != null && item.ID == id && item.StartTime == startTime)
			{
				if (item.SimRun == RuntimeGuard.Lookup(1924544825))
				{
					return item;
				}
				if (fallback == null)
				{
					fallback = item;
				}
			}
		}
		return fallback;
	}

	/// <summary>
	/// Every issue from this object is filed against its network with the same looked-up fourth
	/// argument.
	/// </summary>
	internal void ReportIssue(string title, string message)
	{
		AppUtilities.AddIssueRecord(GetNetwork(), title, message, RuntimeGuard.Lookup(1924391741));
	}
}
