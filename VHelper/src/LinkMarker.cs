/// <summary>
/// Holds a key, a label, a start distance and a length as plain mutable values with no checks;
/// length is read and written through GetLength and SetLength instead of a property, and each value
/// is null or zero until assigned.
/// </summary>
internal sealed class LinkMarker
{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private string key;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private string label;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private double startDistance;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private double length;

		public string Key
		{
			get
			{
				return this.key;
			}
			set
			{
				this.key = value;
			}
		}

		public string Label
		{
			get
			{
				return this.label;
			}
			set
			{
				this.label = value;
			}
		}

		public double StartDistance
		{
			get
			{
				return this.startDistance;
			}
			set
			{
				this.startDistance = value;
			}
		}

		public double GetLength()
		{
			return this.length;
		}

		/// <summary>
		/// Any double is accepted as stored, including negative values and NaN.
		/// </summary>
		public void SetLength(double value)
		{
			this.length = value;
		}
}
