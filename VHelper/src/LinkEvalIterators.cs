/*
 * Turns legacy network text into a VISSIMNetwork in two passes. The first pass scans point records
 * to fix the coordinate extent and the reference frame. The second passes each line to a section
 * parser chosen by the latest section marker. Result data is streamed lazily: RecordFileEnumerator
 * reads semicolon-separated text from its header line onward, and SqliteDirectoryEnumerator yields
 * rows from every database in a folder, reusing the connections of an enclosing ConnectionScope on
 * the same thread when one covers that folder. The Sections table pairs labels and XPath queries
 * with handlers, and SectionWriter carries the document, network and settings those handlers read.
 */
using System;
using System.Text.RegularExpressions;
using VHelper;

internal static partial class LinkEvalIterators
{
    /// <summary>
    /// Attaches one KeyHolder to each network without keeping the network alive.
    /// ConditionalWeakTable drops the entry once the network is collected, so no explicit removal
    /// is needed when a network is discarded.
    /// </summary>
    static readonly System.Runtime.CompilerServices.ConditionalWeakTable<VISSIMNetwork, KeyHolder>
        NetworkKeys = new System.Runtime.CompilerServices.ConditionalWeakTable<VISSIMNetwork, KeyHolder>();

    /// <summary>
    /// Each entry holds a label, the text that SectionWriter.BeginSection passes to
    /// SummaryText.Reset and that SelectNodes2 and SelectNode run as an XPath query, and the
    /// handler that receives the SectionWriter. Several entries share the same query text, so their
    /// handlers select the same nodes of the document. Entries are kept in a fixed array, so their
    /// order is the order written here.
    /// </summary>
    static readonly Section[] Sections =
    {
        new Section(RuntimeGuard.Lookup(1924168275), RuntimeGuard.Lookup(1924168631), SaveNetwork),
        new Section(RuntimeGuard.Lookup(1924168620), RuntimeGuard.Lookup(1924466349), WriteLinks),
        new Section(RuntimeGuard.Lookup(1924168607), RuntimeGuard.Lookup(1924466349), WriteSignals),
        new Section(RuntimeGuard.Lookup(1924168590), RuntimeGuard.Lookup(1924466349), WriteTurns),
        new Section(RuntimeGuard.Lookup(1924168676), RuntimeGuard.Lookup(1924168671), ProcessSection5),
        new Section(RuntimeGuard.Lookup(1924168487), RuntimeGuard.Lookup(1924168453), ProcessSection6),
        new Section(RuntimeGuard.Lookup(1924168533), RuntimeGuard.Lookup(1924168522), ProcessSection7),
        new Section(RuntimeGuard.Lookup(1924168836), RuntimeGuard.Lookup(1924168958), ProcessSection8),
        new Section(RuntimeGuard.Lookup(1924168896), RuntimeGuard.Lookup(1924168738), ProcessSection9),
        new Section(RuntimeGuard.Lookup(1924168818), RuntimeGuard.Lookup(1924168789), ProcessSection10),
        new Section(RuntimeGuard.Lookup(1924169150), RuntimeGuard.Lookup(1924169115), ProcessSection11),
        new Section(RuntimeGuard.Lookup(1924169183), RuntimeGuard.Lookup(1924169015), ProcessSection12),
        new Section(RuntimeGuard.Lookup(1924168991), RuntimeGuard.Lookup(1924169076), ProcessSection13),
        new Section(RuntimeGuard.Lookup(1924169028), RuntimeGuard.Lookup(1924169406), ProcessSection14),
        new Section(RuntimeGuard.Lookup(1924169344), RuntimeGuard.Lookup(1924169447), ProcessSection15),
        new Section(RuntimeGuard.Lookup(1924169271), RuntimeGuard.Lookup(1924169236), ProcessSection16),
        new Section(RuntimeGuard.Lookup(1924169314), RuntimeGuard.Lookup(1924169294), ProcessSection17),
        new Section(RuntimeGuard.Lookup(1924169712), RuntimeGuard.Lookup(1924169695), ProcessSection18),
        new Section(RuntimeGuard.Lookup(1924169475), RuntimeGuard.Lookup(1924169593), ProcessSection19),
        new Section(RuntimeGuard.Lookup(1924169543), RuntimeGuard.Lookup(1924153506), ProcessSection20),
        new Section(RuntimeGuard.Lookup(1924153558), RuntimeGuard.Lookup(1924153399), ProcessSection21),
        new Section(RuntimeGuard.Lookup(1924153345), RuntimeGuard.Lookup(1924153453), ProcessSection22),
        new Section(RuntimeGuard.Lookup(1924153751), RuntimeGuard.Lookup(1924153845), ProcessSection23),
        new Section(RuntimeGuard.Lookup(1924153799), RuntimeGuard.Lookup(1924153632), ProcessSection24),
        new Section(RuntimeGuard.Lookup(1924153714), RuntimeGuard.Lookup(1924153691), ProcessSection25),
        new Section(RuntimeGuard.Lookup(1924153989), RuntimeGuard.Lookup(1924154111), ProcessSection26),
        new Section(RuntimeGuard.Lookup(1924154049), RuntimeGuard.Lookup(1924153919), ProcessSection27),
        new Section(RuntimeGuard.Lookup(1924153881), RuntimeGuard.Lookup(1924153968), ProcessSection28),
        new Section(RuntimeGuard.Lookup(1924153946), RuntimeGuard.Lookup(1924154274), ProcessSection29),
        new Section(RuntimeGuard.Lookup(1924154350), RuntimeGuard.Lookup(1924154313), ProcessSection30),
        new Section(RuntimeGuard.Lookup(1924154113), RuntimeGuard.Lookup(1924154215), ProcessSection31),
        new Section(RuntimeGuard.Lookup(1924154545), RuntimeGuard.Lookup(1924154537), ProcessSection32),
        new Section(RuntimeGuard.Lookup(1924154615), RuntimeGuard.Lookup(1924154589), ProcessSection33),
        new Section(RuntimeGuard.Lookup(1924154391), RuntimeGuard.Lookup(1924154378), ProcessSection34),
        new Section(RuntimeGuard.Lookup(1924154436), RuntimeGuard.Lookup(1924154791), ProcessSection35),
        new Section(RuntimeGuard.Lookup(1924154873), RuntimeGuard.Lookup(1924154847), ProcessSection36),
        new Section(RuntimeGuard.Lookup(1924154667), RuntimeGuard.Lookup(1924154743), ProcessSection37),
        new Section(RuntimeGuard.Lookup(1924154699), RuntimeGuard.Lookup(1924155040), ProcessSection38),
        new Section(RuntimeGuard.Lookup(1924155020), RuntimeGuard.Lookup(1924155132), ProcessSection39),
        new Section(RuntimeGuard.Lookup(1924155094), RuntimeGuard.Lookup(1924155075), ProcessSection40),
        new Section(RuntimeGuard.Lookup(1924154915), RuntimeGuard.Lookup(1924154899), ProcessSection41),
        new Section(RuntimeGuard.Lookup(1924154997), RuntimeGuard.Lookup(1924154983), ProcessSection42),
        new Section(RuntimeGuard.Lookup(1924154948), RuntimeGuard.Lookup(1924155312), ProcessSection43),
        new Section(RuntimeGuard.Lookup(1924155282), RuntimeGuard.Lookup(1924155377), ProcessSection44),
        new Section(RuntimeGuard.Lookup(1924155329), RuntimeGuard.Lookup(1924155184), ProcessSection45),
        new Section(RuntimeGuard.Lookup(1924155156), RuntimeGuard.Lookup(1924155148), ProcessSection46),
        new Section(RuntimeGuard.Lookup(1924155234), RuntimeGuard.Lookup(1924155226), ProcessSection47),
        new Section(RuntimeGuard.Lookup(1924155576), RuntimeGuard.Lookup(1924155525), ProcessSection48),
        new Section(RuntimeGuard.Lookup(1924155615), RuntimeGuard.Lookup(1924470087), ProcessSection49),
        new Section(RuntimeGuard.Lookup(1924155453), RuntimeGuard.Lookup(1924470336), ProcessSection50),
        new Section(RuntimeGuard.Lookup(1924155411), RuntimeGuard.Lookup(1924155406), ProcessSection51)
    };
    /// <summary>
    /// The patterns are compiled once and shared as static fields. Regex matching on a shared
    /// instance is supported from several threads, so no per-call copies are made.
    /// </summary>
    static readonly Regex TokenPattern = new Regex(RuntimeGuard.Lookup(1924155496), RegexOptions.Compiled);
    static readonly Regex NumberPattern = new Regex(RuntimeGuard.Lookup(1924155456), RegexOptions.Compiled);
    static readonly Regex ColorPattern = new Regex(RuntimeGuard.Lookup(1924155816), RegexOptions.Compiled);
    static readonly Regex ScalePattern = new Regex(RuntimeGuard.Lookup(1924155893), RegexOptions.Compiled);
    static readonly Regex NamePattern = new Regex(RuntimeGuard.Lookup(1924155886), RegexOptions.Compiled);
    static readonly Regex PathPattern = new Regex(RuntimeGuard.Lookup(1924155854), RegexOptions.Compiled);
    static readonly Regex FieldPattern = new Regex(RuntimeGuard.Lookup(1924155707), RegexOptions.Compiled);
    static readonly Regex SectionPattern = new Regex(RuntimeGuard.Lookup(1924155764), RegexOptions.Compiled);
    static readonly Regex DescriptionPattern = new Regex(RuntimeGuard.Lookup(1924155715), RegexOptions.Compiled);

