using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

internal static class StaThreads
{
    /// <summary>Runs a function on a new background thread with STA apartment.</summary>
    internal static Task<T> RunOnStaThread<T>(Func<T> fn, string threadName)
    {
        TaskCompletionSource<T> tsc = new TaskCompletionSource<T>();
        CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
        Thread thread = new Thread(() =>
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = uiCulture;
            try { tsc.SetResult(fn()); }
            catch (Exception ex) { tsc.SetException(ex); }
        })
        { IsBackground = true, Name = threadName };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return tsc.Task;
    }
}

public sealed class TrackEntry
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long _id;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _index;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double _position;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Views.TurnDirection _type = Views.TurnDirection.None;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _name = string.Empty;

    public long ID
    {
        get => this._id;
        set => this._id = value;
    }

    public int Index() => this._index;

    public void Index(int index) => this._index = index;

    public Views.TurnDirection Type
    {
        get => this._type;
        set => this._type = value;
    }

    public double Position
    {
        get => this._position;
        set => this._position = value;
    }

    public string Name
    {
        get => this._name;
        set => this._name = value;
    }

    public TrackEntry Clone()
    {
        return (TrackEntry)this.MemberwiseClone();
    }
}

public sealed class Segment2
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _label;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _startTime;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _endTime;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Dictionary<string, int> _lookup;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Dictionary<string, int> _ignoreCaseLookup = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

    public Segment2()
    {
        this._lookup = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
    }

    public string Label() => this._label;

    public void Label(string label) => this._label = label;

    public int StartTime
    {
        get => this._startTime;
        set => this._startTime = value;
    }

    public int EndTime
    {
        get => this._endTime;
        set => this._endTime = value;
    }

    public Dictionary<string, int> GetLookup() => this._lookup;

    public void SetLookup(Dictionary<string, int> lookup) => this._lookup = lookup;

    public Dictionary<string, int> GetIgnoreCaseLookup() => this._ignoreCaseLookup;

    public void SetIgnoreCaseLookup(Dictionary<string, int> lookup) => this._ignoreCaseLookup = lookup;
}

namespace Views
{
    public sealed partial class RecentFilesWindow : Window
    {
        private readonly Action<string> _applySelection;

        internal RecentFilesWindow(Action<string> applySelection)
        {
            ClosedHandlerHolder holder = new ClosedHandlerHolder();
            this._applySelection = applySelection;
            this.InitializeComponent();
            holder.Handler = new EventHandler(this.OnStoreChanged);
            RecentFilesStore.AddChangeListener(holder.Handler);
            base.Closed += holder.OnClosed;
            base.Loaded += this.OnLoaded;
        }

        private SourceFile GetSelectedFile() =>
            (this.FilesGrid.SelectedItem as RecentItemView)?.GetFile();

        private void UpdateButtons()
        {
            SourceFile sourceFile = this.GetSelectedFile();
            Button buttonOpen = this.RemoveButton;
            bool _flag3;
            this.ForgetButton.IsEnabled = _flag3 = this.PinButton.IsEnabled = sourceFile != null;
            buttonOpen.IsEnabled = _flag3;
            this.PinLabel.Text = sourceFile?.IsLocked() == true
                ? LocalizedStrings.GetString(1924357947)
                : LocalizedStrings.GetString(1924374767);
        }

        private void Open(SourceFile file)
        {
            bool flag = file == null;
            if (flag)
            {
                return;
            }
            base.Close();
            this._applySelection(file.Path);
        }

        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            this.RefreshList();
        }

