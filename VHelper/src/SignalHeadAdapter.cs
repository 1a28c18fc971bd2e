/// <summary>
/// Pairs two separately stored long IDs with a signal head object and exposes that head's ID, name,
/// link or connector ID, lane, distance and signal groups through read-only members that read the
/// head on each call, so replacing it with SetSignalHead changes what they return.
/// </summary>
public sealed class SignalHeadAdapter
{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private long primaryId;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private long secondaryId;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private VHelper.VISSIMSignalHead signalHead;

		public long GetPrimaryId()
		{
			return this.primaryId;
		}

		public void SetPrimaryId(long value)
		{
			this.primaryId = value;
		}

		public long GetSecondaryId()
		{
			return this.secondaryId;
		}

		public void SetSecondaryId(long value)
		{
			this.secondaryId = value;
		}

		public VHelper.VISSIMSignalHead GetSignalHead()
		{
			return this.signalHead;
		}

		public void SetSignalHead(VHelper.VISSIMSignalHead value)
		{
			this.signalHead = value;
		}

		/// <summary>
		/// This and every later member dereference the stored head, so they throw
		/// NullReferenceException until SetSignalHead has been given a non-null value.
		/// </summary>
		public long ID
		{
			get
			{
				return this.GetSignalHead().ID;
			}
		}

		public string Name
		{
			get
			{
				return this.GetSignalHead().Name;
			}
		}

		public long GetLinkConnectorId()
		{
			return this.GetSignalHead().LinkConnectorID;
		}

		public int LaneID
		{
			get
			{
				return this.GetSignalHead().LaneID;
			}
		}

		public double Distance
		{
			get
			{
				return this.GetSignalHead().Distance;
			}
		}

		public string GetSignalGroup()
		{
			return this.GetSignalHead().SignalGroup;
		}

		public string GetOrSignalGroup()
		{
			return this.GetSignalHead().OrSignalGroup;
		}
}