    /// <summary>
    /// Bundles the source data, name, path and log callback that one export step hands between
    /// delegates. It has no behaviour of its own.
    /// </summary>
    private sealed class ExportContext
    {public NetworkData Source; public string Name; public string Path6; public System.Action<string> Log;}

    /// <summary>
    /// Serves both as a sequence and as its own enumerator over rows from every SQLite database in
    /// a folder. Rows come from two routes. When a ConnectionScope on this thread covers the
    /// folder, its already-open connections are used and are never closed here. Otherwise each
    /// database file is opened, drained and closed in turn. The rowSelector turns one connection
    /// into rows, and its rows are yielded before the next connection or file is tried.
    /// </summary>
    private sealed class SqliteDirectoryEnumerator<T0> : System.Collections.Generic.IEnumerable<T0>, System.Collections.IEnumerable, System.Collections.Generic.IEnumerator<T0>, System.IDisposable, System.Collections.IEnumerator
    {
        /// <summary>
        /// State codes: -2 is a sequence not yet enumerated, 0 is ready to start, and -1 is running
        /// or finished. 1 and -4 mean rows of a scope connection, with -3 between connections. 2
        /// and -6 mean rows of an opened file, and -5 means a file connection is open with no row
        /// enumerator yet. Dispose picks its cleanup from this value.
        /// </summary>
        private int state;
        private T0 current;
        /// <summary>
        /// GetEnumerator hands out this same object only on the thread that created it and only
        /// while the state is still -2. Any other call gets a fresh instance.
        /// </summary>
        private int initialThreadId;
        private string directoryPath;
        /// <summary>
        /// The public directoryPathSource and RowSelector are set by whoever builds the sequence.
        /// GetEnumerator copies them into the private fields, so every enumerator works with the
        /// values that were set when it was obtained.
        /// </summary>
        public string directoryPathSource;
        private System.Func<System.Data.SQLite.SQLiteConnection, System.Collections.Generic.IEnumerable<T0>> rowSelector;
        public System.Func<System.Data.SQLite.SQLiteConnection, System.Collections.Generic.IEnumerable<T0>> RowSelector;
        /// <summary>
        /// These fields drive the scope route: the shared connection list, the position in it, the
        /// current connection and the rows being read from it.
        /// </summary>
        private System.Collections.Generic.IEnumerable<System.Data.SQLite.SQLiteConnection> connections;
        private System.Collections.Generic.IEnumerator<System.Data.SQLite.SQLiteConnection> connectionEnumerator;
        private System.Data.SQLite.SQLiteConnection connection;
        private System.Collections.Generic.IEnumerator<T0> rowEnumerator;
        private T0 row;
        /// <summary>
        /// These fields drive the file route: the file list taken once at start, the index of the
        /// file being read, and that file's own connection and rows.
        /// </summary>
        private string[] files;
        private int fileIndex;
        private string filePath;
        private System.Data.SQLite.SQLiteConnection fileConnection;
        private System.Collections.Generic.IEnumerator<T0> fileRowEnumerator;
        private T0 fileRow;

        /// <summary>
        /// Pass -2 to build a sequence that waits for GetEnumerator, or 0 to build an enumerator
        /// that is ready to run.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public SqliteDirectoryEnumerator(int initialState)
        {
            this.state = initialState;
            this.initialThreadId = System.Environment.CurrentManagedThreadId;
        }

        /// <summary>
        /// Disposes inner resources before outer ones. In a row state the row enumerator is
        /// disposed first, and the connection-level resource is released in the finally block, so
        /// it is freed even when the row enumerator throws. On the scope route only the enumerator
        /// over the connection list is disposed. The connections themselves belong to
        /// ConnectionScope.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        void System.IDisposable.Dispose()
        {
            int previousState = this.state;
            switch (previousState)
            {
            case -4:
            case -3:
            case 1:
                try
                {
                    if (previousState == -4 || previousState == 1) {this.DisposeRowEnumerator();}
                } finally {this.DisposeConnections();}

                break;
            case -6:
            case -5:
            case 2:
                try
                {
                    if (previousState == -6 || previousState == 2) {this.DisposeFileRowEnumerator();}
                } finally {this.DisposeFileConnection();}

                break;
            }

            // Every reference is dropped and the state is set to -2. A later GetEnumerator call on
            // the creating thread can therefore reuse this object.
            this.connections = null;
            this.connectionEnumerator = null;
            this.connection = null;
            this.rowEnumerator = null;
            this.row = default(T0);
            this.files = null;
            this.filePath = null;
            this.fileConnection = null;
            this.fileRowEnumerator = null;
            this.fileRow = default(T0);
            this.state = -2;
        }

        /// <summary>
        /// The finished flag is set only after a step completes. If any step throws, the finally
        /// block disposes everything that is open before the exception leaves.
        /// </summary>
        bool System.Collections.IEnumerator.MoveNext()
        {
            bool finished = false;
            try
            {
                bool result;
                switch (this.state)
                {
                case 0:
                    // The state stays -1 while the scope is looked up. If OpenDirectory throws,
                    // Dispose finds nothing to release.
                    this.state = -1;
                    // This returns null when no ConnectionScope on this thread covers the folder.
                    // In that case the enumerator falls back to opening the files itself.
                    this.connections = LinkEvalIterators.ConnectionScope.OpenDirectory(this.directoryPath);
                    if (this.connections != null)
                    {
                        this.connectionEnumerator = this.connections.GetEnumerator();
                        this.state = -3;
                        result = this.MoveNextFromConnections();
                    }
                    else
                    {
                        // The file list is read once, in the order Directory.GetFiles returns it.
                        // Each database is opened only when the loop reaches it. An empty folder
                        // yields no rows and returns false at once.
                        this.files = System.IO.Directory.GetFiles(this.directoryPath, RuntimeGuard.Lookup(1924534946));
                        this.fileIndex = 0;
                        result = this.MoveNextFromFiles();
                    }

                    break;
                // Resuming after a scope row: the held row is cleared, and the state becomes -4 so
                // that a failure while reading disposes both the row enumerator and the
                // connection-list enumerator.
                case 1:
                    this.state = -4;
                    this.row = default(T0);
                    result = this.MoveNextFromConnections();
                    break;
                // Resuming after a file row: state -6 makes a failure dispose both the file's row
                // enumerator and its connection.
                case 2:
                    this.state = -6;
                    this.fileRow = default(T0);
                    result = this.MoveNextFromFiles();
                    break;
                // States -1 and -2, and any other value, mean enumeration is over or has not been
                // started through GetEnumerator, so the result is false.
                default:
                    result = false;
                    break;
                }

                finished = true;
                return result;
            }
            finally
            {
                if (!finished) {((System.IDisposable)this).Dispose();}
            }
        }

        /// <summary>
        /// Drains the current connection's rows, then moves to the next connection and asks
        /// rowSelector for its rows. It loops until a row is found or the list is exhausted.
        /// Example: with three scope connections giving 2, 0 and 1 rows, it yields two rows, skips
        /// the second connection without yielding, then yields one more row and returns false.
        /// </summary>
        private bool MoveNextFromConnections()
        {
            while (true)
            {
                if (this.rowEnumerator != null)
                {
                    if (this.rowEnumerator.MoveNext())
                    {
                        this.row = this.rowEnumerator.Current;
                        this.current = this.row;
                        this.state = 1;
                        return true;
                    }

                    // Only the row enumerator is disposed here. The connection stays open for the
                    // scope that owns it.
                    this.DisposeRowEnumerator();
                    this.rowEnumerator = null;
                    this.connection = null;
                }

                if (!this.connectionEnumerator.MoveNext()) {break;}
                this.connection = this.connectionEnumerator.Current;
                // rowSelector runs once per connection and must return a sequence. A null result
                // would throw here, and MoveNext would then dispose what is open.
                this.rowEnumerator = this.rowSelector(this.connection).GetEnumerator();
                this.state = -4;
            }

            // The list is exhausted, so the enumerator over it is released and the state drops to
            // -1. Later MoveNext calls return false.
            this.DisposeConnections();
            this.connectionEnumerator = null;
            return false;
        }

