/*
 * Gathers the rows of one export together with the status messages raised while making it. Create
 * copies the row collections of a NetworkData into new lists and starts Messages with the given
 * text, and JoinMessages turns the messages into one string. MergeRows chooses between a given
 * list and one built on demand, logging its choice onto the batch's Messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class ExportBatch
{
	public ExportBatch()
	{
		this.LinkRows = new List<LaneSampleRecord>();
		this.NodeRows = new List<QueueCounterRecord>();
		this.ResultRows = new List<SimulationSummary>();
		this.SignalRows = new List<FileHeader>();
		this.RunRows = new List<SimulationRecord>();
		this.Messages = new List<string>();
		this.Notes = new List<string>();
	}

	internal string JoinMessages()
	{
		// The separator comes from RuntimeGuard.Lookup; with no messages the result is an empty
		// string.
		return string.Join(RuntimeGuard.Lookup(1924560001), this.Messages);
	}

	internal static ExportBatch Create(NetworkData a, string b)
	{
		// The Messages initializer has no new, so it calls Add on the list the constructor made,
		// leaving Messages holding only b.
		return new ExportBatch
		{
			LinkRows = a.Links.Rows.ToList<LaneSampleRecord>(),
			NodeRows = a.GetNodes().Rows.ToList<QueueCounterRecord>(),
			ResultRows = a.GetResultRows().Rows.ToList<SimulationSummary>(),
			SignalRows = a.GetDataRows().Rows.ToList<FileHeader>(),
			RunRows = a.GetRunRows().Rows.ToList<SimulationRecord>(),
			Messages = 
			{
				b
			}
		};
	}

	/// <summary>
	/// A non-empty a is copied and logged; otherwise e false gives an empty list, and e true gives
	/// i's rows, with null counting as empty.
	/// </summary>
	private static List<T> MergeRows<T>(List<T> a, string b, ExportBatch d, bool e, Func<List<T>> i)
	{
		bool flag = a != null && a.Count > 0;
		List<T> result;
		if (flag)
		{
			d.Messages.Add(b + RuntimeGuard.Lookup(1924596357));
			result = a.ToList<T>();
		}
		else
		{
			bool flag2 = !e;
			if (flag2)
			{
				result = new List<T>();
			}
			else
			{
				List<T> list = i() ?? new List<T>();
				bool flag3 = list.Count > 0;
				if (flag3)
				{
					d.Messages.Add(b + RuntimeGuard.Lookup(1924596479));
				}
				result = list.ToList<T>();
			}
		}
		return result;
	}

	internal List<LaneSampleRecord> LinkRows;

	internal List<QueueCounterRecord> NodeRows;

	internal List<SimulationSummary> ResultRows;

	internal List<FileHeader> SignalRows;

	internal List<SimulationRecord> RunRows;

	internal List<string> Messages;

	internal List<string> Notes;

	private sealed class ExportContext
	{
		public NetworkData Data;

		public VHelper.VISSIMNetwork Network;

		public Action<string> Logger;

		public string Label;

		public VHelper.VHelperFile File;

		public ExportBatch Bundle;
	}

	private sealed class NetworkContext
	{
		public VHelper.VISSIMNetwork Network;

		public string Path;

		public ExportBatch Bundle;
	}
}
