/*
 * Keeps a name with an ordered list of result records and gives guarded access to the list's ends.
 * The constructor puts an empty list in place, and HasResults treats both an empty list and a null
 * from SetResults as having no results.
 */
using System;
using System.Collections.Generic;
using VHelper;

public sealed class NodeEvaluation
{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private string name;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private List<QueueCounterRecord> results;

		public string GetName()
		{
			return this.name;
		}

		public void SetName(string value)
		{
			this.name = value;
		}

		/// <summary>
		/// Returns the stored list itself, so records added through it show up in the first and
		/// last lookups.
		/// </summary>
		public List<QueueCounterRecord> GetResults()
		{
			return this.results;
		}

		public void SetResults(List<QueueCounterRecord> value)
		{
			this.results = value;
		}

		public Boolean HasResults()
		{
			return this.GetResults() != null && this.GetResults().Count > 0;
		}

		public QueueCounterRecord GetFirstResult()
		{
			return (this.HasResults()) ? this.GetResults()[0] : null;
		}

		public QueueCounterRecord GetLastResult()
		{
			// With three results the index is 3 - 1 = 2; the HasResults check keeps an empty list
			// from reading index -1 and returns null instead.
			return (this.HasResults()) ? this.GetResults()[this.GetResults().Count - 1] : null;
		}

		public NodeEvaluation()
		{
			this.SetResults(new List<QueueCounterRecord>());
		}
}