        /// <summary>
        /// Opens one database at a time, yields all of its rows, and then disposes its row
        /// enumerator and connection before advancing fileIndex. At most one file connection is
        /// ever open. Example: with files a, b and c where b has no rows, b is opened and closed
        /// without yielding, and rows of c follow those of a.
        /// </summary>
        private bool MoveNextFromFiles()
        {
            while (true)
            {
                if (this.fileRowEnumerator != null)
                {
                    if (this.fileRowEnumerator.MoveNext())
                    {
                        this.fileRow = this.fileRowEnumerator.Current;
                        this.current = this.fileRow;
                        this.state = 2;
                        return true;
                    }

                    this.DisposeFileRowEnumerator();
                    this.fileRowEnumerator = null;
                    this.DisposeFileConnection();
                    this.fileConnection = null;
                    this.filePath = null;
                    this.fileIndex = this.fileIndex + 1;
                }

                if (this.fileIndex >= this.files.Length) {break;}
                this.filePath = this.files[this.fileIndex];
                // The state becomes -5 as soon as the connection exists. If rowSelector throws,
                // Dispose still closes this connection. The state becomes -6 once the row
                // enumerator exists.
                this.fileConnection = LinkEvalIterators.OpenConnection(this.filePath);
                this.state = -5;
                this.fileRowEnumerator = this.rowSelector(this.fileConnection).GetEnumerator();
                this.state = -6;
            }

            // All files are done. The last disposal has already set the state to -1, so further
            // MoveNext calls return false.
            this.files = null;
            return false;
        }

        /// <summary>
        /// Each disposal helper sets the state to the next outer level before it disposes anything.
        /// If the disposal throws, the state still points at the resource that remains open.
        /// </summary>
        private void DisposeConnections()
        {
            this.state = -1;
            if (this.connectionEnumerator != null) {this.connectionEnumerator.Dispose();}
        }

        private void DisposeRowEnumerator()
        {
            this.state = -3;
            if (this.rowEnumerator != null) {this.rowEnumerator.Dispose();}
        }

        /// <summary>
        /// The file connection is released through IDisposable. This closes the database file
        /// before the next one is opened.
        /// </summary>
        private void DisposeFileConnection()
        {
            this.state = -1;
            if (this.fileConnection != null) {((System.IDisposable)this.fileConnection).Dispose();}
        }

        private void DisposeFileRowEnumerator()
        {
            this.state = -5;
            if (this.fileRowEnumerator != null) {this.fileRowEnumerator.Dispose();}
        }

        /// <summary>
        /// Returns the row last yielded. Before the first successful MoveNext it is the default
        /// value of T0.
        /// </summary>
        T0 System.Collections.Generic.IEnumerator<T0>.Current
        {
            [System.Diagnostics.DebuggerHidden]
            get {return this.current;}
        }

        /// <summary>
        /// Restarting is not supported. Call GetEnumerator again to read the folder from the start.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        void System.Collections.IEnumerator.Reset() {throw new System.NotSupportedException();}

        object System.Collections.IEnumerator.Current
        {
            [System.Diagnostics.DebuggerHidden]
            get {return this.current;}
        }

        /// <summary>
        /// Reuses this object only if it is still an untouched sequence (-2) on its creating
        /// thread. Otherwise it builds a new enumerator in state 0. Either way the configured path
        /// and selector are copied in.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        System.Collections.Generic.IEnumerator<T0> System.Collections.Generic.IEnumerable<T0>.GetEnumerator()
        {
            LinkEvalIterators.SqliteDirectoryEnumerator<T0> enumerator;
            if (this.state == -2 && this.initialThreadId == System.Environment.CurrentManagedThreadId)
            {
                this.state = 0;
                enumerator = this;
            }

            else {enumerator = new LinkEvalIterators.SqliteDirectoryEnumerator<T0>(0);}

            enumerator.directoryPath = this.directoryPathSource;
            enumerator.rowSelector = this.RowSelector;
            return enumerator;
        }

        [System.Diagnostics.DebuggerHidden]
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {return ((System.Collections.Generic.IEnumerable<T0>)this).GetEnumerator();}
    }

    /// <summary>
    /// Captures the network so that the parser built for each result header can use it through
    /// TimingParams.Owner.
    /// </summary>
    private sealed class ResultRowFactory
    {
        public VISSIMNetwork Network;
        /// <summary>
        /// Resolves column positions once per header instead of once per row. The three leading
        /// columns fall back to 0 when absent, and the optional ones fall back to -1.
        /// </summary>
        internal System.Func<string[], DetectorSummary> CreateParser(LinkEvalIterators.FieldRecord record)
        {
            LinkEvalIterators.TimingParams indexes = new LinkEvalIterators.TimingParams();
            indexes.Owner = this;
            indexes.NodeIndex = record.IndexOfField(RuntimeGuard.Lookup(1924165490), 0);
            indexes.NameIndex = record.IndexOfField(RuntimeGuard.Lookup(1924165458), 0);
            indexes.TypeIndex = record.IndexOfField(RuntimeGuard.Lookup(1924166140), 0);
            indexes.LengthIndex = record.IndexOfField(RuntimeGuard.Lookup(1924165827), -1);
            int timeIndex = record.IndexOfField(RuntimeGuard.Lookup(1924165873), -1);
            // Start and end fall back to the single time column when their own columns are
            // missing. Example: with no start or end column and the time column at position 3,
            // both StartIndex and EndIndex become 3. If the time column is missing too, both
            // become -1.
            indexes.StartIndex = record.IndexOfField(RuntimeGuard.Lookup(1924166108), timeIndex);
            indexes.EndIndex = record.IndexOfField(RuntimeGuard.Lookup(1924165943), timeIndex);
            indexes.SpeedIndex = record.IndexOfField(RuntimeGuard.Lookup(1924165935), -1);
            indexes.CountIndex = record.IndexOfField(RuntimeGuard.Lookup(1924165914), -1);
            // The delegate is bound to this TimingParams instance, so each header keeps its own
            // set of indexes.
            return new System.Func<string[], DetectorSummary>(indexes.ParseRow);
        }
    }

    /// <summary>
    /// Holds a network and two point-conversion delegates for callers that map between frames.
    /// </summary>
    private sealed class PointMapper
    {
        public VISSIMNetwork Network;
        public System.Func<System.Windows.Point, System.Windows.Point> ToFrame;
        public System.Func<System.Windows.Point, System.Windows.Point> FromFrame;
        /// <summary>
        /// Reads Network.Frame at every call instead of keeping a copy of the frame.
        /// </summary>
        internal System.Windows.Point MapPointForward(System.Windows.Point point) {return Network.Frame.ToScreenPoint(point);}
        internal System.Windows.Point MapPointBackward(System.Windows.Point point) {return Network.Frame.ToGeoPointScreen(point.Y, point.X);}
    }

    /// <summary>
    /// Used as a match evaluator that multiplies the number in a match by Factor.
    /// </summary>
    private sealed class ScaleEvaluator
    {
        public double Factor;
        internal string ScaleValue(System.Text.RegularExpressions.Match match)
        {
            double value;
            // The original match is kept when group 2 is not a number or is negative. Example:
            // with Factor 0.5, a group-2 value of 10 is rewritten as 5 and a value of -3 is left
            // alone.
            bool keepOriginal = !XmlValueParser.TryParseValue<double>(match.Groups[2].Value, out value) || value < 0;
            string result;
            // The scaled value is formatted with the invariant culture, so the decimal separator
            // does not depend on the user's locale. Group 1 and the fixed text around the number
            // are written back as they were.
            if (keepOriginal) {result = match.Value;}
            else {result = match.Groups[1].Value + RuntimeGuard.Lookup(1924470636) + (value * Factor).ToString(RuntimeGuard.Lookup(1924537021), System.Globalization.CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924602141);}

            return result;
        }
    }

    private sealed class SourceContext
    {
        public NetworkData Context;
        public string Source;
    }