        private void OnSearchKeyDown(object sender, KeyEventArgs e)
        {
            bool flag = e.Key == Key.Down && this.FilesGrid.Items.Count > 0;
            if (flag)
            {
                int _num = Math.Min(this.FilesGrid.SelectedIndex + 1, this.FilesGrid.Items.Count - 1);
                this.FilesGrid.SelectedIndex = Math.Max(0, _num);
                this.FilesGrid.ScrollIntoView(this.FilesGrid.SelectedItem);
                e.Handled = true;
            }
            else
            {
                bool flag2 = e.Key == Key.Up && this.FilesGrid.SelectedIndex > 0;
                if (flag2)
                {
                    this.FilesGrid.SelectedIndex--;
                    this.FilesGrid.ScrollIntoView(this.FilesGrid.SelectedItem);
                    e.Handled = true;
                }
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.UpdateButtons();
        }

        private void OnGridDoubleClick(object sender, MouseButtonEventArgs e)
        {
            for (DependencyObject _obj = e.OriginalSource as DependencyObject;
                _obj != null && _obj != this.FilesGrid;
                _obj = (_obj is Visual) ? VisualTreeHelper.GetParent(_obj) : LogicalTreeHelper.GetParent(_obj))
            {
                bool flag4 = _obj is ButtonBase;
                if (flag4)
                {
                    break;
                }
                DataGridRow _DataGridRow = _obj as DataGridRow;
                bool flag5 = _DataGridRow != null;
                if (flag5)
                {
                    this.Open((_DataGridRow.Item as RecentItemView)?.GetFile());
                    break;
                }
            }
        }

        private void OnOpenClick(object sender, RoutedEventArgs e)
        {
            this.Open(this.GetSelectedFile());
        }

        private void OnPinClick(object sender, RoutedEventArgs e)
        {
            SourceFile sourceFile = this.GetSelectedFile();
            bool flag = sourceFile != null;
            if (flag)
            {
                RecentFilesStore.SetPathFlag(sourceFile.Path, !sourceFile.IsLocked());
            }
        }

        private void OnRowPinClick(object sender, RoutedEventArgs e)
        {
            RecentItemView _item = (sender as FrameworkElement)?.Tag as RecentItemView;
            bool flag = _item != null;
            if (flag)
            {
                this.FilesGrid.SelectedItem = _item;
                RecentFilesStore.SetPathFlag(_item.GetFile().Path, !_item.GetFile().IsLocked());
            }
        }

        private void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            SourceFile sourceFile = this.GetSelectedFile();
            bool flag = sourceFile != null;
            if (flag)
            {
                RecentFilesStore.RemovePath(sourceFile.Path);
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnStoreChanged(object sender, EventArgs e)
        {
            base.Dispatcher.BeginInvoke(new Action(this.RefreshList), Array.Empty<object>());
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.RefreshList();
            this.SearchBox.Focus();
        }

        /// <summary>
        /// Fills the grid with the recent entries whose path contains the search text, keeps the
        /// selected file selected, and shows the hint when nothing matches.
        /// </summary>
        private void RefreshList()
        {
            SourceFile selected = this.GetSelectedFile();
            string filter = this.SearchBox.Text.Trim();
            List<RecentItemView> items = RecentFilesStore.GetRecentEntries()
                .Where(file => filter.Length == 0 || file.Path.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(file => new RecentItemView(file))
                .ToList();
            this.FilesGrid.ItemsSource = items;
            this.FilesGrid.SelectedItem = selected == null
                ? null
                : items.FirstOrDefault(item => string.Equals(item.GetFile().Path, selected.Path, StringComparison.OrdinalIgnoreCase));
            this.HintText.Visibility = items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            this.StatusText.Text = items.Count.ToString(CultureInfo.CurrentCulture);
            this.UpdateButtons();
        }

        private sealed class TextPair
        {
            public string Primary;

            public string Secondary;
        }

        private sealed partial class RecentItemView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly SourceFile _file;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly bool _exists;

            public RecentItemView(SourceFile file)
            {
                this._file = file;
                this._exists = RecentFilesStore.IsEntryAvailable(file);
            }

            public SourceFile GetFile() => this._file;

            public string LastOpened => RecentFilesStore.FormatRelativeTime(this.GetFile().GetModified());

            public bool Exists => this._exists;

            public string FileName => this.GetFile().FileName;

            public string Folder => RecentFilesStore.ShortenPath(
                this.GetFile().Folder, 50);

            /// <summary>
            /// Gets the file's modification time, or the minimum date when it is unknown.
            /// </summary>
            public DateTime LastOpenedSort => this.GetFile().GetModified() ?? DateTime.MinValue;

            public string ToolTip =>
                this.Exists
                    ? this.GetFile().Path
                    : string.Concat(this.GetFile().Path, Environment.NewLine, LocalizedStrings.GetString(1924512746));
        }

        private sealed partial class ClosedHandlerHolder
        {
            public EventHandler Handler;

            public void OnClosed(object sender, EventArgs e)
            {
                RecentFilesStore.RemoveChangeListener(this.Handler);
            }
        }
    }

    public sealed class MainApplication : Application
    {
        private bool _contentLoaded;

        /// <summary>
        /// Subscribes the exception handlers, initializes the runtime, registers
        /// the message service, applies the logging setting and starts the application.
        /// </summary>
        /// <param name="e">The WPF startup arguments for the application instance.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            AppDomain.CurrentDomain.UnhandledException += this.OnDomainUnhandledException;
            base.DispatcherUnhandledException += this.OnDispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
            CorridorEditor.App.ApplyCultureSettings();
            VHelper.Api.VHelperRuntime.Initialize();
            ServiceLocator.SetInstance(new MessageService(null));
            DiagnosticLog.SetEnabled(VHelper.Properties.Settings.Default.Logging);
            VHelper.Properties.Settings.Default.PropertyChanged += OnSettingsPropertyChanged;
            base.OnStartup(e);
        }

        /// <summary>
        /// Reapplies logging settings when the logging-enabled flag changes.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The property-changed event arguments.</param>
        private static void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            bool flag = string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == LocalizedStrings.GetString(1924535187);
            if (flag)
            {
                DiagnosticLog.SetEnabled(VHelper.Properties.Settings.Default.Logging);
            }
        }

