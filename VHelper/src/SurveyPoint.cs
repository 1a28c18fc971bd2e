/*
 * Stores a position, a heading and two string tags in a value type and converts the position to
 * WPF 3D and 2D points. The constructor fills X, Y and Z and sets both tags from string table
 * lookups, leaving heading at zero. Because this is a struct, a copy carries its own fields, so
 * setters called on a copy do not change the original.
 */
using System.Windows;
using System.Windows.Media.Media3D;

public struct SurveyPoint
{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private double x;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private double y;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private double z;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private double heading;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private string startTag;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private string endTag;

		public double X
		{
			get
			{
				return this.x;
			}
			set
			{
				this.x = value;
			}
		}

		public double GetY()
		{
			return this.y;
		}

		public void SetY(double value)
		{
			this.y = value;
		}

		public double GetZ()
		{
			return this.z;
		}

		public void SetZ(double value)
		{
			this.z = value;
		}

		public double GetHeading()
		{
			return this.heading;
		}

		public void SetHeading(double value)
		{
			this.heading = value;
		}

		public string GetStartTag()
		{
			return this.startTag;
		}

		public void SetStartTag(string value)
		{
			this.startTag = value;
		}

		public string GetEndTag()
		{
			return this.endTag;
		}

		public void SetEndTag(string value)
		{
			this.endTag = value;
		}

		public SurveyPoint(double x, double y, double z)
		{
			// Clearing the struct first assigns every field, so heading starts at zero and the
			// setter and methods below may be called on this.
			this = default(SurveyPoint);
			this.X = x;
			this.SetY(y);
			this.SetZ(z);
			this.SetStartTag(StringTable.Lookup(114523316));
			this.SetEndTag(StringTable.Lookup(114523320));
		}

		public Point3D ToPoint3D()
		{
			return new Point3D(this.X, this.GetY(), this.GetZ());
		}

		/// <summary>
		/// Drops Z as well as the heading and both tags.
		/// </summary>
		public Point ToPoint2D()
		{
			return new Point(this.X, this.GetY());
		}
}