    private sealed partial class FieldRecord
    {
        private readonly string[] Fields;
        internal FieldRecord(string header)
        {
            // Only the text after the first ':' is kept. With no colon, IndexOf returns -1 and the
            // whole line is used. Example: "Prefix: A;B" becomes "A;B" after trimming and splits
            // into two names. A trailing ';' adds an empty last name.
            string trimmed = header.Trim();
            // Each name is passed through FieldRecordCache.NormalizeField. Its delegate is created
            // on first use and cached in a static field.
            this.Fields = System.Linq.Enumerable.ToArray<string>(System.Linq.Enumerable.Select<string, string>(trimmed.Substring(trimmed.IndexOf(':') + 1).Trim().Split(new char[] {';'}), FieldRecordCache.Selector ?? (FieldRecordCache.Selector = new System.Func<string, string>(FieldRecordCache.Instance.NormalizeField))));
        }

        /// <summary>
        /// Returns the position of the first name the matcher accepts, or fallback when none does.
        /// With duplicate names the first one wins.
        /// </summary>
        internal int IndexOfField(string name, int fallback)
        {
            LinkEvalIterators.FieldRecord.FieldNameMatcher matcher = new LinkEvalIterators.FieldRecord.FieldNameMatcher();
            matcher.Name = name;
            int index = System.Array.FindIndex<string>(this.Fields, new System.Predicate<string>(matcher.Matches));
            return index < 0 ? fallback : index;
        }

        [System.Serializable]
        internal sealed partial class FieldRecordCache
        {
            public static readonly FieldRecordCache Instance = new FieldRecordCache();
            public static System.Func<string, string> Selector;
        }

        internal sealed partial class FieldNameMatcher
        {
            public string Name;
        }
    }

    /// <summary>
    /// Carries a log callback and a network together for delegates that need both.
    /// </summary>
    private sealed class LogContext
    {
        public System.Action<string> Log;
        public VISSIMNetwork Network;
    }

    private sealed partial class TimingParams
    {
        public int TypeIndex;
        public int NodeIndex;
        public int NameIndex;
        public int LengthIndex;
        public int StartIndex;
        public int EndIndex;
        public int SpeedIndex;
        public int CountIndex;
        public LinkEvalIterators.ResultRowFactory Owner;
    }

    /// <summary>
    /// Collects a value through a callback so that it can be read back after the section is saved.
    /// </summary>
    private sealed class AttributeWriter
    {
        public NetworkData Node;
        public string Path3;
        public string Label;
        public string Value;
        public System.Action<string> Writer;
        /// <summary>
        /// The writer delegate is created once and bound to SetValue. The row produced by
        /// SaveNetwork is added to the run rows of Node.
        /// </summary>
        internal void WriteSection()
        {
            this.Node.GetRunRows().Add(LinkEvalIterators.SaveNetwork(this.Path3, this.Label, this.Writer ?? (this.Writer = new System.Action<string>(this.SetValue))));
        }

        internal void SetValue(string value)
        {
            this.Value = value;
        }

        /// <summary>
        /// Returns null until SetValue has been called at least once. Otherwise it returns Value
        /// wrapped in two fixed pieces of text.
        /// </summary>
        internal string GetValueText()
        {
            return this.Value == null ? null : RuntimeGuard.Lookup(1924166000) + this.Value + RuntimeGuard.Lookup(1924165993);
        }
    }

    /// <summary>
    /// Adapts the static writers to the (TextWriter, IList&lt;string&gt;) shape. Only WriteLinkData
    /// passes the lines on. The others ignore them.
    /// </summary>
    private sealed class SectionWriters
    {
        public VISSIMNetwork Network;
        internal void WriteNodes(System.IO.TextWriter writer, System.Collections.Generic.IList<string> lines) {LinkEvalIterators.SaveNetwork(this.Network, writer);}
        internal void WriteLinks(System.IO.TextWriter writer, System.Collections.Generic.IList<string> lines) {LinkEvalIterators.WriteLinks(this.Network, writer);}
        internal void WriteSignals(System.IO.TextWriter writer, System.Collections.Generic.IList<string> lines) {LinkEvalIterators.WriteSignals(this.Network, writer);}
        internal void WriteLinkData(System.IO.TextWriter writer, System.Collections.Generic.IList<string> lines) {LinkEvalIterators.SaveNetwork(this.Network, writer, lines);}
        internal void WriteTurns(System.IO.TextWriter writer, System.Collections.Generic.IList<string> lines) {LinkEvalIterators.WriteTurns(this.Network, writer);}
    }

    /// <summary>
    /// Shaped as a row selector for SqliteDirectoryEnumerator. Select looks up the network from
    /// Data at each call and reads run summaries from the given connection.
    /// </summary>
    private sealed class NodeSelector
    {
        public NetworkData Data;
        public string Name;
        public System.Func<System.Data.SQLite.SQLiteConnection, System.Collections.Generic.IEnumerable<RunSummary>> Query;
        internal System.Collections.Generic.IEnumerable<RunSummary> Select(System.Data.SQLite.SQLiteConnection connection) {return LinkEvalIterators.SelectRunSummaries(this.Data.GetNetwork(), connection);}
    }

    /// <summary>
    /// Holds the value that NetworkKeys stores for one network.
    /// </summary>
    private sealed class KeyHolder
    {
        public string Key;
    }

    /// <summary>
    /// Column positions for one result header, together with the log context of the parser that
    /// uses them.
    /// </summary>
    private sealed class IndexHolder
    {
        public int SpeedIndex;
        public int VolumeIndex;
        public int TimeIndex;
        public int DelayIndex;
        public int QueueIndex;
        public int StopIndex;
        public int FlowIndex;
        public int ColorIndex;
        public int WidthIndex;
        public int HeightIndex;
        public int OffsetIndex;
        public LinkEvalIterators.LogContext Holder;
    }

    /// <summary>
    /// Captures one result so that a time callback can write both bounds onto it.
    /// </summary>
    private sealed class ResultTimes
    {
        public DetectorSummary Result;
        internal void SetTimes(int startTime, int endTime)
        {
            this.Result.StartTime = startTime;
            this.Result.EndTime = endTime;
        }
    }

    /// <summary>
    /// Builds a row parser whose optional columns are named from fixed text around Name.
    /// </summary>
    private sealed class NameParserFactory
    {
        public string Name;
        public System.Action<string> Log;
        internal System.Func<string[], SimulationRecord> CreateParser(LinkEvalIterators.FieldRecord record)
        {
            LinkEvalIterators.ParserIndexes indexes = new LinkEvalIterators.ParserIndexes();
            // Node, speed and type fall back to position 0 when their columns are absent.
            indexes.NodeIndex = record.IndexOfField(RuntimeGuard.Lookup(1924165490), 0);
            indexes.SpeedIndex = record.IndexOfField(RuntimeGuard.Lookup(1924166284), 0);
            indexes.TypeIndex = record.IndexOfField(RuntimeGuard.Lookup(1924165458), 0);
            // Example: for Name "X", the lookup is the fixed prefix, then "X", then the suffix.
            // With a different Name, different columns are chosen.
            indexes.LaneIndex = record.IndexOfField(RuntimeGuard.Lookup(1924166377) + this.Name + RuntimeGuard.Lookup(1924536465), -1);
            indexes.VolumeIndex = record.IndexOfField(RuntimeGuard.Lookup(1924166367) + this.Name + RuntimeGuard.Lookup(1924536465), -1);
            indexes.TimeIndex = record.IndexOfField(RuntimeGuard.Lookup(1924166339) + this.Name + RuntimeGuard.Lookup(1924536465), -1);
            bool missing = indexes.LaneIndex < 0;
            // A missing lane column is only logged with the name that was looked for. The parser
            // is still returned, and LaneIndex stays -1.
            if (missing) {this.Log.Invoke(RuntimeGuard.Lookup(1924166377) + this.Name + RuntimeGuard.Lookup(1924536465));}
            return new System.Func<string[], SimulationRecord>(indexes.ParseRow);
        }
    }

    /// <summary>
    /// Matches when Prefix begins with the entry's text, compared ordinally and case-sensitively,
    /// and the entry's flag is true. Example: a Prefix of "LinkData" matches an entry text of
    /// "Link".
    /// </summary>
    private sealed class PrefixMatcher
    {
        public string Prefix;
        internal bool MatchesPrefix(System.ValueTuple<string, bool, System.Action<System.IO.TextWriter, System.Collections.Generic.IList<string>>> entry) {return this.Prefix.StartsWith(entry.Item1, System.StringComparison.Ordinal) && entry.Item2;}
    }

    /// <summary>
    /// Loads connectors from Path4 and appends them to the source's connector list.
    /// </summary>
    private sealed class ShowRunner
    {
        public NetworkData Source;
        public string Path4;
        internal void Run() {this.Source.GetConnectors().Add(LinkEvalIterators.LoadConnectors(this.Path4));}
    }