        /// <summary>
        /// Handles unhandled exceptions raised by the WPF dispatcher and marks
        /// them as handled after forwarding them to the error dialog.
        /// </summary>
        /// <param name="sender">The dispatcher event source.</param>
        /// <param name="e">The unhandled dispatcher exception event arguments.</param>
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ErrorDialog.ShowError(null, LocalizedStrings.GetString(1924535169), e.Exception);
            e.Handled = true;
        }

        /// <summary>
        /// Logs unobserved asynchronous exceptions and marks them as observed.
        /// </summary>
        /// <param name="sender">The task scheduler raising the event.</param>
        /// <param name="e">The unobserved task exception event arguments.</param>
        private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            AppUtilities.Log.Error(e.Exception, LocalizedStrings.GetString(1924535053));
            e.SetObserved();
        }

        /// <summary>
        /// Logs an unhandled application exception as fatal and flushes NLog
        /// when it reaches the AppDomain boundary.
        /// </summary>
        /// <param name="sender">The AppDomain that raised the event.</param>
        /// <param name="e">The unhandled exception payload.</param>
        private void OnDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            AppUtilities.Log.Fatal(e.ExceptionObject as Exception, LocalizedStrings.GetString(1924535146));
            NLog.LogManager.Flush();
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "9.0.21.0")]
        public void LoadStartup()
        {
            bool flag = this._contentLoaded;
            if (!flag)
            {
                this._contentLoaded = true;
                base.StartupUri = new Uri(LocalizedStrings.GetString(1924535484), UriKind.Relative);
                Uri resourceLocator = new Uri(LocalizedStrings.GetString(1924535450), UriKind.Relative);
                Application.LoadComponent(this, resourceLocator);
            }
        }

        [STAThread]
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "9.0.21.0")]
        public static void Main()
        {
            SplashScreen splashScreen = new SplashScreen(LocalizedStrings.GetString(1924535524));
            splashScreen.Show(true);
            MainApplication application = new MainApplication();
            application.LoadStartup();
            application.Run();
        }
    }
}
