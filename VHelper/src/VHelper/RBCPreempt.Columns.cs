/*
 * Preempt values that the preempt grids (RbcPreemptGrid, RbcPreemptSheet2, RbcPreemptCellProvider)
 * show as columns and that the controller loaders do not fill: they stand empty until a loader
 * sets them.
 */
namespace VHelper
{
    public partial class RBCPreempt
    {
        public int ControllerId { get; set; }
        public string PreemptType { get; set; }
        public string PreemptGateTo { get; set; }
        public string PreemptGateAction { get; set; }
        public int RBCID { get; set; }
        public int ReqDemandID { get; set; }
        public double Duration { get; set; }
        public string Status { get; set; }
        public int SignalGroupNr { get; set; }
        public bool Protected { get; set; }
        public string ResultOf { get; set; }
        public bool LogSignalConfirmed { get; set; }
        public string SignalGroupNameRequested { get; set; }
        public string SignalGroupNameActual { get; set; }
        public int SignalGroupNrActuallyChecked { get; set; }
        public int Priority { get; set; }
        public double RequestedTimeRemaining { get; set; }
        public double HoldDuration { get; set; }
        public bool ConfirmedByDetStart { get; set; }
        public double DurationSinceConfirmationOfDesiredPhase { get; set; }
        public double TransitionFromCurrentToPreempted { get; set; }
        public double TransitionFromPreemptedToRecoverOriginal { get; set; }
    }
}
