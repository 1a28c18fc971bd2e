/*
 * Lists the fields shown for RBCPreempt rows in a named result grid. The override pairs each
 * looked-up column key with a selector for one field of the row and passes each pair to AddCellValueProvider.
 */
using System.Runtime;

using VHelper;

public sealed class RbcPreemptCellProvider : GridBase<RBCPreempt>
{
	public RbcPreemptCellProvider(string name)
		: base(name)
	{
	}

	/// <summary>
	/// Each key is fetched through RuntimeGuard.Lookup at call time. Adding a shown field means
	/// adding one more pair with its own key and selector.
	/// </summary>
	protected override void PopulateCellValueProviderMap()
	{
		AddCellValueProvider(RuntimeGuard.Lookup(1924495018), (RBCPreempt x) => x.Status);
		AddCellValueProvider(RuntimeGuard.Lookup(1924354808), (RBCPreempt x) => x.SignalGroupNr);
		AddCellValueProvider(RuntimeGuard.Lookup(1924354792), (RBCPreempt x) => x.Protected);
		AddCellValueProvider(RuntimeGuard.Lookup(1924354759), (RBCPreempt x) => x.ResultOf);
		AddCellValueProvider(RuntimeGuard.Lookup(1924354614), (RBCPreempt x) => x.LogSignalConfirmed);
		AddCellValueProvider(RuntimeGuard.Lookup(1924354605), (RBCPreempt x) => x.SignalGroupNameRequested);
		AddCellValueProvider(RuntimeGuard.Lookup(1924354591), (RBCPreempt x) => x.SignalGroupNameActual);
		AddCellValueProvider(RuntimeGuard.Lookup(1924354574), (RBCPreempt x) => x.SignalGroupNrActuallyChecked);
		AddCellValueProvider(RuntimeGuard.Lookup(1924354682), (RBCPreempt x) => x.Priority);
		AddCellValueProvider(RuntimeGuard.Lookup(1924354647), (RBCPreempt x) => x.RequestedTimeRemaining);
		AddCellValueProvider(RuntimeGuard.Lookup(1924354637), (RBCPreempt x) => x.HoldDuration);
		AddCellValueProvider(RuntimeGuard.Lookup(1924355001), (RBCPreempt x) => x.ConfirmedByDetStart);
		AddCellValueProvider(RuntimeGuard.Lookup(1924354964), (RBCPreempt x) => x.DurationSinceConfirmationOfDesiredPhase);
		AddCellValueProvider(RuntimeGuard.Lookup(1924354958), (RBCPreempt x) => x.TransitionFromCurrentToPreempted);
		AddCellValueProvider(RuntimeGuard.Lookup(1924355041), (RBCPreempt x) => x.TransitionFromPreemptedToRecoverOriginal);
	}
}
