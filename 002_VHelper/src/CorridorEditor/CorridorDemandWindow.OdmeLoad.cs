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
                bool e = Network.mqa.mtc.Connectors.TryGetValue(a, out b) && b != null && allowedOrigins.Contains(b.GetLinkId());
                return e;
            }

            internal bool IsDestinationAllowed(long a)
            {
                RoadSegment b;
                bool e = Network.mqa.mtc.Connectors.TryGetValue(a, out b) && b != null && allowedDestinations.Contains(b.GetSourceId());
                return e;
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
