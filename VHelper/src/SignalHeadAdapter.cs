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

		public long ID
		{
			get
			{
				long iD = this.GetSignalHead().ID;
				return iD;
			}
		}

		public string Name
		{
			get
			{
				string name = this.GetSignalHead().Name;
				return name;
			}
		}

		public long GetLinkConnectorId()
		{
			long linkConnectorID = this.GetSignalHead().LinkConnectorID;
			return linkConnectorID;
		}

		public int LaneID
		{
			get
			{
				int laneID = this.GetSignalHead().LaneID;
				return laneID;
			}
		}

		public double Distance
		{
			get
			{
				double distance = this.GetSignalHead().Distance;
				return distance;
			}
		}

		public string GetSignalGroup()
		{
			string signalGroup = this.GetSignalHead().SignalGroup;
			return signalGroup;
		}

		public string GetOrSignalGroup()
		{
			string orSignalGroup = this.GetSignalHead().OrSignalGroup;
			return orSignalGroup;
		}
}
