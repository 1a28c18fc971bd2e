/*
 * Holds view-model state for a matrix row and two plain data carriers. MatrixRowViewModel keeps
 * identity fields that are set once at construction, plus Sum and Target, which notify bound
 * listeners through a thread-safe PropertyChanged event. PatternListEventArgs wraps a read-only
 * list of PatternItem for an event. PartGeometry stores optional dimensions and offsets with no
 * change notification. None of the types check their inputs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

internal sealed class MatrixRowViewModel : INotifyPropertyChanged
{
	private double? sum;
	private double? target;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int matrixRow;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private string originLabel;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool isDemandRow;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private ObservableCollection<MatrixCell> cells;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private PropertyChangedEventHandler propertyChanged;

	/// <summary>
	/// Only Sum and Target raise PropertyChanged. Row, label and demand flag go through private
	/// setters that never notify, Cells starts empty, and Sum and Target start null.
	/// </summary>
	public MatrixRowViewModel(int row, string label, bool demandRow)
	{
		MatrixRow = row;
		OriginLabel = label;
		IsDemandRow = demandRow;
		Cells = new ObservableCollection<MatrixCell>();
	}
	public int MatrixRow
	{
		get
		{
			return matrixRow;
		}
		private set
		{
			matrixRow = value;
		}
	}
	public string OriginLabel
	{
		get
		{
			return originLabel;
		}
		private set
		{
			originLabel = value;
		}
	}
	public bool IsDemandRow
	{
		get
		{
			return isDemandRow;
		}
		private set
		{
			isDemandRow = value;
		}
	}
	public ObservableCollection<MatrixCell> Cells
	{
		get
		{
			return cells;
		}
		private set
		{
			cells = value;
		}
	}
	public double? Sum
	{
		get
		{
			return sum;
		}
		set
		{
				// Skips notification when the value is unchanged. For double? null equals null, so
				// clearing twice raises once, but NaN never equals itself, so assigning NaN raises
				// every time.
				if (sum == value)
				{
					return;
				}
			sum = value;
			// Raises with a name fetched from StringTable rather than a literal, so listeners that
			// filter by property name must match that string.
			OnPropertyChanged(StringTable.Lookup(114384494));
		}
	}
	public double? Target
	{
		get
		{
			return target;
		}
		set
		{
				// Same unchanged-value check as Sum: setting 3.0 over 3.0 returns here without an
				// event.
				if (target == value)
				{
					return;
				}
			target = value;
			OnPropertyChanged(StringTable.Lookup(114384506));
		}
	}
	public event PropertyChangedEventHandler PropertyChanged
	{
		add
		{
			// Lock-free subscribe: it builds a new combined delegate from the snapshot and
			// publishes it only if the field still holds that snapshot. If another thread swapped
			// the field meanwhile, CompareExchange returns the newer value and the loop retries
			// with it, so no concurrent add or remove is lost.
			PropertyChangedEventHandler expected;
			PropertyChangedEventHandler current = propertyChanged;
			do
			{
				expected = current;
				var combined = (PropertyChangedEventHandler) Delegate.Combine(expected, value);
				current = Interlocked.CompareExchange(ref propertyChanged, combined, expected);
			}
			while (current != expected);
		}
		remove
		{
			// Mirror of add. Delegate.Remove returns the list unchanged when the handler is absent
			// and null when the last handler is removed, and both results are published through
			// the same retry loop.
			PropertyChangedEventHandler expected;
			PropertyChangedEventHandler current = propertyChanged;
			do
			{
				expected = current;
				var remaining = (PropertyChangedEventHandler) Delegate.Remove(expected, value);
				current = Interlocked.CompareExchange(ref propertyChanged, remaining, expected);
			}
			while (current != expected);
		}
	}
	private void OnPropertyChanged(string propertyName)
	{
		// Copies the field first, so a concurrent remove that sets it to null between the check
		// and the call cannot cause a null invocation.
		var handler = propertyChanged;
		if (handler != null)
		{
			handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
	/// <summary>
	/// Stores the given list reference as is, without copying, and GetRows returns that same
	/// reference.
	/// </summary>
	public sealed class PatternListEventArgs : EventArgs
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private IReadOnlyList<PatternItem> rows;
		public PatternListEventArgs(IReadOnlyList<PatternItem> items)
		{
			SetRows(items);
		}
		public IReadOnlyList<PatternItem> GetRows()
		{
			return rows;
		}
		void SetRows(IReadOnlyList<PatternItem> value)
		{
			rows = value;
		}
	}
	/// <summary>
	/// Plain bag of optional values: null means not set and nothing raises events. Height alone is
	/// reached through GetHeight and SetHeight instead of a property.
	/// </summary>
	public sealed class PartGeometry
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string file3D;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double? length;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double? width;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double? height;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double? shaftLen;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double? jointFront;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double? axleFront;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double? axleRear;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double? jointRear;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double? partWOutPassFront;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double? partWOutPassRear;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double? posRelXOffset;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double? posRelYOffset;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double? posRelZOffset;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double? scale;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double? yawAngle;
		public PartGeometry()
		{
		}
		public string File3D
		{
			get
			{
				return file3D;
			}
			set
			{
				file3D = value;
			}
		}
		public double? Length
		{
			get
			{
				return length;
			}
			set
			{
				length = value;
			}
		}
		public double? Width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
			}
		}
		public double? GetHeight()
		{
			return height;
		}
		public void SetHeight(double? value)
		{
			height = value;
		}
		public double? ShaftLen
		{
			get
			{
				return shaftLen;
			}
			set
			{
				shaftLen = value;
			}
		}
		public double? JointFront
		{
			get
			{
				return jointFront;
			}
			set
			{
				jointFront = value;
			}
		}
		public double? AxleFront
		{
			get
			{
				return axleFront;
			}
			set
			{
				axleFront = value;
			}
		}
		public double? AxleRear
		{
			get
			{
				return axleRear;
			}
			set
			{
				axleRear = value;
			}
		}
		public double? JointRear
		{
			get
			{
				return jointRear;
			}
			set
			{
				jointRear = value;
			}
		}
		public double? PartWOutPassFront
		{
			get
			{
				return partWOutPassFront;
			}
			set
			{
				partWOutPassFront = value;
			}
		}
		public double? PartWOutPassRear
		{
			get
			{
				return partWOutPassRear;
			}
			set
			{
				partWOutPassRear = value;
			}
		}
		public double? PosRelXOffset
		{
			get
			{
				return posRelXOffset;
			}
			set
			{
				posRelXOffset = value;
			}
		}
		public double? PosRelYOffset
		{
			get
			{
				return posRelYOffset;
			}
			set
			{
				posRelYOffset = value;
			}
		}
		public double? PosRelZOffset
		{
			get
			{
				return posRelZOffset;
			}
			set
			{
				posRelZOffset = value;
			}
		}
		public double? Scale
		{
			get
			{
				return scale;
			}
			set
			{
				scale = value;
			}
		}
		public double? YawAngle
		{
			get
			{
				return yawAngle;
			}
			set
			{
				yawAngle = value;
			}
		}
	}
