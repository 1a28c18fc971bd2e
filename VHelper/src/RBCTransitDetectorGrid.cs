/*
 * Builds the value-provider table for a grid of RBCTransitDetector rows, passing the CSV path on
 * to GridBase. PopulateCellValueProviderMap registers seventeen pairs by passing them to AddCellValueProvider; each
 * pair is a key from RuntimeGuard.Lookup and a delegate that takes a detector and returns an
 * object. The delegates live in static fields of the nested ColumnAccessors class, so all grid
 * instances share them. Each delegate is built the first time the map is populated and reused
 * afterwards.
 */
using System;
using VHelper;

public sealed partial class RBCTransitDetectorGrid : GridBase<RBCTransitDetector>
{
	/// <summary>
	/// The constructor only hands the path to the GridBase constructor.
	/// </summary>
	public RBCTransitDetectorGrid(string csvPath) : base(csvPath)
	{
	}

	/// <summary>
	/// Every line follows the same pattern. It reads the static field and, only if it is null,
	/// creates a Func bound to a method of the shared Instance and stores it; then it passes the
	/// key and the delegate to AddCellValueProvider. Example: on the first call ValueProvider01 is null, so a Func
	/// over Instance.zur is created and stored; a later call from another grid finds it set and
	/// passes that same delegate.
	/// </summary>
	protected override void PopulateCellValueProviderMap()
	{
		// Each of the seventeen Lookup calls passes a different integer argument, and each is
		// paired with its own ValueProvider field and accessor method.
		this.AddCellValueProvider(RuntimeGuard.Lookup(1924356007), RBCTransitDetectorGrid.ColumnAccessors.ValueProvider01 ?? (RBCTransitDetectorGrid.ColumnAccessors.ValueProvider01 = new Func<RBCTransitDetector, object>(RBCTransitDetectorGrid.ColumnAccessors.Instance.zur)));
		this.AddCellValueProvider(RuntimeGuard.Lookup(1924356008), RBCTransitDetectorGrid.ColumnAccessors.ValueProvider02 ?? (RBCTransitDetectorGrid.ColumnAccessors.ValueProvider02 = new Func<RBCTransitDetector, object>(RBCTransitDetectorGrid.ColumnAccessors.Instance.zus)));
		this.AddCellValueProvider(RuntimeGuard.Lookup(1924355969), RBCTransitDetectorGrid.ColumnAccessors.ValueProvider03 ?? (RBCTransitDetectorGrid.ColumnAccessors.ValueProvider03 = new Func<RBCTransitDetector, object>(RBCTransitDetectorGrid.ColumnAccessors.Instance.zut)));
		this.AddCellValueProvider(RuntimeGuard.Lookup(1924356088), RBCTransitDetectorGrid.ColumnAccessors.ValueProvider04 ?? (RBCTransitDetectorGrid.ColumnAccessors.ValueProvider04 = new Func<RBCTransitDetector, object>(RBCTransitDetectorGrid.ColumnAccessors.Instance.zuu)));
		this.AddCellValueProvider(RuntimeGuard.Lookup(1924356075), RBCTransitDetectorGrid.ColumnAccessors.ValueProvider05 ?? (RBCTransitDetectorGrid.ColumnAccessors.ValueProvider05 = new Func<RBCTransitDetector, object>(RBCTransitDetectorGrid.ColumnAccessors.Instance.zuv)));
		this.AddCellValueProvider(RuntimeGuard.Lookup(1924356037), RBCTransitDetectorGrid.ColumnAccessors.ValueProvider06 ?? (RBCTransitDetectorGrid.ColumnAccessors.ValueProvider06 = new Func<RBCTransitDetector, object>(RBCTransitDetectorGrid.ColumnAccessors.Instance.zuw)));
		this.AddCellValueProvider(RuntimeGuard.Lookup(1924355895), RBCTransitDetectorGrid.ColumnAccessors.ValueProvider07 ?? (RBCTransitDetectorGrid.ColumnAccessors.ValueProvider07 = new Func<RBCTransitDetector, object>(RBCTransitDetectorGrid.ColumnAccessors.Instance.zux)));
		this.AddCellValueProvider(RuntimeGuard.Lookup(1924355887), RBCTransitDetectorGrid.ColumnAccessors.ValueProvider08 ?? (RBCTransitDetectorGrid.ColumnAccessors.ValueProvider08 = new Func<RBCTransitDetector, object>(RBCTransitDetectorGrid.ColumnAccessors.Instance.zuy)));
		this.AddCellValueProvider(RuntimeGuard.Lookup(1924355865), RBCTransitDetectorGrid.ColumnAccessors.ValueProvider09 ?? (RBCTransitDetectorGrid.ColumnAccessors.ValueProvider09 = new Func<RBCTransitDetector, object>(RBCTransitDetectorGrid.ColumnAccessors.Instance.zuz)));
		this.AddCellValueProvider(RuntimeGuard.Lookup(1924355848), RBCTransitDetectorGrid.ColumnAccessors.ValueProvider10 ?? (RBCTransitDetectorGrid.ColumnAccessors.ValueProvider10 = new Func<RBCTransitDetector, object>(RBCTransitDetectorGrid.ColumnAccessors.Instance.zva)));
		this.AddCellValueProvider(RuntimeGuard.Lookup(1924354376), RBCTransitDetectorGrid.ColumnAccessors.ValueProvider11 ?? (RBCTransitDetectorGrid.ColumnAccessors.ValueProvider11 = new Func<RBCTransitDetector, object>(RBCTransitDetectorGrid.ColumnAccessors.Instance.zvb)));
		this.AddCellValueProvider(RuntimeGuard.Lookup(1924355949), RBCTransitDetectorGrid.ColumnAccessors.ValueProvider12 ?? (RBCTransitDetectorGrid.ColumnAccessors.ValueProvider12 = new Func<RBCTransitDetector, object>(RBCTransitDetectorGrid.ColumnAccessors.Instance.zvc)));
		this.AddCellValueProvider(RuntimeGuard.Lookup(1924355931), RBCTransitDetectorGrid.ColumnAccessors.ValueProvider13 ?? (RBCTransitDetectorGrid.ColumnAccessors.ValueProvider13 = new Func<RBCTransitDetector, object>(RBCTransitDetectorGrid.ColumnAccessors.Instance.zvd)));
		this.AddCellValueProvider(RuntimeGuard.Lookup(1924354328), RBCTransitDetectorGrid.ColumnAccessors.ValueProvider14 ?? (RBCTransitDetectorGrid.ColumnAccessors.ValueProvider14 = new Func<RBCTransitDetector, object>(RBCTransitDetectorGrid.ColumnAccessors.Instance.zve)));
		this.AddCellValueProvider(RuntimeGuard.Lookup(1924403042), RBCTransitDetectorGrid.ColumnAccessors.ValueProvider15 ?? (RBCTransitDetectorGrid.ColumnAccessors.ValueProvider15 = new Func<RBCTransitDetector, object>(RBCTransitDetectorGrid.ColumnAccessors.Instance.zvf)));
		this.AddCellValueProvider(RuntimeGuard.Lookup(1924354420), RBCTransitDetectorGrid.ColumnAccessors.ValueProvider16 ?? (RBCTransitDetectorGrid.ColumnAccessors.ValueProvider16 = new Func<RBCTransitDetector, object>(RBCTransitDetectorGrid.ColumnAccessors.Instance.zvg)));
		// This is the last pairing, ValueProvider17 with zvh. A new entry needs another static
		// field in ColumnAccessors and one more line in this same pattern.
		this.AddCellValueProvider(RuntimeGuard.Lookup(1924354405), RBCTransitDetectorGrid.ColumnAccessors.ValueProvider17 ?? (RBCTransitDetectorGrid.ColumnAccessors.ValueProvider17 = new Func<RBCTransitDetector, object>(RBCTransitDetectorGrid.ColumnAccessors.Instance.zvh)));
	}

