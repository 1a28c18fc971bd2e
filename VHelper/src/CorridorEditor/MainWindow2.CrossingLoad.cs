using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using VHelper;

namespace CorridorEditor
{
    public sealed partial class MainWindow2 : Window, INotifyPropertyChanged, IComponentConnector
    {
        private sealed partial class CrossingLoadStateMachine : IAsyncStateMachine
        {
            public int State;
            public AsyncTaskMethodBuilder Builder;
            public VHelper.VISSIMNetwork Network;
            public string FilePath;
            public bool ForceRefresh;
            public MainWindow2 Owner;
            private MainWindow2.CrossingContext Context;
            private List<string> CrossingFiles;
            private CompressedPayload Result;
            private TaskAwaiter<CompressedPayload> ResultAwaiter;
            private TaskAwaiter VoidAwaiter;
        }
    }
}
