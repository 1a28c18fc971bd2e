// Moved aside unchanged from MainWindow2.CommandsAndClosures.cs: the state machine of a lost async method (it awaited a
// tuple of compressed packages and their OSM file source). Only its fields stand: MoveNext is lost,
// nothing starts it, and its closure type LoadConflictFileFunc is declared nowhere. Out of the build.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using VHelper;

namespace Views
{
	public sealed partial class MainWindow2
	{
		private sealed partial class LoadConflictsStateMachine : IAsyncStateMachine
		{
			public int State;

			public AsyncTaskMethodBuilder Builder;

			public VISSIMNetwork Network;

			public string FilePath;

			public MainWindow2 Owner;

			private MainWindow2.LoadConflictFileFunc Context;

			/// <summary>
			/// loaded and result both hold the awaited tuple of compressed packages and their OSM
			/// file source.
			/// </summary>
			private Tuple<List<CompressedPackage>, OsmFileSource> loaded;

			private Tuple<List<CompressedPackage>, OsmFileSource> result;

			private TaskAwaiter<Tuple<List<CompressedPackage>, OsmFileSource>> Awaiter;
		}
	}
}
