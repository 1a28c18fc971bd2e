/// <summary>
/// Groups a vehicle class string with six further string attributes as plain get-and-set
/// properties; no value is checked or derived, and each starts as null until it is assigned, so
/// readers must allow for missing attributes.
/// </summary>
public sealed class VehicleClassInfo
{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private string vehClass;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private string classAttributeOne;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private string classAttributeTwo;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private string classAttributeThree;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private string classAttributeFour;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private string classAttributeFive;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private string classAttributeSix;

		/// <summary>
		/// Setting VehClass leaves the six attributes as they are; each property reads or writes
		/// only its own field.
		/// </summary>
		public string VehClass
		{
			get
			{
				return this.vehClass;
			}
			set
			{
				this.vehClass = value;
			}
		}

		public string ClassAttributeOne
		{
			get
			{
				return this.classAttributeOne;
			}
			set
			{
				this.classAttributeOne = value;
			}
		}

		public string ClassAttributeTwo
		{
			get
			{
				return this.classAttributeTwo;
			}
			set
			{
				this.classAttributeTwo = value;
			}
		}

		public string ClassAttributeThree
		{
			get
			{
				return this.classAttributeThree;
			}
			set
			{
				this.classAttributeThree = value;
			}
		}

		public string ClassAttributeFour
		{
			get
			{
				return this.classAttributeFour;
			}
			set
			{
				this.classAttributeFour = value;
			}
		}

		public string ClassAttributeFive
		{
			get
			{
				return this.classAttributeFive;
			}
			set
			{
				this.classAttributeFive = value;
			}
		}

		public string ClassAttributeSix
		{
			get
			{
				return this.classAttributeSix;
			}
			set
			{
				this.classAttributeSix = value;
			}
		}
}