	[Serializable]
	private sealed partial class ColumnAccessors
	{
		/// <summary>
		/// This single shared object is the target of every delegate; zur through zvh are called on
		/// it as instance methods, so each delegate binds to this object.
		/// </summary>
		public static readonly RBCTransitDetectorGrid.ColumnAccessors Instance = new RBCTransitDetectorGrid.ColumnAccessors();

		/// <summary>
		/// Null until PopulateCellValueProviderMap first runs. Nothing here resets it, so after
		/// that it holds the delegate over Instance.zur for the life of the application domain.
		/// </summary>
		public static Func<RBCTransitDetector, object> ValueProvider01;

		public static Func<RBCTransitDetector, object> ValueProvider02;

		public static Func<RBCTransitDetector, object> ValueProvider03;

		public static Func<RBCTransitDetector, object> ValueProvider04;

		public static Func<RBCTransitDetector, object> ValueProvider05;

		public static Func<RBCTransitDetector, object> ValueProvider06;

		public static Func<RBCTransitDetector, object> ValueProvider07;

		public static Func<RBCTransitDetector, object> ValueProvider08;

		public static Func<RBCTransitDetector, object> ValueProvider09;

		public static Func<RBCTransitDetector, object> ValueProvider10;

		public static Func<RBCTransitDetector, object> ValueProvider11;

		public static Func<RBCTransitDetector, object> ValueProvider12;

		public static Func<RBCTransitDetector, object> ValueProvider13;

		public static Func<RBCTransitDetector, object> ValueProvider14;

		public static Func<RBCTransitDetector, object> ValueProvider15;

		public static Func<RBCTransitDetector, object> ValueProvider16;

		/// <summary>
		/// Like the sixteen fields before it, this one is public and static, so code in the
		/// enclosing class can replace it before population; AddCellValueProvider receives whatever it holds at that
		/// moment.
		/// </summary>
		public static Func<RBCTransitDetector, object> ValueProvider17;
	}
}
