internal sealed partial class ProgressDialog : System.Windows.Window {
    private readonly System.Windows.Controls.TextBlock messageText;
    /// <summary>
    /// Exception recorded for the caller. The Run and Show methods rethrow it after ShowDialog
    /// returns.
    /// </summary>
    private System.Exception error;
    /// <summary>
    /// While false, OnClosing refuses every close and turns it into a cancel request.
    /// </summary>
    private bool canClose;
    /// <summary>
    /// Read after the dialog closes. When set, RunWithProgress and RunWithTaskProgress return
    /// false.
    /// </summary>
    private bool cancelled;
    /// <summary>
    /// Once set, RequestCancel does nothing, so a late click cannot cancel work that has already
    /// ended.
    /// </summary>
    private bool finished;
    /// <summary>
    /// Null for ShowTaskProgress dialogs. Whenever it is non-null the constructor also creates
    /// cancelButton, which RequestCancel relies on.
    /// </summary>
    private readonly System.Threading.CancellationTokenSource cancelSource;
    private System.Windows.Controls.Button cancelButton;
    /// <summary>
    /// Width is fixed, while SizeToContent grows the height to fit the wrapped message above the
    /// 155 minimum. The heading is cut with an ellipsis and shown in full in its tooltip. The
    /// progress bar is indeterminate and ignores the mouse.
    /// </summary>
    private ProgressDialog(System.Windows.Window owner, string title, string heading, string message, System.Threading.CancellationTokenSource cancelSource = null) {
        this.cancelSource = cancelSource;
        Owner = owner;
        Title = title;
        this.Width = 420d;
        this.MinHeight = 155d;
        SizeToContent = System.Windows.SizeToContent.Height;
        this.MinWidth = 320d;
        ResizeMode = System.Windows.ResizeMode.NoResize;
        WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
        ShowInTaskbar = false;
        messageText = new System.Windows.Controls.TextBlock(){Text = message, TextWrapping = System.Windows.TextWrapping.Wrap, Foreground = System.Windows.Media.Brushes.DimGray, Margin = new System.Windows.Thickness(0d, 10d, 0d, 12d)};
        System.Windows.Controls.StackPanel panel = new System.Windows.Controls.StackPanel(){Margin = new System.Windows.Thickness(18d)};
        panel.Children.Add(new System.Windows.Controls.TextBlock(){Text = heading, FontWeight = System.Windows.FontWeights.SemiBold, TextTrimming = System.Windows.TextTrimming.CharacterEllipsis, ToolTip = heading});
        panel.Children.Add(messageText);
        panel.Children.Add(new System.Windows.Controls.ProgressBar(){Height = 12d, IsIndeterminate = true, IsHitTestVisible = false});
        bool cancellable = cancelSource != null;
        if (cancellable) {
            cancelButton = new System.Windows.Controls.Button(){Content = "Cancel", IsCancel = true, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Padding = new System.Windows.Thickness(14d, 3d, 14d, 3d), Margin = new System.Windows.Thickness(0d, 14d, 0d, 0d)};
            cancelButton.Click += OnCancelClick;
            panel.Children.Add(cancelButton);
        }
        this.Content = panel;
    }
    private void RequestCancel() {
        // Skipped when there is no source, a cancel is already pending, or the work has finished,
        // so Cancel is called at most once per dialog.
        bool ignore = cancelSource == null || cancelSource.IsCancellationRequested || finished;
        if (!ignore) {
            cancelSource.Cancel();
            cancelButton.IsEnabled = false;
            // UpdateMessage stops writing once cancellation is requested, so this text stays
            // visible.
            messageText.Text = "Cancelling…";
        }
    }
    /// <summary>
    /// The work delegate and a new token source are stored on the context objects handed to the
    /// Loaded handler, and ShowDialog blocks until the window closes. A recorded error is rethrown
    /// with its original stack trace. Otherwise the result is true unless the dialog was cancelled.
    /// The finally block disposes the token source on every exit, including the rethrow.
    /// </summary>
    internal static bool RunWithProgress(System.Windows.Window owner, string title, string heading, string message, System.Action<System.Action<string>, System.Threading.CancellationToken> work) {
        ProgressCallback callback = new ProgressCallback();
        callback.work = work;
        ProgressContext context = new ProgressContext();
        context.callbackHolder = callback;
        context.dialogCancelSource = new System.Threading.CancellationTokenSource();
        try {
            SyncDialogContext state = new SyncDialogContext();
            state.progressContext = context;
            state.dialog = new ProgressDialog(owner, title, heading, message, state.progressContext.dialogCancelSource);
            state.dialog.Loaded += state.HandleLoaded;
            state.dialog.ShowDialog();
            bool failed = state.dialog.error != null;
            if (failed) {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(state.dialog.error).Throw();
            }
            return !state.dialog.cancelled;
        } finally {
            if (context.dialogCancelSource != null) {
                ((System.IDisposable)context.dialogCancelSource).Dispose();
            }
        }
    }
    /// <summary>
    /// Same flow as RunWithProgress. Here the dialog receives a producer that builds a T from the
    /// report callback, and a factory that builds a Task from that T.
    /// </summary>
    internal static bool RunWithTaskProgress<T>(System.Windows.Window owner, string title, string heading, string message, System.Func<System.Action<string>, T> producer, System.Func<T, System.Action<string>, System.Threading.Tasks.Task> taskFactory) where T : class {
        DialogTaskDefinition<T> definition = new DialogTaskDefinition<T>();
        definition.producer = producer;
        definition.taskFactory = taskFactory;
        AsyncDialogContext<T> context = new AsyncDialogContext<T>();
        context.taskDefinition = definition;
        context.cancelSource = new System.Threading.CancellationTokenSource();
        try {
            TypedLoadedHandler<T> handler = new TypedLoadedHandler<T>();
            handler.context = context;
            handler.dialog = new ProgressDialog(owner, title, heading, message, handler.context.cancelSource);
            handler.dialog.Loaded += handler.HandleDialogLoaded;
            handler.dialog.ShowDialog();
            bool failed = handler.dialog.error != null;
            if (failed) {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(handler.dialog.error).Throw();
            }
            return !handler.dialog.cancelled;
        } finally {
            if (context.cancelSource != null) {
                ((System.IDisposable)context.cancelSource).Dispose();
            }
        }
    }
    /// <summary>
    /// Passes no token source, so the dialog has no Cancel button and RequestCancel always ignores
    /// requests. Nothing is returned, and a recorded error is the only outcome reported, by
    /// rethrowing it.
    /// </summary>
    internal static void ShowTaskProgress<T>(System.Windows.Window owner, string title, string heading, string message, System.Func<System.Action<string>, T> producer, System.Func<T, System.Action<string>, System.Threading.Tasks.Task> completionFactory) where T : class {
        TypedDialogRunner<T> runner = new TypedDialogRunner<T>();
        runner.producer = producer;
        runner.completionFactory = completionFactory;
        runner.dialog = new ProgressDialog(owner, title, heading, message, null);
        runner.dialog.Loaded += runner.HandleLoadedAsync;
        runner.dialog.ShowDialog();
        bool failed = runner.dialog.error != null;
        if (failed) {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(runner.dialog.error).Throw();
        }
    }
    /// <summary>
    /// Callable from any thread. On the UI thread the text is set at once, and elsewhere it is
    /// queued at Background priority. It is dropped when a cancel is pending or the dispatcher has
    /// begun shutting down.
    /// </summary>
    internal void UpdateMessage(string message) {
        bool active;
        active = !(cancelSource?.IsCancellationRequested ?? false);
        if (active) {
            active = this.Dispatcher.CheckAccess();
            if (active) {
                messageText.Text = message;
            } else {
                active = !this.Dispatcher.HasShutdownStarted;
                if (active) {
                    this.Dispatcher.BeginInvoke(new System.Action(() => messageText.Text = message), System.Windows.Threading.DispatcherPriority.Background, System.Array.Empty<object>());
                }
            }
        }
    }
    /// <summary>
    /// Applies to the title-bar close and to any other Close call, so the window only closes once
    /// canClose is true.
    /// </summary>
    protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
        bool blocked = !canClose;
        if (blocked) {
            e.Cancel = true;
            this.RequestCancel();
        }
        base.OnClosing(e);
    }
    private void OnCancelClick(object sender, System.Windows.RoutedEventArgs e) {
        this.RequestCancel();
    }
    /// <summary>
    /// Runs the producer off the UI thread with UpdateMessage as its report callback, then awaits
    /// the completion task on the UI thread unless a cancel is pending. An exception is recorded
    /// for the caller; a cancel request marks the dialog cancelled. Either way the dialog then
    /// allows closing and closes itself.
    /// </summary>
    private async System.Threading.Tasks.Task RunAsync<T>(System.Func<System.Action<string>, T> producer, System.Func<T, System.Action<string>, System.Threading.Tasks.Task> completion) where T : class {
        try {
            T result = await System.Threading.Tasks.Task.Run(() => producer(this.UpdateMessage));
            bool cancelPending = cancelSource?.IsCancellationRequested ?? false;
            if (completion != null && !cancelPending) {
                await completion(result, this.UpdateMessage);
            }
        } catch (System.OperationCanceledException) when (cancelSource?.IsCancellationRequested ?? false) {
        } catch (System.Exception ex) {
            error = ex;
        } finally {
            finished = true;
            cancelled = cancelSource?.IsCancellationRequested ?? false;
            canClose = true;
            this.Close();
        }
    }
    private sealed class AsyncDialogContext<T> where T : class {
        public System.Threading.CancellationTokenSource cancelSource;
        public DialogTaskDefinition<T> taskDefinition;
    }
    private sealed class ProgressContext {
        public System.Threading.CancellationTokenSource dialogCancelSource;
        public ProgressCallback callbackHolder;
        public System.Func<System.Action<string>, object> resultProducer;
        /// <summary>
        /// Runs the work with the report callback and the dialog's token, then returns null so a
        /// void work item fits the object-returning producer shape.
        /// </summary>
        internal object InvokeProducer(System.Action<string> report) {
            callbackHolder.work(report, dialogCancelSource.Token);
            return null;
        }
    }
    private sealed partial class TypedLoadedHandler<T> where T : class {
        public ProgressDialog dialog;
        public AsyncDialogContext<T> context;
        internal async void HandleDialogLoaded(object sender, System.Windows.RoutedEventArgs e) {
            await dialog.RunAsync<T>(context.taskDefinition.producer, context.taskDefinition.taskFactory);
        }
    }
    private sealed partial class SyncDialogContext {
        public ProgressDialog dialog;
        public ProgressContext progressContext;
        internal async void HandleLoaded(object sender, System.Windows.RoutedEventArgs e) {
            progressContext.resultProducer = progressContext.InvokeProducer;
            await dialog.RunAsync<object>(progressContext.resultProducer, null);
        }
    }
    private sealed partial class TypedDialogRunner<T> where T : class {
        public System.Func<System.Action<string>, T> producer;
        public ProgressDialog dialog;
        public System.Func<T, System.Action<string>, System.Threading.Tasks.Task> completionFactory;
        internal async void HandleLoadedAsync(object sender, System.Windows.RoutedEventArgs e) {
            await dialog.RunAsync<T>(producer, completionFactory);
        }
    }
    private sealed class DialogTaskDefinition<T> where T : class {
        public System.Func<System.Action<string>, T> producer;
        public System.Func<T, System.Action<string>, System.Threading.Tasks.Task> taskFactory;
    }
    private sealed class ProgressCallback {
        public System.Action<System.Action<string>, System.Threading.CancellationToken> work;
    }
}
