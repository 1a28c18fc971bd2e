/*
 * Pairs a network with a link id; the id stays 0 and the network null until set.
 */
using System.Diagnostics;
using VHelper;

internal sealed class NetworkLinkContext
{
	internal VISSIMNetwork GetNetwork()
	{
		return this.network;
	}

	internal void SetNetwork(VISSIMNetwork value)
	{
		this.network = value;
	}

	internal long GetLinkId()
	{
		return this.linkId;
	}

	internal void SetLinkId(long value)
	{
		this.linkId = value;
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private VISSIMNetwork network;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private long linkId;
}