    private sealed partial class NetworkParser
    {
        private readonly System.Action<string> Log;
        private readonly IAnalysisCommand Context;
        /// <summary>
        /// ParseNetwork always fills and returns this same object. A second call on one parser adds
        /// to the first result, so use one parser per text.
        /// </summary>
        private readonly VISSIMNetwork Network = new VISSIMNetwork { IsLegacyInp = true };

        /// <summary>
        /// Working objects for the parse, each created fresh with its parser instance.
        /// </summary>
        private VISSIMVehicleType VehicleType = new VISSIMVehicleType();
        private SignalSettings DetectorBlocks = new SignalSettings();
        private LegendStyle ControlBlocks = new LegendStyle();
        private VehicleTypeMix LinkBlocks = new VehicleTypeMix();
        private LinkGeometry ZoneBlocks = new LinkGeometry();
        private SegmentProfile ConnectorBlocks = new SegmentProfile();
        private VehicleInput2 CostBlocks = new VehicleInput2();
        private RouteChoice PolygonBlocks = new RouteChoice();
        private VISSIMRouteEndMarker RouteEndMarker = new VISSIMRouteEndMarker();
        private VehicleInput DataBlocks = new VehicleInput();
        private ItemInfo SpeedBlocks = new ItemInfo();
        private LinkConnector ReferenceBlocks = new LinkConnector();
        private VISSIMSignalController SignalController = new VISSIMSignalController();
        private VISSIMSignalGroup SignalGroup = new VISSIMSignalGroup();
        private VISSIMSignalHead SignalHead = new VISSIMSignalHead();
        private Detector PriorityBlocks = new Detector();
        private LaneRecord StopBlocks = new LaneRecord();
        private VehicleRoute ParkingBlocks = new VehicleRoute();
        private LanePosition ReducedSpeedBlocks = new LanePosition();
        private DataCollectionMeasurement ClosureBlocks = new DataCollectionMeasurement();
        private LaneSpeedRecord DisplayBlocks = new LaneSpeedRecord();
        private Intersection DistributionBlocks = new Intersection();
        private LaneSegment CountBlocks = new LaneSegment();
        private VHelper.TravelTimeMeasurement TravelTimeMeasurement = new VHelper.TravelTimeMeasurement();
        private VISSIMParkingLot ParkingLot = new VISSIMParkingLot();
        /// <summary>
        /// Both scale values start at 0 for each new parser.
        /// </summary>
        private double ScaleX = 0;
        private double ScaleY = 0;
        internal NetworkParser(System.Action<string> log, IAnalysisCommand context)
        {
            this.Log = log;
            this.Context = context;
        }

        /// <summary>
        /// ScanBounds runs to the end of the text first, so the reference frame is set before any
        /// line is handed to a section parser.
        /// </summary>
        internal VISSIMNetwork ParseNetwork(string text)
        {
            ParserSection section = this.ScanBounds(text);
            foreach (string line in NetworkParser.EnumerateLines(text))
            {
                string[] tokens = LinkEvalIterators.NetworkParser.SplitRecord(line);
                // The network header line switches to Section20 and stores tokens[2] as the
                // version, so it needs at least three tokens.
                bool isNetworkLine = line.StartsWith(RuntimeGuard.Lookup(1924166849));
                if (isNetworkLine)
                {
                    section = ParserSection.Section20;
                    this.Network.VissimVersion = tokens[2];
                }

                else if (line.StartsWith(RuntimeGuard.Lookup(1924166705)))
                {
                    // A section marker line is mapped to the next section by SaveNetwork, from the
                    // current section and the line.
                    section = LinkEvalIterators.SaveNetwork(section, line);
                }

                // Lines that start with the excluded prefix are never dispatched. Marker and
                // header lines that do not start with it are still dispatched, under the section
                // just chosen.
                bool isData = !line.StartsWith(RuntimeGuard.Lookup(1924544803));
                if (isData) {this.ParseKeyword(section, line, tokens);}
            }

            // Runs once, after every line has been dispatched.
            this.Network.RebuildAllLinkConnections();
            return this.Network;
        }

        /// <summary>
        /// A new sequence is built on each call, so the pass in ScanBounds and the pass in
        /// ParseNetwork each read the text independently.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<string> EnumerateLines(string text)
        {
            return new LinkEvalIterators.NetworkParser.LineReaderSequence(-2){SourceText = text};
        }

        /// <summary>
        /// Empty pieces are removed, so repeated separators count as one and a leading separator
        /// gives no empty first token. Example: with separator s, the line s+s+"A"+s+"B" gives
        /// ["A","B"].
        /// </summary>
        private static string[] SplitRecord(string line) {return line.Split(new string[] {RuntimeGuard.Lookup(1924540373)}, System.StringSplitOptions.RemoveEmptyEntries);}
        /// <summary>
        /// Tracks sections the same way ParseNetwork does, but only to collect point coordinates
        /// into the running minimum and maximum.
        /// </summary>
        private ParserSection ScanBounds(string text)
        {
            ParserSection section = default(ParserSection);
            LinkEvalIterators.NetworkParser.Bounds bounds;
            // The bounds start at positive and negative infinity, so the first point sets them. If
            // no point line appears, the extent keeps these infinite values.
            bounds.MinX = double.PositiveInfinity;
            bounds.MinY = double.PositiveInfinity;
            bounds.MaxX = double.NegativeInfinity;
            bounds.MaxY = double.NegativeInfinity;
            foreach (string line in NetworkParser.EnumerateLines(text))
            {
                if (line.StartsWith(RuntimeGuard.Lookup(1924166849))) {section = ParserSection.Section20;}
                else if (line.StartsWith(RuntimeGuard.Lookup(1924166705))) {section = LinkEvalIterators.SaveNetwork(section, line);}

                if (line.StartsWith(RuntimeGuard.Lookup(1924544803))) {continue;}
                string[] tokens = LinkEvalIterators.NetworkParser.SplitRecord(line);
                // In Section22, a line whose first token is one of the two keywords holds a single
                // point in tokens 1 and 2.
                bool isNodePoint = section == ParserSection.Section22 && (tokens[0] == RuntimeGuard.Lookup(1924166715) || tokens[0] == RuntimeGuard.Lookup(1924166700));
                if (isNodePoint) {this.ExtendBounds(tokens[1], tokens[2], ref bounds);}
                else
                {
                    // A point-list line in Section22 or Section6 holds one point every four
                    // tokens, starting at index 1. Example: tokens [K, x1, y1, a, b, x2, y2, c, d]
                    // add (x1, y1) and (x2, y2).
                    bool isPointList = (section == ParserSection.Section22 || section == ParserSection.Section6) && tokens[0] == RuntimeGuard.Lookup(1924166679);
                    if (isPointList)
                    {
                        for (int i = 1; i < tokens.Length; i += 4) {this.ExtendBounds(tokens[i], tokens[i + 1], ref bounds);}
                    }
                }
            }

            FitMetrics extent = new FitMetrics();
            // The four bounds are passed in the order MinX, MaxX, MinY, MaxY, each to the
            // FitMetrics setter shown.
            extent.SetBias(bounds.MinX);
            extent.SetRootMeanSquaredError(bounds.MaxX);
            extent.SetMeanAbsoluteError(bounds.MinY);
            extent.SetCorrelation(bounds.MaxY);
            // The frame is replaced before the second pass begins.
            this.Network.SetReferenceFrame(new MercatorViewport(default(System.Windows.Point), default(System.Windows.Point), extent, false));
            return section;
        }

