/*
 * Describes one freeway segment: its link, lane count, start and end positions, entry and exit
 * distances, segment type, lane offset and attached ramps. The ramp list reference can be swapped
 * only from inside the class. CreateDisplayCopy uses this to give a copy its own ramp list while
 * every other field is copied by value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VHelper
{
	public partial class FreewaySegment
	{
		private long _linkID;
		/// <summary>
		/// Behavior type defaults to 1. The exit distance defaults to Double.MaxValue, so an unset
		/// exit distance compares larger than any real distance.
		/// </summary>
		private int _linkBehaviorTypeID = 1;
		private int _numLanes;
		private double _startPosition;
		private double _endPosition;
		private double _linkEntryDistance;
		private double _linkExitDistance = Double.MaxValue;
		private FreewaySegmentType _segmentType;
		private int _alignmentOffsetLanes;
		private List<TrackEntry> _ramps = new List<TrackEntry>();
		public FreewaySegment()
		{
		}

		public long LinkID
		{
			get { return _linkID; }
			set { _linkID = value; }
		}

		public int LinkBehaviorTypeID
		{
			get { return _linkBehaviorTypeID; }
			set { _linkBehaviorTypeID = value; }
		}

		public int NumLanes
		{
			get { return _numLanes; }
			set { _numLanes = value; }
		}

		public double StartPosition
		{
			get { return _startPosition; }
			set { _startPosition = value; }
		}

		public double EndPosition
		{
			get { return _endPosition; }
			set { _endPosition = value; }
		}

		public double LinkEntryDistance
		{
			get { return _linkEntryDistance; }
			set { _linkEntryDistance = value; }
		}

		public double LinkExitDistance
		{
			get { return _linkExitDistance; }
			set { _linkExitDistance = value; }
		}

		public FreewaySegmentType SegmentType
		{
			get { return _segmentType; }
			set { _segmentType = value; }
		}

		public int AlignmentOffsetLanes
		{
			get { return _alignmentOffsetLanes; }
			set { _alignmentOffsetLanes = value; }
		}

		/// <summary>
		/// Ramps associated with this segment.
		/// </summary>
		public List<TrackEntry> Ramps
		{
			get { return _ramps; }
		}

		private void SetRamps(List<TrackEntry> ramps)
		{
			_ramps = ramps;
		}

		/// <summary>
		/// Find a ramp by its connector ID.
		/// </summary>
		public TrackEntry FindRamp(long connectorID)
		{
			// Returns the first ramp whose ID equals the connector ID, or null when none matches.
			return Ramps.FirstOrDefault(r => r.ID == connectorID);
		}

		/// <summary>
		/// Create a shallow copy for display. The primitive and position values are
		/// copied, and each ramp is cloned into a new list so that display-only changes
		/// do not modify the originals.
		/// </summary>
		public FreewaySegment CreateDisplayCopy()
		{
			// MemberwiseClone copies every field, including the ramp list reference. The list is
			// therefore replaced right after with clones of each ramp; without that step, the copy
			// would share the original list.
			var copy = (FreewaySegment)this.MemberwiseClone();
			copy.SetRamps(Ramps.Select(r => r.Clone()).ToList());
			return copy;
		}
	}
}
