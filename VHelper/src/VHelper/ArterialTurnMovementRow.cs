/*
 * Holds one turn-movement count row for a review grid: node, found and chosen codes, road names,
 * pair count, status, editability and the code choices. Only Code goes through SetProperty on the
 * ObservableObject base; every other value is a plain auto-property with an internal setter.
 */
using System.Collections.Generic;
using System.Linq;

namespace VHelper
{
	/// <summary>One movement count row shown while reviewing a Turn Movement Count load.</summary>
	public sealed class ArterialTurnMovementRow : ObservableObject
	{
		public const string NotCounted = "(not counted)";
		string _code;
		/// <summary>
		/// Starts as an empty list rather than null, so a fresh row always has a choices
		/// collection.
		/// </summary>
		public List<string> Choices { get; internal set; } = new List<string>();

		public ArterialTurnMovementRow()
		{
		}

		public long NodeId { get; internal set; }
		public string Code
		{
			get { return _code; }
			set { SetProperty(ref _code, value, ResourceStrings.Lookup(1924560008)); }
		}
		public string FoundCode { get; internal set; }
		/// <summary>How many vehicles this movement counted, for reference.</summary>
		public string Count { get; internal set; }
		public string FromRoad { get; internal set; }
		public string Through { get; internal set; }
		public string ToRoad { get; internal set; }
		public int Pairs { get; internal set; }
		public string Status { get; internal set; }
		public bool IsEditable { get; internal set; }
		internal long ElementId { get; set; }
		internal RoadLink Movement { get; set; }
	}
}
