#pragma warning disable

namespace CorridorEditor
{
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using VHelper;

    using Path = System.IO.Path;

    public sealed partial class CorridorDemandWindow : Window, INotifyPropertyChanged, IComponentConnector, IStyleConnector
    {
        private sealed partial class ApplyChangesStateMachine : IAsyncStateMachine
        {
            private Task<bool> pending;

            void IAsyncStateMachine.MoveNext()
            {
                try
                {
                    if (pending == null)
                    {
                        pending = RunAsync();
                    }

                    TaskAwaiter<bool> awaiter = pending.GetAwaiter();
                    if (!awaiter.IsCompleted)
                    {
                        State = 0;
                        ApplyChangesStateMachine machine = this;
                        Builder.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
                        return;
                    }

                    State = -2;
                    Builder.SetResult(awaiter.GetResult());
                }
                catch (Exception e)
                {
                    State = -2;
                    Builder.SetException(e);
                }
            }

            private async Task<bool> RunAsync()
            {
                if (Owner.IsODMERunning)
                {
                    return false;
                }

                if (Owner.SelectedCorridor == null)
                {
                    if (ForceRetry)
                    {
                        Owner.ShowInfoMessage();
                    }

                    return false;
                }

                VehicleType generalClass;
                VehicleType hotClass;
                string error;
                if (!Owner.TryMapDemandClasses(out generalClass, out hotClass, out error))
                {
                    Owner.OnOdmeFailed(error);
                    if (ForceRetry)
                    {
                        MessageBox.Show(Owner, error, StringTable.Lookup(114352084), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }

                    return false;
                }

                bool useHot = Owner.CanUseHotDemand();
                int stageCount = useHot ? 2 : 1;
                Owner.IsODMERunning = true;
                Owner.UpdateGenerateButton();
                Owner.ODMEProgress = 0;
                if (Owner.NotesTextBox != null)
                {
                    Owner.NotesTextBox.Clear();
                }

                Owner.ResetConnectionState();
                Owner.ODMEResultMatrixStatus = StringTable.Lookup(114351916);
                try
                {
                    if (useHot)
                    {
                        Owner.SelectDemandAndClass(CorridorDemandClass.HOT, hotClass);
                        if (!await Owner.ComputeDemandAsync(1, stageCount, ForceRetry))
                        {
                            return false;
                        }
                    }

                    Owner.SelectDemandAndClass(CorridorDemandClass.GeneralPurpose, generalClass);
                    if (!await Owner.ComputeDemandAsync(stageCount, stageCount, ForceRetry))
                    {
                        return false;
                    }

                    string message = useHot ? StringTable.Lookup(114348275) : StringTable.Lookup(114351951);
                    Owner.OnOdmeCompleted(message);
                    Owner.UpdateDemandMappingStatus();
                    return true;
                }
                catch (Exception e)
                {
                    Owner.OnOdmeFailed(StringTable.Lookup(114348098) + e.Message);
                    if (ForceRetry)
                    {
                        MessageBox.Show(Owner, e.Message, StringTable.Lookup(114352084), MessageBoxButton.OK, MessageBoxImage.Hand);
                    }

                    return false;
                }
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine a)
            {
            }
        }

        private sealed class ConnectorFilter
        {
            public HashSet<long> allowedOrigins;

            public HashSet<long> allowedDestinations;

            public aqj Network;

            public ConnectorFilter()
            {
            }

            internal bool IsOriginAllowed(long a)
            {
                RoadSegment b;
                return Network.mqa.mtc.Connectors.TryGetValue(a, out b) && b != null && allowedOrigins.Contains(b.GetLinkId());
            }

            internal bool IsDestinationAllowed(long a)
            {
                RoadSegment b;
                return Network.mqa.mtc.Connectors.TryGetValue(a, out b) && b != null && allowedDestinations.Contains(b.GetSourceId());
            }
        }

        private sealed partial class OdmeLoadStateMachine : IAsyncStateMachine
        {
            public int State;

            public AsyncTaskMethodBuilder<bool> Builder;

            public int Phase;

            public int Attempt;

            public bool Cancelled;

            public CorridorDemandWindow Owner;

            private aph odContext;

            private string corridorName;

            private string demandName;

            private string className;

            private apy pathContext;

            private LabeledMatrix demandMatrix;

            private int zoneCount;

            private string statusText;

            private string resultText;

            private FratarResult fratarResult;

            private string summaryText;

            private bool hasResult;

            private bool accepted;

            private FratarResult adjustedResult;

            private string gridCaption;

            private string reportText;

            private Exception error;

            private bool failed;

            private TaskAwaiter<bool> boolAwaiter;

            private TaskAwaiter<FratarResult> resultAwaiter;

            public OdmeLoadStateMachine()
            {
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine a)
            {
            }
        }
    }
}