        /// <summary>
        /// Only the sections listed with a parser are stored. A section not named in the switch
        /// falls through and does nothing.
        /// </summary>
        private void ParseKeyword(ParserSection section, string line, string[] tokens)
        {
            switch (section)
            {
            case ParserSection.Section20:
                this.ParseSection20(line, tokens);
                break;
            case ParserSection.Section24:
                this.ParseSection24(line, tokens);
                break;
            case ParserSection.Section49:
                this.ParseSection49(line, tokens);
                break;
            case ParserSection.Section46:
                this.ParseSection46(line, tokens);
                break;
            case ParserSection.Section23:
                this.ParseSection23(line, tokens);
                break;
            case ParserSection.Section12:
                this.ParseSection12(line, tokens);
                break;
            case ParserSection.Section2:
                this.ParseSection2(line, tokens);
                break;
            case ParserSection.Section22:
                this.ParseSection22(line, tokens);
                break;
            case ParserSection.Section6:
                this.ParseSection6(line, tokens);
                break;
            case ParserSection.Section33:
                this.ParseSection33(line, tokens);
                break;
            case ParserSection.Section32:
                this.ParseSection32(line, tokens);
                break;
            case ParserSection.Section45:
                this.ParseSection45(line, tokens);
                break;
            case ParserSection.Section10:
                this.ParseSection10(line, tokens);
                break;
            case ParserSection.Section47:
                this.ParseSection47(line, tokens);
                break;
            case ParserSection.Section40:
                this.ParseSection40(line, tokens);
                break;
            case ParserSection.Section31:
                this.ParseSection31(line, tokens);
                break;
            case ParserSection.Section7:
                this.ParseSection7(line, tokens);
                break;
            case ParserSection.Section8:
                this.ParseSection8(line, tokens);
                break;
            case ParserSection.Section34:
                this.ParseSection34(line, tokens);
                break;
            case ParserSection.Section13:
                this.ParseSection13(line, tokens);
                break;
            case ParserSection.Section25:
                this.ParseSection25(line, tokens);
                break;
            case ParserSection.Section26:
                this.ParseSection26(line, tokens);
                break;
            case ParserSection.Section11:
                this.ParseSection11(line, tokens);
                break;
            case ParserSection.Section30:
                this.ParseSection30(line, tokens);
                break;
            // Lines in these sections are read but not stored.
            case ParserSection.Section3:
            case ParserSection.Section4:
            case ParserSection.Section5:
            case ParserSection.Section9:
            case ParserSection.Section14:
            case ParserSection.Section15:
            case ParserSection.Section16:
            case ParserSection.Section17:
            case ParserSection.Section18:
            case ParserSection.Section19:
            case ParserSection.Section21:
            case ParserSection.Section27:
            case ParserSection.Section28:
            case ParserSection.Section29:
            case ParserSection.Section35:
            case ParserSection.Section36:
            case ParserSection.Section37:
            case ParserSection.Section38:
            case ParserSection.Section39:
            case ParserSection.Section48:
                break;
            }
        }

        /// <summary>
        /// Finds the colour keyword by a linear scan, so the keyword must be present in the tokens.
        /// The colour is taken from the tokens that follow it.
        /// </summary>
        private System.Windows.Media.SolidColorBrush ParseColor(string[] tokens, string line, string message)
        {
            int index = 0;
            while (tokens[index] != RuntimeGuard.Lookup(1924166680)) {index++;}
            System.Windows.Media.SolidColorBrush brush;
            // If the next token starts with a digit, the three tokens after the keyword are read
            // as red, green and blue. Example: "255", "128", "0" give Color.FromRgb(255, 128, 0).
            // Convert.ToByte throws for values above 255.
            bool isRgb = char.IsDigit(tokens[index + 1], 0);
            if (isRgb)
            {
                brush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(System.Convert.ToByte(tokens[index + 1]), System.Convert.ToByte(tokens[index + 2]), System.Convert.ToByte(tokens[index + 3])));
            }

            else
            {
                System.Windows.Media.BrushConverter converter = new System.Windows.Media.BrushConverter();
                string colorName = tokens[index + 1];
                // One colour name is compared without regard to case and replaced by another name
                // before it is converted.
                bool isAlias = string.Equals(colorName, RuntimeGuard.Lookup(1924385553), System.StringComparison.CurrentCultureIgnoreCase);
                if (isAlias) {colorName = RuntimeGuard.Lookup(1924352821);}
                // Any failure, including an unknown name or a result that is not a solid brush, is
                // recorded as an issue on the network. LightGray is used instead, so the parse
                // continues.
                try {brush = (System.Windows.Media.SolidColorBrush)converter.ConvertFromString(colorName);} 
                catch
                {
                    AppUtilities.AddIssueRecord(this.Network, line, message + colorName + RuntimeGuard.Lookup(1924166668), RuntimeGuard.Lookup(1924166778), default(System.Windows.Point), null, null, null, null, null, false, null, default(IssueSeverity), null);
                    brush = System.Windows.Media.Brushes.LightGray;
                }
            }

            return brush;
        }

