/*
 * The state ImportNetwork binds its steps to: the caller's inputs (ImportContext) and the step
 * runner with the result it fills (ImportSteps). The steps are the coding checks the program runs
 * on a network, in the same order as Check Network, each writing into the result's issue list;
 * the conflict-area step also fills the result's findings and direct-link shapes, and the next
 * step hands on the map source that check loaded.
 */
using System;
using System.Threading;

namespace VHelper
{
    public partial class VISSIMNetwork
    {
        /// <summary>The inputs of one ImportNetwork call.</summary>
        private sealed class ImportContext
        {
            public CancellationToken Token;
            public Action<string> Log;
            public VISSIMNetwork Network;
            public string FilePath;
            public VHelperFile File;
            public CheckSettingsSnapshot Loader;
        }

        /// <summary>Runs the import steps one by one and collects their output in Context.</summary>
        private sealed class ImportSteps
        {
            public ImportContext Controller;
            public AnalysisState Context;
            /// <summary>The conflict-area index of Step10, whose map source Step11 hands on.</summary>
            private ConnectorSignalIndex conflictIndex;

            /// <summary>
            /// Stops before the step when the import was cancelled, and logs the step's title and
            /// detail before running it.
            /// </summary>
            internal void RunStep(string title, string detail, Action step)
            {
                Controller.Token.ThrowIfCancellationRequested();
                Controller.Log?.Invoke(title + detail);
                step();
            }

            internal void Step1() => Controller.Network.CheckCoding_QueueDefinitions(Context.Issues);

            internal void Step2() => Controller.Network.CheckCoding_SignalHeads(Context.Issues);

            internal void Step3() => Controller.Network.CheckCoding_ConnectorLCDistance(Context.Issues);

            internal void Step4() => Controller.Network.CheckCoding_Routings(Context.Issues);

            internal void Step5() => Controller.Network.CheckCoding_Detectors(Controller.FilePath, Context.Issues);

            internal void Step6() => Controller.Network.CheckCoding_MissingConnectors(Context.Issues);

            internal void Step7() => Controller.Network.CheckCoding_StopSigns(Context.Issues);

            internal void Step8() => Controller.Network.CheckCoding_DrivingBehaviorRanges(Context.Issues);

            /// <summary>The speed checks cover the first hour of the working period.</summary>
            internal void Step9()
            {
                int start = Controller.File?.WorkingPeriodStartTime ?? 0;
                Context.Issues.AddRange(Controller.Network.ComputeSpeedIssues(start, start + 3600, Controller.Loader));
            }

            /// <summary>
            /// Findings and direct-link shapes go into the result, not the network; the map source
            /// is not stored on the network either (ApplyImportResult does that).
            /// </summary>
            internal void Step10()
            {
                conflictIndex = new ConnectorSignalIndex(Controller.Network, Controller.FilePath, null, Controller.File?.IsUKLeftHand ?? false, Controller.File, Context.Findings, Context.PointsByKey, false, Context.Issues);
                conflictIndex.Run();
            }

            internal void Step11() => Context.Source = conflictIndex?.GetPendingIndex();

            internal void SynchroStep() => Controller.Network.LoadSynchroNetwork(Controller.FilePath, Controller.File, Context);
        }
    }
}