        /// <summary>
        /// A struct passed by ref to ExtendBounds, so updates land in the caller's copy.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct Bounds
        {
            public double MinX;
            public double MinY;
            public double MaxX;
            public double MaxY;
        }
    }

    /// <summary>
    /// Carries a data source and a name for delegates that need both.
    /// </summary>
    private sealed class NameSource
    {
        public NetworkData Source;
        public string Name;
    }

    /// <summary>
    /// Column positions of one header. The code shown gives them no default values.
    /// </summary>
    private sealed class ColumnIndexes
    {
        public int TimeIndex;
        public int NodeIndex;
        public int LinkIndex;
        public int LaneIndex;
        public int ValueIndex;
        public int CountIndex;
    }

    /// <summary>
    /// Captures one record so that a time callback can write both bounds onto it.
    /// </summary>
    private sealed class RecordTimes
    {
        public SimulationRecord Record;
        internal void SetTimes(int startTime, int endTime)
        {
            this.Record.StartTime = startTime;
            this.Record.EndTime = endTime;
        }
    }

    private sealed class NodeHolder
    {
        public System.Xml.XmlNode Node;
    }

    /// <summary>
    /// Captures one run summary so that a time callback can write both bounds onto it.
    /// </summary>
    private sealed class TimedRecord
    {
        public RunSummary Record;
        internal void SetTimes(int startTime, int endTime)
        {
            this.Record.StartTime = startTime;
            this.Record.EndTime = endTime;
        }
    }

    private sealed partial class SummaryText
    {
        private string summaryBase = string.Empty;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private string header = string.Empty;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private string footer = string.Empty;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private string comment = string.Empty;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private string note = string.Empty;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private string remark = string.Empty;
        public string Header() {return this.header;}

        private void SetHeader(string value) {this.header = value;}
        public string Footer() {return this.footer;}

        private void SetFooter(string value) {this.footer = value;}
        public string Comment() {return this.comment;}

        private void SetComment(string value) {this.comment = value;}
        public string Note() {return this.note;}

        private void SetNote(string value) {this.note = value;}
        public string Remark() {return this.remark;}

        private void SetRemark(string value) {this.remark = value;}
        /// <summary>
        /// Called by SectionWriter.BeginSection with the section's query text as baseText. A null
        /// base becomes empty, Remark starts as that base, and footer, comment and note are
        /// cleared.
        /// </summary>
        public void Reset(string headerText, string baseText)
        {
            this.SetHeader(headerText);
            this.summaryBase = baseText ?? string.Empty;
            this.SetRemark(this.summaryBase);
            this.SetFooter(string.Empty);
            this.SetComment(string.Empty);
            this.SetNote(string.Empty);
        }

        /// <summary>
        /// Builds the header, then a new line, then footer, comment and note with fixed text
        /// between them, then a new line, then the remark.
        /// </summary>
        public override string ToString() {return RuntimeGuard.Lookup(1924168234) + this.Header() + System.Environment.NewLine + RuntimeGuard.Lookup(1924168218) + this.Footer() + RuntimeGuard.Lookup(1924168203) + this.Comment() + RuntimeGuard.Lookup(1924168316) + this.Note() + RuntimeGuard.Lookup(1924602141) + System.Environment.NewLine + RuntimeGuard.Lookup(1924168301) + this.Remark();}
    }

    /// <summary>
    /// Serves both as a sequence and as its own enumerator over the rows of one result text file.
    /// T0 is a class, so a null result from the row parser can mark a line to skip.
    /// </summary>
    private sealed class RecordFileEnumerator<T0> : System.Collections.Generic.IEnumerable<T0>, System.Collections.IEnumerable, System.Collections.Generic.IEnumerator<T0>, System.IDisposable, System.Collections.IEnumerator where T0 : class
    {
        /// <summary>
        /// State codes: -2 is a sequence not yet enumerated, 0 is ready, -1 is running or finished,
        /// -3 means the reader is open, and 1 means paused after a row was yielded.
        /// </summary>
        private int state;
        private T0 current;
        private int initialThreadId;
        private string filePath;
        public string FilePath;
        private string prefix;
        public string Prefix;
        /// <summary>
        /// The factory builds a row parser from the header line once that line is found.
        /// </summary>
        private System.Func<LinkEvalIterators.FieldRecord, System.Func<string[], T0>> rowParserFactory;
        public System.Func<LinkEvalIterators.FieldRecord, System.Func<string[], T0>> RowParserFactory;
        private System.IO.StreamReader reader;
        private System.Func<string[], T0> rowParser;
        private string line;
        private T0 row;

        [System.Diagnostics.DebuggerHidden]
        public RecordFileEnumerator(int initialState)
        {
            this.state = initialState;
            this.initialThreadId = System.Environment.CurrentManagedThreadId;
        }

        /// <summary>
        /// Closes the reader only when it may be open (-3 or 1), then clears all fields and returns
        /// to -2.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        void System.IDisposable.Dispose()
        {
            int previousState = this.state;
            if (previousState == -3 || previousState == 1)
            {
                this.DisposeReader();
            }

            this.reader = null;
            this.rowParser = null;
            this.line = null;
            this.row = default(T0);
            this.state = -2;
        }

        bool System.Collections.IEnumerator.MoveNext()
        {
            bool finished = false;
            try
            {
                bool result;
                switch (this.state)
                {
                case 0:
                    // The state stays -1 while the file is opened, so a failing OpenText leaves
                    // nothing for Dispose to close. It becomes -3 once the reader exists.
                    this.state = -1;
                    this.reader = System.IO.File.OpenText(this.filePath);
                    this.state = -3;
                    this.rowParser = null;
                    result = this.ReadNextRow();
                    break;
                case 1:
                    this.state = -3;
                    this.row = default(T0);
                    result = this.ReadNextRow();
                    break;
                default:
                    result = false;
                    break;
                }

                finished = true;
                return result;
            }
            finally {if (!finished) {((System.IDisposable)this).Dispose();}}
        }

        /// <summary>
        /// Blank lines are skipped. Lines before the header are ignored. After the header, every
        /// non-empty line is parsed, and lines that parse to null are passed over. A file without a
        /// matching header yields no rows.
        /// </summary>
        private bool ReadNextRow()
        {
            while ((this.line = this.reader.ReadLine()) != null)
            {
                if (string.IsNullOrEmpty(this.line)) {continue;}
                if (this.rowParser == null)
                {
                    // The header is the first trimmed line that starts with fixed text followed by
                    // prefix, compared case-insensitively. Example: with prefix "P", the line that
                    // begins with that fixed text and then "P", such as one ending ": A;B",
                    // becomes a FieldRecord of ["A","B"].
                    bool isHeader = this.line.Trim().StartsWith(RuntimeGuard.Lookup(1924486516) + this.prefix, System.StringComparison.OrdinalIgnoreCase);
                    if (isHeader) {this.rowParser = this.rowParserFactory(new LinkEvalIterators.FieldRecord(this.line));}
                    continue;
                }

                // The trimmed line is split on ';' with empty fields kept. "1;;3" gives three
                // fields with an empty middle one, so positions stay aligned with the header.
                this.row = this.rowParser(this.line.Trim().Split(new char[] {';'}));
                if ((object)this.row != null)
                {
                    this.current = this.row;
                    this.state = 1;
                    return true;
                }

                this.row = default(T0);
            }

            // At the end of the file the reader is closed and DisposeReader leaves the state at
            // -1, so further MoveNext calls return false.
            this.rowParser = null;
            this.line = null;
            this.DisposeReader();
            this.reader = null;
            return false;
        }

        /// <summary>
        /// Sets the state before disposing, so a throw from Dispose is not retried by a later
        /// Dispose call.
        /// </summary>
        private void DisposeReader()
        {
            this.state = -1;
            if (this.reader != null) {this.reader.Dispose();}
        }

        T0 System.Collections.Generic.IEnumerator<T0>.Current
        {
            [System.Diagnostics.DebuggerHidden]
            get {return this.current;}
        }

        [System.Diagnostics.DebuggerHidden]
        void System.Collections.IEnumerator.Reset() {throw new System.NotSupportedException();}

        object System.Collections.IEnumerator.Current
        {
            [System.Diagnostics.DebuggerHidden]
            get {return this.current;}
        }

        /// <summary>
        /// Reuses this object only as an untouched sequence on its creating thread. The path,
        /// prefix and factory are copied in, so changing them later does not affect enumerators
        /// already handed out.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        System.Collections.Generic.IEnumerator<T0> System.Collections.Generic.IEnumerable<T0>.GetEnumerator()
        {
            LinkEvalIterators.RecordFileEnumerator<T0> enumerator;
            if (this.state == -2 && this.initialThreadId == System.Environment.CurrentManagedThreadId)
            {
                this.state = 0;
                enumerator = this;
            }

            else {enumerator = new LinkEvalIterators.RecordFileEnumerator<T0>(0);}

            enumerator.filePath = this.FilePath;
            enumerator.prefix = this.Prefix;
            enumerator.rowParserFactory = this.RowParserFactory;
            return enumerator;
        }

        [System.Diagnostics.DebuggerHidden]
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {return ((System.Collections.Generic.IEnumerable<T0>)this).GetEnumerator();}
    }

    /// <summary>
    /// A row selector that reads detector summaries from one connection, using the network from
    /// Source at each call.
    /// </summary>
    private sealed class NodeLinkSelector
    {
        public NetworkData Source;
        public string Name;
        public System.Func<System.Data.SQLite.SQLiteConnection, System.Collections.Generic.IEnumerable<DetectorSummary>> Query;
        internal System.Collections.Generic.IEnumerable<DetectorSummary> Select(System.Data.SQLite.SQLiteConnection connection) {return LinkEvalIterators.SelectDetectorSummaries(this.Source.GetNetwork(), connection);}
    }

    /// <summary>
    /// Captures one lane sample so that a time callback can set it. SetTimes writes only StartTime.
    /// </summary>
    private sealed class TimeSetter
    {
        public LaneSampleRecord Record;
        internal void SetTimes(int startTime, int endTime) {this.Record.StartTime = startTime;}
    }

    /// <summary>
    /// A row selector that reads simulation records from one connection, using the network from
    /// Source at each call.
    /// </summary>
    private sealed class QuerySelector
    {
        public NetworkData Source;
        public string Name;
        public System.Func<System.Data.SQLite.SQLiteConnection, System.Collections.Generic.IEnumerable<SimulationRecord>> Query;
        internal System.Collections.Generic.IEnumerable<SimulationRecord> Select(System.Data.SQLite.SQLiteConnection connection) {return LinkEvalIterators.SelectSimulationRecords(this.Source.GetNetwork(), connection);}
    }

    /// <summary>
    /// A row selector that reads queue counter rows from one connection for the captured network.
    /// </summary>
    private sealed class NetworkSelector
    {
        public VISSIMNetwork Network;
        internal System.Collections.Generic.IEnumerable<QueueCounterRecord> Select(System.Data.SQLite.SQLiteConnection connection) {return LinkEvalIterators.SaveNetwork(this.Network, connection);}
    }

    /// <summary>
    /// An immutable entry of the Sections table. GetValue returns the XPath text that SectionWriter
    /// queries with.
    /// </summary>
    private sealed class Section
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private readonly string label;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private readonly string xpath;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private readonly System.Action<LinkEvalIterators.SectionWriter> handler;
        public Section(string label, string xpath, System.Action<LinkEvalIterators.SectionWriter> handler)
        {
            this.label = label;
            this.xpath = xpath;
            this.handler = handler;
        }

        public string Label {get {return this.label;}}
        public string GetValue() {return this.xpath;}

        public System.Action<LinkEvalIterators.SectionWriter> GetHandler() {return this.handler;}
    }

    private sealed class FeatureHolder
    {
        public QueueCounterRecord Feature;
    }

    /// <summary>
    /// Reads the link file at Path5 and imports its contents into Network.Links at position Index
    /// for Target.
    /// </summary>
    private sealed class LinkAdder
    {
        public NetworkData Network;
        public string Path5;
        public int Index;
        public IAnalysisCommand Target;
        internal void AddLink() {this.Network.Links.Import(LinkEvalIterators.ReadLinkFile(this.Path5), this.Index, this.Target);}
    }

    private sealed partial class ParserIndexes
    {
        public int SpeedIndex;
        public int TypeIndex;
        public int NodeIndex;
        public int LaneIndex;
        public int VolumeIndex;
        public int TimeIndex;
    }

    private sealed class NetworkHolder
    {
        public VISSIMNetwork Network;
        public bool IsLoaded;
    }

    /// <summary>
    /// Column positions of one header, with start and end held separately.
    /// </summary>
    private sealed class SecondaryIndexes
    {
        public int StartIndex;
        public int EndIndex;
        public int LinkIndex;
        public int LaneIndex;
        public int ValueIndex;
        public int CountIndex;
    }

    /// <summary>
    /// Shared by the handlers of one export. Path, document, network, settings and mode are fixed
    /// at construction, while the current section changes with each BeginSection call.
    /// </summary>
    private sealed class SectionWriter
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private readonly string path;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private readonly System.Xml.XmlDocument document;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private readonly VISSIMNetwork network;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private readonly LinkEvalIterators.SummaryText settings;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private readonly LinkEvalIterators.WriteMode mode;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private LinkEvalIterators.Section currentSection;
        public SectionWriter(string path, System.Xml.XmlDocument document, VISSIMNetwork network, LinkEvalIterators.SummaryText settings, LinkEvalIterators.WriteMode mode)
        {
            this.path = path;
            this.document = document;
            this.network = network;
            this.settings = settings;
            this.mode = mode;
        }

        public string Path {get {return this.path;}}
        public System.Xml.XmlDocument GetDocument() {return this.document;}

        public VISSIMNetwork GetNetwork() {return this.network;}

        public LinkEvalIterators.SummaryText GetSettings() {return this.settings;}

        public LinkEvalIterators.WriteMode GetMode() {return this.mode;}

        public bool IsLegacyMode() {return this.GetMode() == LinkEvalIterators.WriteMode.Legacy;}
        public LinkEvalIterators.Section GetSection() {return this.currentSection;}

        private void SetSection(LinkEvalIterators.Section section) {this.currentSection = section;}
        /// <summary>
        /// Must be called before SelectNodes2, SelectNode or WriteValue are used for a section.
        /// Until then the current section is null and those calls throw.
        /// </summary>
        public void BeginSection(LinkEvalIterators.Section section, string headerText)
        {
            this.SetSection(section);
            this.GetSettings().Reset(headerText, section.GetValue());
        }

        /// <summary>
        /// Runs the current section's query text as XPath against the whole document.
        /// SelectSingleNode returns the first match, or null when nothing matches.
        /// </summary>
        public System.Xml.XmlNodeList SelectNodes2() {return this.GetDocument().SelectNodes(this.GetSection().GetValue());}
        public System.Xml.XmlNode SelectNode() {return this.GetDocument().SelectSingleNode(this.GetSection().GetValue());}

        /// <summary>
        /// Forwards to the SummaryText passed at construction, which BeginSection last reset.
        /// </summary>
        public void WriteValue(string name, System.Xml.XmlNode node, string value) {this.GetSettings().Record(name, node, value);}
    }

    /// <summary>
    /// Each closed type T0 gets its own static Instance and Selector, because static fields of a
    /// generic class are separate for every type argument.
    /// </summary>
    [System.Serializable]
    private sealed class SelectorHolder<T0>
    {
        public static readonly SelectorHolder<T0> Instance = new SelectorHolder<T0>();
        public static System.Func<System.Xml.XmlNode, T0> Selector;
    }

    /// <summary>
    /// Loads the zones named by Name for the source's network and appends them to its zone list.
    /// </summary>
    private sealed class ValueWriter
    {
        public NetworkData Source;
        public string Name;
        internal void Write() {this.Source.GetZones().Add(LinkEvalIterators.LoadZones(this.Source.GetNetwork(), this.Name));}
    }

    /// <summary>
    /// A row selector that reads lane samples from one connection, using the network from Source at
    /// each call.
    /// </summary>
    private sealed class ConnectionSelector
    {
        public NetworkData Source;
        public string Name;
        public int Index;
        public IAnalysisCommand Target;
        public System.Func<System.Data.SQLite.SQLiteConnection, System.Collections.Generic.IEnumerable<LaneSampleRecord>> Query;
        internal System.Collections.Generic.IEnumerable<LaneSampleRecord> Select(System.Data.SQLite.SQLiteConnection connection) {return LinkEvalIterators.SelectLaneSamples(this.Source.GetNetwork(), connection);}
    }

    /// <summary>
    /// Used as a match evaluator that rewrites a supply-file reference with the controller's own
    /// file.
    /// </summary>
    private sealed class SupplyFileReplacer
    {
        public VISSIMSignalController controller;
        public string primaryFile;
        public string secondaryFile;
        internal string ReplaceSupply(System.Text.RegularExpressions.Match match)
        {
            // Group 1 picks the supply file. Only the one fixed value selects SupplyFile1, and
            // every other value selects SupplyFile2. A null file is treated as empty.
            bool isFirst = match.Groups[1].Value == RuntimeGuard.Lookup(1924166195);
            string supply = isFirst ? this.controller.SupplyFile1 : this.controller.SupplyFile2;
            if (supply == null) {supply = string.Empty;}
            // The folder text is put in front only when the file name is not empty and does not
            // begin with the fixed marker. It is joined without a separator, so primaryFile and
            // secondaryFile must already end with one.
            string directory = supply.Length == 0 || supply.StartsWith(RuntimeGuard.Lookup(1924399819), System.StringComparison.Ordinal) ? string.Empty : isFirst ? this.primaryFile : this.secondaryFile;
            // Example: with SupplyFile1 "a.txt" and primaryFile "D", the value becomes group 1,
            // fixed text, the XML-escaped "Da.txt", then the closing text.
            return match.Groups[1].Value + RuntimeGuard.Lookup(1924470636) + FormatHelpers.EscapeXml(directory + supply) + RuntimeGuard.Lookup(1924602141);
        }
    }

    /// <summary>
    /// A row selector that reads simulation summaries from one connection, using the network from
    /// Source at each call.
    /// </summary>
    private sealed class SignalSelector
    {
        public NetworkData Source;
        public string Name;
        public System.Func<System.Data.SQLite.SQLiteConnection, System.Collections.Generic.IEnumerable<SimulationSummary>> Query;
        internal System.Collections.Generic.IEnumerable<SimulationSummary> Select(System.Data.SQLite.SQLiteConnection connection) {return LinkEvalIterators.SelectSimulationSummaries(this.Source.GetNetwork(), connection);}
    }

    /// <summary>
    /// Lets the directory enumerators on one thread share the database connections of a folder.
    /// Scopes nest as a per-thread stack: the constructor pushes and Dispose pops. They must be
    /// disposed in reverse order of creation and on the same thread.
    /// </summary>
    internal sealed class ConnectionScope : System.IDisposable
    {
        /// <summary>
        /// ThreadStatic means each thread sees only the scopes it created itself.
        /// </summary>
        [System.ThreadStatic] private static LinkEvalIterators.ConnectionScope current;
        private readonly string basePath;
        private readonly LinkEvalIterators.ConnectionScope previous;
        private bool isLoaded;
        private System.Exception loadError;
        private readonly System.Collections.Generic.List<System.Data.SQLite.SQLiteConnection> connections = new System.Collections.Generic.List<System.Data.SQLite.SQLiteConnection>();
        internal ConnectionScope(string directoryPath)
        {
            // GetFullPath normalises the folder, so relative and absolute spellings of the same
            // folder compare equal.
            this.basePath = System.IO.Path.GetFullPath(directoryPath);
            this.previous = current;
            current = this;
        }

        /// <summary>
        /// Only the innermost scope on this thread is checked. A folder that differs from it,
        /// compared case-insensitively, returns null even if an outer scope covers that folder.
        /// </summary>
        internal static System.Collections.Generic.IEnumerable<System.Data.SQLite.SQLiteConnection> OpenDirectory(string directoryPath)
        {
            LinkEvalIterators.ConnectionScope scope = current;
            bool notInScope = scope == null || !string.Equals(scope.basePath, System.IO.Path.GetFullPath(directoryPath), System.StringComparison.OrdinalIgnoreCase);
            if (notInScope) {return null;}

            // The databases are opened on the first call only. isLoaded is set before opening, so
            // a failed load is never retried within this scope.
            if (!scope.isLoaded)
            {
                scope.isLoaded = true;
                try
                {
                    foreach (string file in System.IO.Directory.GetFiles(scope.basePath, RuntimeGuard.Lookup(1924534946))) {scope.connections.Add(LinkEvalIterators.OpenConnection(file));}
                }

                catch (System.Exception exception)
                {
                    // On failure every connection already opened is disposed, the list is emptied,
                    // and the exception is kept for later calls.
                    foreach (System.Data.SQLite.SQLiteConnection connection in scope.connections) {connection.Dispose();}
                    scope.connections.Clear();
                    scope.loadError = exception;
                }
            }

            // Every call after a failed load throws InvalidDataException with the first error as
            // its inner exception.
            if (scope.loadError != null) {throw new System.IO.InvalidDataException(scope.loadError.Message, scope.loadError);}
            // The scope's own list is returned. Its connections stay open until the scope is
            // disposed, and callers must not dispose them.
            return scope.connections;
        }

        public void Dispose()
        {
            // Closes every connection that OpenDirectory handed out and restores the previous
            // scope on this thread. Enumerators still reading those connections fail after this
            // point.
            foreach (System.Data.SQLite.SQLiteConnection connection in this.connections) {connection.Dispose();}
            this.connections.Clear();
            current = this.previous;
        }
    }
}
